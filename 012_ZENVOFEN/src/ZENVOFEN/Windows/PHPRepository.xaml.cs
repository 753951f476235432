/*
 * Lists the PHP versions that can be downloaded and are not yet installed, and starts the download
 * of one the user picks. Once the content has rendered, a list URL is chosen by app version and by
 * whether the binaries are 64-bit; holding Ctrl and Shift switches to the test list. The JSON list
 * is downloaded and filtered on a background task. A UI-thread continuation then replaces
 * data.PHPRepository and sets PHPRepositoryLoaded. Clicking a version builds its zip URL and local
 * path, closes this window and opens the download dialog with the entry's md5 and the handler
 * given to the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using Newtonsoft.Json;
using Infrastructure.Services;
using System.Threading.Tasks;
using System.Linq;
using ServiceHelper = MAMPCore.Utility.ServiceHelper;

namespace ZENVOFEN.Windows
{
    public partial class PHPRepository : WindowBase
    {
        private IModel data;

        /// <summary>
        /// Passed on unchanged to the download dialog, which receives it together with the zip
        /// file.
        /// </summary>
        ServiceHelper.HandleRequest handlerAfterUnzip;
        public PHPRepository(IModel data, ServiceHelper.HandleRequest handlerAfterUnzip)
        {
            InitializeComponent();
            this.data = data;
            this.handlerAfterUnzip = handlerAfterUnzip;
            DataContext = this.data;
            Title = "Additional PHP versions for MAMP PRO " + FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            LoadPHPRepositoryItems();
        }

        private void LoadPHPRepositoryItems()
        {
            var singleData = new ObservableCollection<PHPVersionRepository>();
            ObservableCollection<PHPVersionRepository> initData = null;

            bool isx64Bundle = Settings.IsThis64BitBinariesDistro();

            string currentVersion = FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());
            // The 64-bit format replaces this URL when the binaries are 64-bit. Both formats take
            // the current app file version.
            string repoPHPUrl = String.Format(Constants.phpRepositoryList,currentVersion);
            if (isx64Bundle)
            {
                repoPHPUrl = String.Format(Constants.phpRepositoryList64, currentVersion);
            }

            // using test list for dev purposes
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                repoPHPUrl = String.Format(Constants.phpRepositoryListTest, currentVersion);
                if (isx64Bundle)
                {
                    repoPHPUrl = String.Format(Constants.phpRepositoryList64Test, currentVersion);
                }
            }

            Task.Factory.StartNew(() =>
            {
                var datadownloader = new FileDownloader();
                // This download runs on the background task, so a slow or failed request does not
                // block the window.
                string pckgs = datadownloader.DownloadAsStringNonThread(repoPHPUrl,20);
                initData = JsonConvert.DeserializeObject<ObservableCollection<PHPVersionRepository>>(pckgs);
                foreach (var single in initData)
                {
                    // Keeps only versions that are not already in PHPVersionList. SingleOrDefault
                    // throws if two installed entries share a version, and the exception then
                    // reaches the error branch below.
                    if (data.PHPVersionList.SingleOrDefault(x => x.phpversion == single.phpversion) == null)
                    {
                        singleData.Add(single);
                    }
                }
            })
            .ContinueWith(continuation =>
            {

                // When the task fails, the old repository list and the loaded flag are left as
                // they were and only an error is logged.
                if (continuation.Exception == null)
                {
                    // Clearing and refilling happens on the UI thread, because the continuation
                    // uses the captured synchronization context.
                    data.PHPRepository.Clear();
                    foreach (var single in singleData)
                    {
                        data.PHPRepository.Add(single);
                    }
                    data.PHPRepositoryLoaded = true;
                    log.Add2Log("I", "Repository loaded.");
                }
                else
                {
                    log.Add2Log("E","Error in downloading main repository metadata.");
                }
            },TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void lstPHPVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void AddVersion_Click(object sender, RoutedEventArgs e)
        {
            var versionSelection = (sender as FrameworkElement).DataContext as PHPVersionRepository;
            // For example, phpversion "7.4.1" gives the repository base followed by
            // "php7.4.1.zip", saved as bin\php\php7.4.1.zip under the base path.
            string url = Settings.GetRepositoryForMAMPPROPHPVersions(Assembly.GetExecutingAssembly()) + "php" + versionSelection.phpversion + ".zip";
            string local = Settings.GetBaseMampPath() + "bin\\php\\php" + versionSelection.phpversion + ".zip";
            log.Add2Log("I", "File url: " + url);
            log.Add2Log("I", "File local php folder: " + local);
            log.Add2Log("I", "File MD5: " + versionSelection.md5);
            DonwloadFileAsync startDownload = new DonwloadFileAsync(data, url, local, versionSelection.md5,handlerAfterUnzip);
            // This window closes first, so that only the modal download dialog stays open.
            this.Close();
            startDownload.ShowDialog();
        }


        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void OnMouseDown(object sender, RoutedEventArgs e)
        {

        }

    }
}
