/*
 * View model for the Memcached panel, which offers three commands. The stats command sends "stats"
 * over telnet to the Memcached port on localhost and publishes the reply through
 * ShowTextInViewerAgreggator. The constructor subscribes to that same event, so the reply comes
 * back in as TelnetResponseText for the view to show. The flush command sends "flush_all" and
 * reports the result in a message box. The log command lets the user pick a new folder for the
 * Memcached log file.
 */
using Infrastructure;
using Prism.Mvvm;
using System;
using Prism.Events;
using Infrastructure.Aggregators;
using MAMPCore.Utility;
using MAMPCore.Settings;
using Prism.Regions;
using System.Windows.Input;
using Prism.Commands;
using System.Windows.Forms;
using Infrastructure.Services;

namespace ModuleMemcached.ViewModels
{
    public class ViewMemcachedViewModel : BindableBase
    {
        private IEventAggregator eventAggregator;         

        private string _TelnetResponseText;

        private ICommand _telnetGetResponseCommand;
        private ICommand _telnetFlushCacheCommand;
        private ICommand _chooseMemcachedLogCommand;

        /// <summary>
        /// Supplies memcachePort to both telnet commands; openChooseDir casts it to Model, so the
        /// folder command needs a Model instance here.
        /// </summary>
        public IModel data { get; set; }        

        public ViewMemcachedViewModel(IModel data, IEventAggregator eventAggregator)
        {
            this.data = data;            
            this.eventAggregator = eventAggregator;
            TelnetGetResponseCommand = new DelegateCommand<string>(GetTelnetResponse);
            TelnetFlushCacheCommand = new DelegateCommand(FlushCacheGetResponse);
            ChooseMemcachedLogCommand = new DelegateCommand(openChooseDir);

            // With no aggregator, no subscription is made, so TelnetResponseText is only changed
            // by direct assignment.
            if (this.eventAggregator != null)
            {
                // Text published by any sender of this event lands in TelnetResponseText, not only
                // the stats reply.
                eventAggregator.GetEvent<ShowTextInViewerAgreggator>()
                                    .Subscribe(x =>
                                    {
                                        TelnetResponseText = x;
                                    });
            }
        }

        private void openChooseDir()
        {
            // m.path seeds the dialog's starting folder and m.filename is kept, so only the log
            // file's directory can change.
            ConstructFilePathsAndNames m = new ConstructFilePathsAndNames(((Model)data).logmemcache, null, Settings.GetBaseMampPath());
            FolderBrowserDialog m1 = new FolderBrowserDialog();
            m1.SelectedPath = m.path;
            // Cancelling the dialog leaves logmemcache as it was.
            if (m1.ShowDialog() == DialogResult.OK)
            {
                string fullPath = FileManager.CreateFullPath(m1.SelectedPath, m.filename, Settings.GetBaseMampPath(), false);
                ((Model)data).logmemcache = fullPath;                
            }
        }

        /// <summary>
        /// A failure to connect or send is caught and turned into an empty reply, which fails the
        /// "OK" check and shows the warning box.
        /// </summary>
        private void FlushCacheGetResponse()
        {
            string test = string.Empty;
            try
            {
                TelnetClient telnetClient = new TelnetClient("localhost", data.memcachePort);
                test = telnetClient.SendCommand("flush_all\n");
            }
            catch (Exception)
            {
                test = string.Empty;
            }

            // Success is judged by "OK" appearing anywhere in the reply.
            if (test.Contains("OK"))
            {
                System.Windows.MessageBox.Show("Memcached server flushed with success.", "Flush cache",System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                System.Windows.MessageBox.Show("There was an error in Memcached server flushing.", "Flush cache failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The command parameter only gates the call: when it is null nothing is sent, and its
        /// content is never used.
        /// </summary>
        private void GetTelnetResponse(string response)
        {
            if (response != null)
            {
                // Send command to server host
                string cmdcoutput = string.Empty;
                try
                {
                    TelnetClient telnetClient = new TelnetClient("localhost", data.memcachePort);
                    cmdcoutput = telnetClient.SendCommand("stats\n");
                }
                catch (Exception)
                {
                    cmdcoutput = string.Empty;
                }

                // An empty reply and a caught exception are treated the same way.
                if (string.IsNullOrEmpty(cmdcoutput))
                {
                    System.Windows.MessageBox.Show("There was an error in command sent to Memcached server.", "Command failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    // The reply is published rather than assigned, and the constructor's
                    // subscription then sets TelnetResponseText.
                    eventAggregator.GetEvent<ShowTextInViewerAgreggator>().Publish(cmdcoutput);
                }
            }
        }

        public string TelnetResponseText
        {
            get { return _TelnetResponseText; }
            set 
            {
                // Assigning the same text again raises no PropertyChanged, so a repeated identical
                // reply does not trigger a refresh.
                if (value != _TelnetResponseText)
                {
                    _TelnetResponseText = value;
                    OnPropertyChanged("TelnetResponseText");
                }                
            }
        }

        /// <summary>
        /// The commands are set once in the constructor; these setters raise no change
        /// notification, so replacing a command later would not update existing bindings.
        /// </summary>
        public ICommand TelnetGetResponseCommand
        {
            get { return _telnetGetResponseCommand; }
            set { _telnetGetResponseCommand = value; }
        }

        public ICommand TelnetFlushCacheCommand
        {
            get { return _telnetFlushCacheCommand; }
            set { _telnetFlushCacheCommand = value; }
        }

        public ICommand ChooseMemcachedLogCommand
        {
            get { return _chooseMemcachedLogCommand; }
            set { _chooseMemcachedLogCommand = value; }
        }
    }
}
