/*
 * Starts the MAMP PRO executable from the netcoreapp3.1 subfolder next to this assembly, then
 * shuts the launcher down. Arguments passed to it depend on the launcher's own command line.
 * Progress and failures go to a file logger, and a failed start also shows a message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

namespace LauncherMAMPPRO
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shared by startup and the error path, so every log entry from one launch goes to the
        /// same logger.
        /// </summary>
        private Logger.LoggerToFile log = new Logger.LoggerToFile();
        public string commandLineLauncher = "/launcherstart";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            log.Add2Log("I", "Launcher start.");

            // Built from the assembly location rather than the working directory, so the target is
            // found however the launcher was started.
            string executingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string executeThisPage = executingDirectory + "\\netcoreapp3.1\\MAMPPRO.exe";
            log.Add2Log("I", "Launcher path: " + executeThisPage);
            OpenDocumentOnSystem(executeThisPage);
            // Runs whether or not the start succeeded; the launcher does not wait for the child
            // process.
            Application.Current.Shutdown();
        }

        protected bool OpenDocumentOnSystem(string page)
        {
            try
            {
                // Any occurrence of "logenable" in the full command line, program path included,
                // replaces the default flag, and "deletelayouts" is appended. With both present
                // the result is " /logenable /deletelayouts"; with neither it stays "
                // /launcherstart".
                string val = " /launcherstart";
                if(Environment.CommandLine.Contains("logenable"))
                {
                    val = " /logenable";
                }
                if (Environment.CommandLine.Contains("deletelayouts"))
                {
                    val += " /deletelayouts";
                }
                log.Add2Log("I", "Launcher Arguments: " + val);

                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = page,
                    Arguments = val,
                };
                // A failure to start, such as a missing file, lands in the catch below and the
                // method returns false.
                Process.Start(psi);

                return true;
            }
            catch (Exception ex)
            {
                // The user gets a generic notice, while the exception details are written to the
                // log.
                MessageBox.Show("We could not start MAMP PRO. Please check your logs and try again.", "Launcher",  MessageBoxButton.OK, MessageBoxImage.Exclamation);
                log.Add2Log("E", "Launcher exception:" + GetAllMessagesFromExceptionAndInnerException(ex));

                return false;
            }
        }

        /// <summary>
        /// Collects the outer message and stack trace, then only one level of inner exception. A
        /// null exception yields an empty list.
        /// </summary>
        private ICollection<string> GetAllMessagesFromExceptionAndInnerExceptionRaw(Exception e)
        {
            ICollection<string> retVal = new List<string>();

            if (e != null)
            {
                retVal.Add("Main Exception:");
                if (e.Message != null)
                {
                    retVal.Add(e.Message.ToString());
                }
                if (e.StackTrace != null)
                {
                    retVal.Add(e.StackTrace.ToString());
                }
                if (e.InnerException != null)
                {
                    retVal.Add("InnerException Exception:");
                    if (e.InnerException.Message != null)
                    {
                        retVal.Add(e.InnerException.Message.ToString());
                    }
                    if (e.InnerException.StackTrace != null)
                    {
                        retVal.Add(e.InnerException.StackTrace.ToString());
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Joins the collected lines, one per line. A null exception gives an empty string, and any
        /// failure while collecting gives a fixed error line instead.
        /// </summary>
        private string GetAllMessagesFromExceptionAndInnerException(Exception e)
        {
            StringBuilder retVal = new StringBuilder();
            try
            {
                ICollection<string> mult = GetAllMessagesFromExceptionAndInnerExceptionRaw(e);
                if (mult != null)
                {
                    foreach (string s in mult)
                    {
                        retVal.AppendLine(s);
                    }
                }

            }
            catch (Exception)
            {
                retVal.AppendLine("Error - Could not retreive exception metadata.");
            }
            return retVal.ToString();
        }
    }
}
