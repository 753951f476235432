/*
 * Holds the shared logic behind the application's windows: managing the bundled Apache, MySQL and
 * helper Windows services, creating SSL certificates with the bundled openssl.exe, saving settings
 * and checking for a newer release. The logger and the configurator are static, so the first
 * window constructed creates them and every later window shares them. Long-running work goes to
 * threads, a task, a BackgroundWorker or external processes whose completion handlers start the
 * next step, so multi-step jobs such as certificate creation and service removal run as callback
 * chains rather than in sequence. Results that touch the UI are marshalled back through the
 * window's Dispatcher.
 */
using ZENVOFEN.Model;
using ZENVOFEN.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using Infrastructure.Services;
using MAMPCore.Model;
using MahApps.Metro.Controls;
using MAMPCore.Utility;
using ZENVOFEN.Views;
using System.Threading.Tasks;
using System.Reflection;
using MAMPCore.Helpers;
using System.Text;
using Newtonsoft.Json;
using System.Windows.Threading;
using System.ComponentModel;
using ZENVOFEN.Windows;
using System.Security.Principal;
using Logger;
using System.Security.AccessControl;
using AutoMapper;

namespace ZENVOFEN {

    /// <summary>
    /// Subclasses inherit the Metro window chrome plus the helpers below; instance fields hold
    /// per-window state such as the parameters of the SSL chain, while static members are shared by
    /// all windows in the process.
    /// </summary>
    public class WindowBase : MetroWindow
    {

        /// <summary>
        /// Thread handles that subclasses can keep for start-up work; nothing in this class starts
        /// them.
        /// </summary>
        protected Thread threadApacheStart;

        protected Thread threadMYSQLStart;

        protected Thread threadConfigStart;

        protected Thread threadOpenStartPage;
        /// <summary>
        /// Hold processes started by this window; CloseMYSQLProcess stores the mysqladmin process
        /// it launches in procMysql.
        /// </summary>
        protected Process procApache = null;
        protected Process procMysql = null;
        /// <summary>
        /// Static so the configurator is built once, in the first constructor call, and reused by
        /// every later window.
        /// </summary>
        protected static MAMPCore.ConfiguratorFour mampcore;
        /// <summary>
        /// Parameters of the SSL chain in progress: SSLCreateSignRequest sets them, and
        /// SSLCreateKey and SSLCreateCertificate read them later from their callbacks, so a second
        /// request started before the first finishes overwrites them.
        /// </summary>
        protected string sslpassword;
        protected string sslservername;
        protected string ssloutdir;
        public int amper = 10;
        protected ZENVOFEN.Views.ControlPanel panelToMainWindow;
        protected static AppSettings appDataSettings;
        protected System.Collections.Generic.ICollection<AppPredefinedDefault> appDataPredefinedDefault;
        protected List<string> phpErrorsList;
        protected List<string> usersList;
        protected System.ComponentModel.BackgroundWorker workerLatestVersion { get; set; }
        /// <summary>
        /// Final success and failure callbacks of the SSL chain, kept in fields because the chain
        /// reaches them only after two intermediate openssl runs.
        /// </summary>
        protected MAMPCore.Utility.ServiceHelper.HandleRequest resultSSLokHandler;
        protected MAMPCore.Utility.ServiceHelper.HandleRequest resultSSLExceptionHandler;
        protected MAMPCore.Utility.ServiceHelper.HandleRequestWithIntArgument changeStartStopButtonState { get; set; }
        protected static string pathToSSLCertificate { get; set; }
        protected static string pathtosslcert { get; set; }
        protected static string pathToSSLKey { get; set; }
        public static string MessageForSerialBox { get; set; }
        public delegate void ShowLoadingIndicator();
        protected ShowLoadingIndicator showLoadingIndicator;
        public delegate void HideLoadingIndicator();
        protected HideLoadingIndicator hideLoadingIndicator;

        protected string ServicesAccountName { get; set; }
        protected static Logger.LoggerToFile log { get; set; }
        protected MAMPCore.Utility.NetworkHelper.HandleRequest portCheckOKHandler { get; set; }
		
        protected MAMPCore.Utility.NetworkHelper.HandleError portCheckFailedHandler { get; set; }
        /// <summary>
        /// Static flags, so their values are shared by every window in the process.
        /// </summary>
        protected static bool isMySQLFirstStart { get; set; }
        protected static bool isAppStart { get; set; }
        protected static bool boolSystemStartApacheMySQL=true;
        protected static bool boolStopWhenMAMPStop = false;
        protected static bool boolOpenStartPageOnMAMPStart = false;
        protected static bool boolLocalmysqlonly = false;
        private static string valueMAMPPathPredefined;
        protected MAMPCore.Utility.ServiceHelper.HandleRequest finishedrequest;
        protected MAMPCore.Utility.NetworkHelper.HandleError ShowNotifyIcon { get; set; }
        protected static string MAMPPathPredefined
        {
            get
            {
                valueMAMPPathPredefined = MAMPCore.Constants.MAMPDefaultpath;
                return valueMAMPPathPredefined;
            }
            set
            {

                valueMAMPPathPredefined = value;
            }
        }
        protected static int selectedHostID { get; set; }
        protected static string selectedServerName { get; set; }
        protected static MAMPCore.Model.VirtualHosts selectedVirtualHostData { get; set; }
        protected static int intPHPVersionSelected=0;
        protected static bool AppFirstStart=true;

        public static bool isDebugActive = false;
        protected AppSettings appData;
        /// <summary>
        /// Creates the shared logger and configurator only while they are still null, so only the
        /// first window pays their set-up cost. Each window gets its own version-check worker, with
        /// both handlers wired here, so callers only need to call RunWorkerAsync with a
        /// VersionArgumentComplex.
        /// </summary>
        public WindowBase()
        {


            if (log == null)
            {
                // The log path is built from the base install path, the logs folder and the
                // configured log file name.
                log = new LoggerToFile(MAMPCore.Utility.FileManager.ClearExcessBackSlashes(MAMPCore.Settings.Settings.GetBaseMampPath() + "\\logs\\" + MAMPCore.Constants.mampProLogFile));
            }

            log.Add2Log("I","WindowBase starting.");
            SimpleLogger.Add2LogDirectly("WindowBase starting.");

            if (mampcore == null)
            {
                log.Add2Log("I", "Init mampcore.");

                mampcore = new MAMPCore.ConfiguratorFour(GetBaseMampPath(), true);
                log.Add2Log("I", "Finished Init mampcore.");
            }

            this.workerLatestVersion = new System.ComponentModel.BackgroundWorker();
            this.workerLatestVersion.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerLatestVersion_DoWork);
            this.workerLatestVersion.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerLatestVersion_RunWorkerCompleted);

        }

        /// <summary>
        /// Rewrites the application's own .exe.config on disk: the third attribute of the first
        /// child of the connectionStrings element is set to con, so the result depends on the
        /// attribute order in that file.
        /// </summary>
        public void updateConfigFile(string con)
        {

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            var fileLocation = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).FilePath;
            xmlDoc.Load(fileLocation);

            // Requires every direct child of the root to be an element, since foreach casts each
            // node to XmlElement.
            foreach (System.Xml.XmlElement element in xmlDoc.DocumentElement)
            {
                if (element.Name == "connectionStrings")
                {
                    element.FirstChild.Attributes[2].Value = con;
                }
            }
            xmlDoc.Save(fileLocation);
        }

        /// <summary>
        /// Takes a process name without the .exe extension, as Process.GetProcessesByName expects;
        /// any exception while listing processes is swallowed and reported as not running.
        /// </summary>
        protected bool IsProcessActiveByName(string name)
        {
            try
            {
                Process[] process = Process.GetProcessesByName(name);
                if(process!=null && process.Length>=1)
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        protected string GetBaseMampPath()
        {
            return MAMPCore.Settings.Settings.GetBaseMampPath();
        }

        protected List<string> repositoryUrls { get; set; }
        /// <summary>
        /// Always returns true, so any caller that branches on it takes the service path.
        /// </summary>
        protected bool ServiceOriented()
        {
            return true;
        }

        /// <summary>
        /// Asks a running MySQL server to shut down with mysqladmin -u root shutdown. Both the
        /// process check and the launch happen on a new background thread, so the caller does not
        /// wait. Nothing is launched when no process with the MySQL process name exists. The
        /// started process is stored in procMysql but not awaited.
        /// </summary>
        protected void CloseMYSQLProcess()
        {
            string pathMamp = GetBaseMampPath();
            if (!pathMamp.EndsWith("\\"))
            {
                pathMamp += "\\";
            }

            Thread mysqlShutdown = new Thread(() =>
             {
                 if (IsProcessActiveByName(MAMPCore.Constants.PROC_MYSQL))
                 {
                     ProcessStartInfo p = new ProcessStartInfo();
                     p.FileName = pathMamp + "\\bin\\mysql\\bin\\mysqladmin.exe";
                     p.Verb = "runas";

                     string args = " -u root shutdown";
                     p.Arguments = args;
                     p.CreateNoWindow = true;
                     p.UseShellExecute = false;
                     p.WindowStyle = ProcessWindowStyle.Hidden;
                     procMysql = Process.Start(p);
                 }

             });

            mysqlShutdown.Start();
        }

        /// <summary>
        /// Registers mysqld as a Windows service under the configured service name, pointing
        /// --defaults-file at my.ini in the public conf folder. That path is quoted so install
        /// folders containing spaces stay one argument. The executable is given relative to the
        /// install folder, and request is passed on as the completion handler.
        /// </summary>
        protected void InstallMYSQLService(MAMPCore.Utility.ServiceHelper.HandleRequest request)
        {
            string mampPath = GetBaseMampPath();
            if (!mampPath.EndsWith("\\"))
            {
                mampPath += "\\";
            }
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithHandlerExt(@"\bin\mysql\bin\mysqld.exe", " --install " + MAMPCore.Constants.mysqlservicename + " --defaults-file=\"" + mampPath + MAMPCore.ConfiguratorFour.pathToPublicDir + @"\conf\mysql\my.ini" + "\"", request);
        }

        protected void InstallMAMPPROService(MAMPCore.Utility.ServiceHelper.HandleRequest request)
        {
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithHandlerExt(@"MAMPPROService.exe", " -install", request);
        }

        protected void InstallEmailrelayService(MAMPCore.Utility.ServiceHelper.HandleRequest request)
        {
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithHandlerExt(@"\bin\emailrelay\emailrelay-service.exe", "  --install", request);
        }

        /// <summary>
        /// Removes the MySQL service by name; unlike installation it needs no my.ini path.
        /// </summary>
        protected void DeInstallMYSQLService(MAMPCore.Utility.ServiceHelper.HandleRequest request)
        {
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithHandlerExt(@"\bin\mysql\bin\mysqld.exe", " --remove " + MAMPCore.Constants.mysqlservicename, request);
        }

        /// <summary>
        /// Registers Apache as a service with httpd -k install, quoting both the service name and
        /// the httpd.conf path so names or paths with spaces each stay one argument.
        /// </summary>
        protected void InstallApacheService(MAMPCore.Utility.ServiceHelper.HandleRequest request)
        {
            string mampPath = GetBaseMampPath();
            if (!mampPath.EndsWith("\\"))
            {
                mampPath += "\\";
            }
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithHandlerExt(@"\bin\apache\bin\httpd.exe", " -k install -n " + "\"" + MAMPCore.Constants.apacheservicename + "\"" + " -f " + @"""" + mampPath +  MAMPCore.ConfiguratorFour.pathToPublicDir + @"\conf\apache\httpd.conf" + "\"", request);
        }

        protected void DeinstallApacheService(MAMPCore.Utility.ServiceHelper.HandleRequest request)
        {
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithHandlerExt(@"\bin\apache\bin\httpd.exe", "-k uninstall -n " + "\"" + MAMPCore.Constants.apacheservicename + "\"", request);
        }

        /// <summary>
        /// Installs the Apache or MySQL service only when it is not yet registered. Reading
        /// ServiceController.Status throws InvalidOperationException for an unknown service name;
        /// that exception is caught and falls through to installation. A registered service whose
        /// status text matches the running or stopped constant returns early. For any other service
        /// name the status is read but nothing is installed.
        /// </summary>
        protected void InstallServices(string servicename)
        {
            ServiceController serviceController =
                new ServiceController();
            try
            {


                serviceController.ServiceName = servicename;
                var status = serviceController.Status;

                if (status.ToString() == MAMPCore.Constants.serviceStatusRunning || status.ToString() == MAMPCore.Constants.serviceStatusStopped)
                {
                    return;
                }
            }
            catch (System.InvalidOperationException)
            {
            }
            if (servicename == MAMPCore.Constants.apacheservicename)
            {
                InstallApacheService(null);
            }

            if (servicename == MAMPCore.Constants.mysqlservicename)
            {
                InstallMYSQLService(null);
            }
        }

        /// <summary>
        /// Counts matching rows in a fresh database context that is disposed before returning; one
        /// or more matches, duplicates included, give true.
        /// </summary>
        protected bool DoesVirtualHostExist(string nameVirtualHost)
        {
            using (MAMPCore.Model.Model dbcontext = new MAMPCore.Model.Model())
            {
                var result = dbcontext.VirtualHosts.Where((MAMPCore.Model.VirtualHosts w) => w.servername == nameVirtualHost).Count();
                if (result > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// First step of a three-step openssl chain. req writes servername.csr into outdir, then
        /// SSLCreateKey and SSLCreateCertificate follow as success callbacks. Only the last step
        /// calls resultok, and any failing step calls exceptionquest. outdir is concatenated
        /// directly, so it must end with a path separator. This overload puts a fixed common name
        /// into the subject.
        /// </summary>
        protected void SSLCreateSignRequest(string password, string servername, string outdir, string countryCode,
            string state, string location, string orgnization, string organizationunit, string emailAddress,
            MAMPCore.Utility.ServiceHelper.HandleRequest resultok, MAMPCore.Utility.ServiceHelper.HandleRequest exceptionquest)
        {
            // Despite the variable name this is the request (.csr) path; the .key file comes from
            // the later rsa step.
            string serverKey = outdir + servername + ".csr";
            // Stored because the callbacks that continue the chain take no parameters and read
            // these fields instead.
            sslpassword = password;
            sslservername = servername;
            ssloutdir = outdir;
            resultSSLokHandler = resultok;
            resultSSLExceptionHandler = exceptionquest;
            // Every subject field goes through StripQuotes so a quote or trailing backslash in
            // user input cannot end the quoted -subj argument early; a state typed as My "Big"
            // State becomes My Big State.
            string commandLine = " req -passout " + PasswordArgument(password) + " -config \"" + MAMPCore.Settings.Settings.GetBaseMampPath()  + @"bin\apache\conf\openssl.cnf"" -subj ""/C=" + StripQuotes(countryCode) + "/ST=" + StripQuotes(state) + "/L=" + StripQuotes(location) + "/O=" + StripQuotes(orgnization) + "/OU=" + StripQuotes(organizationunit) + "/CN=MAMP PRO Test CA/emailAddress=" + StripQuotes(emailAddress) + "\"" + " -new -out \"" + serverKey + "\"";
            // The logged text has the pass:"…" argument replaced by pass:*** so the password never
            // reaches the log file.
            log.Add2Log("I", "Creating csr with arguments:" + HidePassword(commandLine, password));
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithErrorHandlerOkHandler(MAMPCore.Settings.Settings.GetBaseMampPath(), @"\bin\apache\bin\openssl.exe", commandLine, new MAMPCore.Utility.ServiceHelper.HandleRequest(SSLCreateKey), resultSSLExceptionHandler);

        }

        /// <summary>
        /// Same chain as the overload above, except that the subject's common name comes from
        /// hostservername, stripped of quotes like the other fields.
        /// </summary>
        protected void SSLCreateSignRequest(string password, string servername, string outdir, string countryCode,
            string state, string location, string orgnization, string organizationunit, string emailAddress,
            MAMPCore.Utility.ServiceHelper.HandleRequest resultok, MAMPCore.Utility.ServiceHelper.HandleRequest exceptionquest, string hostservername)
        {
            string serverKey = outdir + servername + ".csr";
            sslpassword = password;
            sslservername = servername;
            ssloutdir = outdir;
            resultSSLokHandler = resultok;
            resultSSLExceptionHandler = exceptionquest;
            string commandLine = " req -passout " + PasswordArgument(password) + " -config \"" + MAMPCore.Settings.Settings.GetBaseMampPath()  + @"bin\apache\conf\openssl.cnf"" -subj ""/C=" + StripQuotes(countryCode) + "/ST=" + StripQuotes(state) + "/L=" + StripQuotes(location) + "/O=" + StripQuotes(orgnization) + "/OU=" + StripQuotes(organizationunit) + "/CN=" + StripQuotes(hostservername) + "/emailAddress=" + StripQuotes(emailAddress) + "\"" + " -new -out \"" + serverKey + "\"";
            log.Add2Log("I", "Creating csr with arguments:" + HidePassword(commandLine, password));
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithErrorHandlerOkHandler(MAMPCore.Settings.Settings.GetBaseMampPath(), @"\bin\apache\bin\openssl.exe", commandLine, new MAMPCore.Utility.ServiceHelper.HandleRequest(SSLCreateKey), resultSSLExceptionHandler);

        }

        /// <summary>
        /// Builds a self-signed certificate in a single openssl run, with no CSR and no passphrase.
        /// The embedded request template gets its placeholders replaced, including a list of DNS
        /// and IP entries, and is written to the all-users conf folder. openssl req -x509 then
        /// writes an unencrypted 2048-bit RSA key to keypath and a SHA-256 certificate valid for
        /// 365 days to certificatepath. resultok and exceptionquest go straight to the process
        /// helper, and the shared SSL fields are not touched.
        /// </summary>
        protected void CreateSSLRequestWithV3Data(VirtualHosts host, string country, string state, string city, string organisation, string emailAddress, string CommonName, string certificatepath, string keypath,


            MAMPCore.Utility.ServiceHelper.HandleRequest resultok, MAMPCore.Utility.ServiceHelper.HandleRequest exceptionquest)
        {
            string template = MAMPCore.Utility.ResourceManager.GetResourceText("MAMPCore.Resources.Templates.sslrequest.txt");

            template = template.Replace("MAMPPRO_country_MAMPPRO", country);
            template = template.Replace("MAMPPRO_state_MAMPPRO", state);
            template = template.Replace("MAMPPRO_city_MAMPPRO", city);
            template = template.Replace("MAMPPRO_organisation_MAMPPRO", organisation);
            template = template.Replace("MAMPPRO_emailAddress_MAMPPRO", emailAddress);
            template = template.Replace("MAMPPRO_CN_MAMPPRO", host.servername);

            //appendchildren
            StringBuilder sb = new StringBuilder();
            int serveraliaswehave = 1;
            sb.AppendLine(string.Empty);

            sb.AppendLine(string.Format("DNS.{0} = {1}", serveraliaswehave.ToString(), host.servername));

            serveraliaswehave++;
            sb.AppendLine(string.Format("DNS.{0} = {1}At{2}.local", serveraliaswehave.ToString(), host.servername, MAMPCore.Helpers.BonjourHelper.GetDnsName()));

            foreach (VirtualHostServerAlias serveralias in host.VirtualHostServerAliases)
            {
                serveraliaswehave++;
                // Aliases that validate as IPv4 become IP entries and all others become DNS
                // entries, so an IPv6 alias is written as a DNS entry.
                if (MAMPCore.Utility.NetworkHelper.ValidateIPv4(serveralias.serveralias))
                {
                    sb.AppendLine(string.Format("IP.{0} = {1}", serveraliaswehave.ToString(), serveralias.serveralias));
                }
                else
                {
                    sb.AppendLine(string.Format("DNS.{0} = {1}", serveraliaswehave.ToString(), serveralias.serveralias));
                }
            }
            sb.AppendLine(string.Empty);
            template = template.Replace("MAMPPRO_DNSList_MAMPPRO", sb.ToString());

            // The filled template is saved before openssl runs because -config reads it from disk;
            // every call overwrites the same file.
            string sslrequestfile = MAMPCore.Settings.Settings.GetAllUsersConfFolder() + MAMPCore.Constants.sslrequest;
    
            FileManager.SaveTextToFile(sslrequestfile, template, null);


            // -newkey creates the key in the same run and -nodes leaves it unencrypted, so unlike
            // the three-step chain no password is involved.
            string commandLine = String.Format(" req -config \"{0}\" -new -x509 -sha256 -newkey rsa:2048 -nodes -keyout \"{1}\" -days 365 -out \"{2}\""
                , sslrequestfile,
                keypath,
                certificatepath);


            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithErrorHandlerOkHandler(MAMPCore.Settings.Settings.GetBaseMampPath(), @"\bin\apache\bin\openssl.exe", commandLine, resultok, exceptionquest);
        }


        /// <summary>
        /// Second link of the chain, called when req succeeds. openssl rsa reads privkey.pem by
        /// relative name, unlocks it with the stored password and writes servername.key into
        /// ssloutdir. Without -passout or a cipher option that output key is unencrypted. On
        /// success the chain continues with SSLCreateCertificate.
        /// </summary>
        protected void SSLCreateKey()
        {
            string serverKey = ssloutdir + sslservername + ".key";
            string commandLine = " rsa -passin " + PasswordArgument(sslpassword) + " -in privkey.pem -out \"" + serverKey + "\"";
            log.Add2Log("I","Creating key file with arguments:" + HidePassword(commandLine, sslpassword));
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithErrorHandlerOkHandler(MAMPCore.Settings.Settings.GetBaseMampPath(), @"\bin\apache\bin\openssl.exe", commandLine, new MAMPCore.Utility.ServiceHelper.HandleRequest(SSLCreateCertificate), resultSSLExceptionHandler);

        }

        /// <summary>
        /// Last link: signs servername.csr with servername.key to produce servername.crt, valid for
        /// 3660 days, then calls the caller's stored ok handler. All three paths are built from the
        /// same ssloutdir and sslservername fields, so they match the files the earlier steps
        /// wrote.
        /// </summary>
        protected void SSLCreateCertificate()
        {
            string serverCsr = ssloutdir + sslservername + ".csr";
            string serverKey = ssloutdir + sslservername + ".key";
            string serverCert = ssloutdir + sslservername + ".crt";
            string commandLine = " x509 -passin " + PasswordArgument(sslpassword) + " -in \"" + serverCsr + "\" -out \"" + serverCert + "\" -req -signkey \"" + serverKey + "\" -days 3660 ";
            log.Add2Log("I", "Creating certification with arguments:" + HidePassword(commandLine, sslpassword));
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithErrorHandlerOkHandler(MAMPCore.Settings.Settings.GetBaseMampPath(), @"\bin\apache\bin\openssl.exe", commandLine, resultSSLokHandler, resultSSLExceptionHandler);

        }

        /// <summary>
        /// Removes every double quote and then any trailing backslashes, so a value placed inside
        /// quotes on the command line can neither close the quote nor escape the closing one;
        /// C:\x"y\ becomes C:\xy, and null becomes empty.
        /// </summary>
        private static string StripQuotes(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace("\"", string.Empty).TrimEnd('\\');
        }

        /// <summary>
        /// Builds openssl's pass: password source with the stripped password in quotes; secret
        /// becomes pass:"secret".
        /// </summary>
        private static string PasswordArgument(string password)
        {
            return "pass:\"" + StripQuotes(password) + "\"";
        }

        /// <summary>
        /// Works because it rebuilds exactly the text PasswordArgument put into the command line;
        /// pass:"secret" in the command shows as pass:*** in the log.
        /// </summary>
        private static string HidePassword(string commandLine, string password)
        {
            return commandLine.Replace(PasswordArgument(password), "pass:***");
        }

        /// <summary>
        /// Logs the message and stack trace, then the same pair for the first inner exception only;
        /// deeper inner exceptions are not logged. The outer stack trace is logged only when the
        /// outer message is non-null. Any error while logging is caught and replaced by a single
        /// log line, so the caller never sees it.
        /// </summary>
        protected void SaveExceptionMessagesAndTrace(Exception exc)
        {
            try
            {
                if (exc != null)
                {
                    if (exc.Message != null)
                    {
                        log.Add2Log("E", "Exception Message:");
                        log.Add2Log("E", exc.Message.ToString());
                        if (exc.StackTrace != null)
                        {
                            log.Add2Log("E", "Stack Trace:");
                            log.Add2Log("E", exc.StackTrace.ToString());
                        }
                    }

                    if (exc.InnerException != null)
                    {
                        if (exc.InnerException.Message != null)
                        {
                            log.Add2Log("E", "InnerException Message:");
                            log.Add2Log("E", exc.InnerException.Message.ToString());
                        }

                        if (exc.InnerException.StackTrace != null)
                        {
                            log.Add2Log("E", "Stack Trace:");
                            log.Add2Log("E", exc.InnerException.StackTrace.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
                log.Add2Log("E", "There was an error in evaluating exception or inner exception.");
            }
        }

        /// <summary>
        /// Calls the WMI Change method of Win32_Service. Its eleven parameters are positional, and
        /// only the seventh and eighth, StartName and StartPassword, are filled; the null entries
        /// leave the other settings unchanged. Returns the WMI result object, which carries the
        /// method's return code, or null when anything throws, with the error written to the simple
        /// log.
        /// </summary>
        protected object ChangeServiceUser(string servicename, string user, string password)
        {

            SimpleLogger.Add2LogDirectly("Entered change service user:" + servicename);

            object result = null;
            // The service name goes into the WMI object path between single quotes, so it must not
            // itself contain a single quote.
            string path = string.Format("Win32_Service.Name='{0}'", servicename);
            try
            {
                SimpleLogger.Add2LogDirectly("Objptah is: "+path);
                using (ManagementObject mngmntObject = new ManagementObject(new ManagementPath(path)))
                {
                    object[] methodArgs = { null, null, null, null, null, null, user, password, null, null, null };
                    result = mngmntObject.InvokeMethod("Change", methodArgs);
                }
            }
            catch (Exception exc)
            {
                SimpleLogger.Add2LogDirectly("Error: " + FileManager.GetAllMessagesFromExceptionAndInnerException(exc));
            }
            return result;
        }

        /// <summary>
        /// Runs on a thread-pool task so the caller is not blocked by the WMI calls. The account
        /// actually applied is LocalSystem with an empty password, whatever accountName is passed,
        /// and changes are made only on Vista or newer. Every listed service is tried in turn, and
        /// a service that fails is only logged by ChangeServiceUser.
        /// </summary>
        protected void UpdateUserOnApacheAndMySQL(string accountName, int serviceUserId)
        {
            Task.Factory.StartNew(() =>
            {


                accountName = "LocalSystem";
                if (MAMPCore.Helpers.SytemInformation.GetOSDetails().VistaOrNewer)
                {

                    log.Add2Log("I", "Checking and if needed updating network service accounts for Apache, MySQL, EMailRelay and MAMPPRO service");
                    log.Add2Log("I", "Account is:" + accountName);

                    ChangeServiceUser(MAMPCore.Constants.apacheservicename, accountName, string.Empty);
                    ChangeServiceUser(MAMPCore.Constants.mysqlservicename, accountName, string.Empty);
                    ChangeServiceUser(MAMPCore.Constants.servicenamenginx, accountName, string.Empty);

                    ChangeServiceUser(MAMPCore.Constants.servicenamemamppro, accountName, string.Empty);
                    ChangeServiceUser(MAMPCore.Constants.serviceNameMampDNS, accountName, string.Empty);
                    ChangeServiceUser(MAMPCore.Constants.servicenameemailrelay, accountName, string.Empty);
                    ChangeServiceUser(MAMPCore.Constants.serviceNameMemcached, accountName, string.Empty);
                    ChangeServiceUser(MAMPCore.Constants.serviceNameRedis, accountName, string.Empty);


                    log.Add2Log("I", "Finished updating network service accounts for Apache, MySQL, EMailRelay and MAMPPRO service");
                }
            }).ContinueWith((continuation) =>
            {

                // The continuation runs whether the task succeeded or failed. ChangeServiceUser
                // catches its own errors, so an exception here comes from the OS check or the
                // logging, and it is only logged.
                if (continuation.Exception != null)
                {
                    log.Add2Log("E", "There was an error in changing user rights.");
                    return;
                }

                log.Add2Log("I", "Rights updated ok.");
            });
        }

        /// <summary>
        /// Linear search of the controller's in-memory list; it returns the first host whose
        /// servername matches exactly, with case counting, or null when none does.
        /// </summary>
        protected VirtualHosts GetDataForHostServerName(VirtualHostController hostController, string serverName)
        {
            foreach (VirtualHosts host in hostController.virtualHosts)
            {
                if (host.servername == serverName)
                {
                    return host;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs synchronously on the UI thread, so worker threads can call it. The new control
        /// panel is shown and kept in panelToMainWindow before this window closes.
        /// </summary>
        protected void ShowMainWindow()
        {
            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(
                                                 delegate
                                                 {
                                                     panelToMainWindow = new ControlPanel();
                                                     panelToMainWindow.Show();
                                                     this.Close();
                                                 }));
        }

        /// <summary>
        /// Starts the removal chain: Apache, then MySQL, then the MAMPPROService executable, then
        /// email relay. Each step starts only from the previous step's completion handler, and
        /// DeinstallFinished is the empty end of the chain.
        /// </summary>
        protected void DeinstallApache()
        {
            DeinstallApacheService(new MAMPCore.Utility.ServiceHelper.HandleRequest(DeinstallMySQL));
        }
        protected void DeinstallMySQL()
        {
            DeInstallMYSQLService(new MAMPCore.Utility.ServiceHelper.HandleRequest(DeinstallMAMPService));
        }

        protected void DeinstallMAMPService()
        {
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithHandlerExt(@"\MAMPPROService.exe", " -uninstall ", new MAMPCore.Utility.ServiceHelper.HandleRequest(DeinstallEMailRelay));

        }

        protected void DeinstallEMailRelay()
        {
            MAMPCore.Utility.ProcessStartHelper.DoShellExecuteCommandWithHandlerExt(@"\bin\emailrelay\emailrelay-service ", " --remove ", new MAMPCore.Utility.ServiceHelper.HandleRequest(DeinstallFinished));
        }

        protected void DeinstallFinished()
        {
        }
        /// <summary>
        /// Saves pending database changes first. When a settings model is given, it also exports
        /// the settings, the hosts and the DNS providers as indented JSON; each is passed through
        /// basicconverttoencfile and written to its own file under the base path. A null dbcontext
        /// does nothing at all, and a null dataContext only saves the database.
        /// </summary>
        protected void SaveContext(MAMPCore.Model.Model dbcontext, IModel dataContext)
        {
            if (dbcontext != null)
            {
                dbcontext.SaveChanges();
                if (dataContext != null)
                {
                    AppSettings appData = new AppSettings();

                    
                    // AutoMapper copies the members that IModel and AppSettings share by name. The
                    // three assignments after it override whatever the mapping produced for those
                    // members, and phpversion comes from PhpVersionSelectedText.
                    MapperConfiguration config = new MapperConfiguration(cfg =>
                    {
                        cfg.CreateMap<IModel, AppSettings>();
                    });
                    IMapper mapper = config.CreateMapper();

                    AppSettings appdata = mapper.Map<IModel, AppSettings>(dataContext);
                    appdata.dnsservicelogfile = dataContext.dnsservicelogfile;
                    appdata.DnsUpdateInterval = dataContext.DnsUpdateInterval;
                    appdata.phpversion = dataContext.PhpVersionSelectedText;


                    // ReferenceLoopHandling.Ignore skips a property that would point back to an
                    // object already being serialized, instead of throwing on the cycle.
                    string jsonofsettings = MAMPCore.Utility.Conversions.basicconverttoencfile(JsonConvert.SerializeObject(appdata, Formatting.Indented, new JsonSerializerSettings()
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                    }));
                    FileManager.SaveTextToFile(MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.servicesbindataAppSettings, jsonofsettings, null);

                    jsonofsettings = JsonConvert.SerializeObject(dataContext.HostsCollection, Formatting.Indented, new JsonSerializerSettings()
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                    });
                    string enchosts = MAMPCore.Utility.Conversions.basicconverttoencfile(jsonofsettings);
                    FileManager.SaveTextToFile(MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.servicesbindataHostsCollection, enchosts, null);

                    jsonofsettings = JsonConvert.SerializeObject(dataContext.DNSProviders, Formatting.Indented, new JsonSerializerSettings()
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                    });
                    string encprovs = MAMPCore.Utility.Conversions.basicconverttoencfile(jsonofsettings);
                    FileManager.SaveTextToFile(MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.servicesbindataDNSProviders, encprovs, null);

                }
            }
        }

        /// <summary>
        /// Synchronous dispatcher call, so a worker thread can set a control's content and waits
        /// until the UI thread has applied it.
        /// </summary>
        protected void PostDataOnUIThread(System.Windows.Controls.ContentControl control, string text)
        {
            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(
                                                                                             delegate
                                                                                             {
                                                                                                 control.Content = text;
                                                                                             }));
        }

        /// <summary>
        /// Uses the beta metadata address when a beta caption is set, downloads it synchronously
        /// with the argument 20 and deserializes the JSON; download or parse errors propagate to
        /// the caller.
        /// </summary>
        protected ZENVOFEN.Model.LatestMampVersion GetLatestVersionMetaData()
        {
            FileDownloader downloader = new FileDownloader();
            string versionMetaData = MAMPCore.Constants.mamp_latest;
            if (!String.IsNullOrEmpty(MAMPCore.Settings.Settings.GetPROBetaVersionWithCaption()))
            {
                versionMetaData = MAMPCore.Constants.mamp_latest_beta;
            }
            return JsonConvert.DeserializeObject<ZENVOFEN.Model.LatestMampVersion>(downloader.DownloadAsStringNonThread(versionMetaData, 20));
        }

        /// <summary>
        /// Runs on the worker's thread. The argument must be a VersionArgumentComplex, whose
        /// argument and dataContext are passed on to the completion handler with the downloaded
        /// version. Any exception is swallowed and leaves e.Result null, which the completion
        /// handler then ignores without any message.
        /// </summary>
        protected void workerLatestVersion_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            VersionArgumentComplex arg = (VersionArgumentComplex)(e.Argument);

            try
            {
                ZENVOFEN.Model.LatestMampVersion version = GetLatestVersionMetaData();
                VersionResultComplex versionResult = new VersionResultComplex();
                versionResult.argument = arg.argument;
                versionResult.dataContext = arg.dataContext;
                versionResult.version = version;
                e.Result = versionResult;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Versions are compared as doubles produced by the FileManager helpers. Without a beta, a
        /// prompt appears only when the downloaded version is greater than the running assembly's.
        /// With a beta caption set, a higher beta revision also triggers it: local 5.0 at beta
        /// revision 2 against online 5.0 with betarevision 3 still prompts, labelled BETA 5.0.
        /// </summary>
        protected void workerLatestVersion_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Result is VersionResultComplex version)
            {
                // Missing version data or a missing data context ends the check with a log line
                // and no dialog.
                if (version.version == null || version.version.latestVersion == null)
                {
                    log.Add2Log("I", "Version is Nullable from internet!");
                    return;
                }

                if (version.dataContext == null)
                {
                    log.Add2Log("I", "Version.dataContext is Nullable from internet!");
                    return;
                }
                string latestVersionFromEnetString = version.version.latestVersion.Trim();

                log.Add2Log("I", "Setup version from internet:" + latestVersionFromEnetString);

                double fromInternet = FileManager.GetDoubleFromFileVersion(latestVersionFromEnetString);
                log.Add2Log("I", "Converted version from internet:" + fromInternet.ToString());


                double fromLocal = MAMPCore.Utility.FileManager.GetMAMPFileVersionAsDouble(Assembly.GetExecutingAssembly());

                bool betaActive = !String.IsNullOrEmpty(MAMPCore.Settings.Settings.GetPROBetaVersionWithCaption());
                bool bettarevisionUpdated = false;
                if (betaActive)
                {
                    if (fromInternet > FileManager.GetMAMPFileVersionAsDouble(Assembly.GetExecutingAssembly()) || version.version.betarevision > MAMPCore.Settings.Settings.GetBetaRevision())
                    {
                        bettarevisionUpdated = true;
                    }
                }

                if ((fromInternet > FileManager.GetMAMPFileVersionAsDouble(Assembly.GetExecutingAssembly()) && !betaActive) || (betaActive && bettarevisionUpdated))
                {
                    //getlatest after checking
                    this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(
                                           delegate
                                           {
                                               log.Add2Log("I", "Version from Internet is newer then version locally.");
                                               if(ShowNotifyIcon!=null)
                                               {
                                                   // ShowNotifyIcon receives the version text with 0
                                                   // here and with 1 in the up-to-date branch.
                                                   ShowNotifyIcon(version.version.latestVersion, 0);
                                               }
                                               string theMessage = String.Format(ZENVOFEN.Properties.Resources.WindowBase_detectednewversion, version.version.latestVersion);
                                               if (betaActive)
                                               {
                                                   theMessage = String.Format(ZENVOFEN.Properties.Resources.WindowBase_detectednewversion, "BETA " + version.version.latestVersion);
                                               }
                                               MessageBoxWithCheckBox messageBox = new MessageBoxWithCheckBox(version.dataContext, theMessage, ZENVOFEN.Properties.Resources.WindowBase_Checknewversion, ZENVOFEN.Properties.Resources.WindowBase_ChecknewversionTitle, true, version.dataContext.AskToUpdate);
                                               messageBox.ShowDialog();
                                               // Only a confirmed dialog opens the downloads page,
                                               // through the shell.
                                               if (messageBox.DialogResult == true)
                                               {
                                                   OpenDocumentOnSystemExt(MAMPCore.Constants.urlMampDownloads);
                                               }
                                           }));
                }
                else
                {
                    // When no update is found, the up-to-date dialog appears only for argument 1,
                    // and any other value ends silently. Here the checkbox state is written back
                    // into AskToUpdate after the dialog closes.
                    if (version.argument == 1)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(
                                                delegate
                                                {
                                                    if (ShowNotifyIcon != null)
                                                    {
                                                        ShowNotifyIcon(version.version.latestVersion, 1);
                                                    }
                                                    MessageBoxWithCheckBox messageBox = new MessageBoxWithCheckBox(version.dataContext, ZENVOFEN.Properties.Resources.WindowBase_latestversion, ZENVOFEN.Properties.Resources.WindowBase_Checknewversion, ZENVOFEN.Properties.Resources.WindowBase_ChecknewversionTitle, false, version.dataContext.AskToUpdate);
                                                    messageBox.ShowDialog();
                                                    version.dataContext.AskToUpdate = messageBox.OptionChecked;
                                                }));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a new thread so the caller is not blocked by the database read or the deletions.
        /// If there are several AppSettings rows, the last one read wins; it is copied through
        /// AutoMapper into a new object before the context is disposed. Logs are cleared only when
        /// that setting is on and neither the Apache nor the MySQL service is active. request is
        /// then invoked on this worker thread in every case, even when no settings row exists.
        /// </summary>
        protected void ClearLogsOnStartup(MAMPCore.Utility.ServiceHelper.HandleRequest request)
        {
            Thread initJustAppSettings = new Thread(new ThreadStart(() =>
            {
                AppSettings appData = null;
                using (var dbcontext = new MAMPCore.Model.Model())
                {
                    foreach (MAMPCore.Model.AppSettings appSettings in dbcontext.AppSettingsData.Select(w => w))
                    {
                        MapperConfiguration config = new MapperConfiguration(cfg =>
                        {
                            cfg.CreateMap<MAMPCore.Model.AppSettings, MAMPCore.Model.AppSettings>();
                        });
                        IMapper mapper = config.CreateMapper();
                        appData = mapper.Map<MAMPCore.Model.AppSettings, AppSettings>(appSettings);

                    }
                }

                if (appData != null)
                {
                    if (appData.ClearLogsOnStartup)
                    {
                        log.Add2Log("I", "Clearing logs directory.");

                        if (!(ServiceHelper.IsServiceActive(MAMPCore.Constants.apacheservicename) || ServiceHelper.IsServiceActive(MAMPCore.Constants.mysqlservicename)))
                        {
                            // Deletes every file directly in the main logs folder, then the four
                            // log files named in the settings, each resolved against the base path
                            // by CreateLogFilePathFromFilePath.
                            DirectoryInfo di = new DirectoryInfo(MAMPCore.Settings.Settings.GetBaseMampPath() + MAMPCore.Constants.mainlogsPath);
                            foreach (FileInfo file in di.GetFiles())
                            {
                                MAMPCore.Utility.FileManager.DeleteFile(MAMPCore.Settings.Settings.GetBaseMampPath() + @"\logs\" + file.Name);
                            }

                            MAMPCore.Utility.FileManager.DeleteFile(MAMPCore.Utility.FileManager.CreateLogFilePathFromFilePath(MAMPCore.Settings.Settings.GetBaseMampPath(), appData.logfilesdir, false));
                            MAMPCore.Utility.FileManager.DeleteFile(MAMPCore.Utility.FileManager.CreateLogFilePathFromFilePath(MAMPCore.Settings.Settings.GetBaseMampPath(), appData.mysqlerrorloglocation, false));
                            MAMPCore.Utility.FileManager.DeleteFile(MAMPCore.Utility.FileManager.CreateLogFilePathFromFilePath(MAMPCore.Settings.Settings.GetBaseMampPath(), appData.dnsservicelogfile, false));
                            MAMPCore.Utility.FileManager.DeleteFile(MAMPCore.Utility.FileManager.CreateLogFilePathFromFilePath(MAMPCore.Settings.Settings.GetBaseMampPath(), appData.logfilesPHP, false));
                        }
                    }
                }

                log.Add2Log("I", "Handling delegate after Logs clear method.");
                if (request != null)
                {
                    request();
                }

            }));

            initJustAppSettings.Start();
        }

        /// <summary>
        /// Checks each virtual host's document root for ServicesAccountName and stops at the first
        /// failure, so the user sees at most one error box from CheckIfWriteableFolder per call;
        /// with no hosts it returns true.
        /// </summary>
        protected bool CheckForAllMAMPPROFolders()
        {
            using (var dbcontext = new MAMPCore.Model.Model())
            {
                foreach (MAMPCore.Model.VirtualHosts vhost in dbcontext.VirtualHosts.Select(w => w))
                {

                    if (!CheckIfWriteableFolder(vhost.documentroot, this.ServicesAccountName))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Returns true only when the account's rights on dir include Write or CreateFiles, and
        /// also Read or ListDirectory. Any failure, including the exceptions thrown here for
        /// missing rights, is shown in a warning box and becomes false, so callers only need the
        /// boolean. An ArgumentException gets the generic path-directive message instead of its own
        /// text.
        /// </summary>
        protected bool CheckIfWriteableFolder(string dir, string account)
        {
            try
            {

                FileSystemRights rights = ServiceHelper.GetAllRulesForDirAndUser(dir, account);

                // Write and Read are combined flags, and HasFlag needs all of their bits, so the
                // single CreateFiles and ListDirectory bits are accepted as alternatives.
                if (!rights.HasFlag(FileSystemRights.Write) && !rights.HasFlag(FileSystemRights.CreateFiles))
                {
                    throw new Exception(String.Format(ZENVOFEN.Properties.Resources.MAMPPRO_ErrorWritableAccessFolder, dir, account));
                }
                if (!rights.HasFlag(FileSystemRights.Read) && !rights.HasFlag(FileSystemRights.ListDirectory))
                {
                    throw new Exception(String.Format(ZENVOFEN.Properties.Resources.MAMPPRO_ErrorWritableAccessFolder, dir, account));
                }
                return true;
            }
            catch (ArgumentException)
            {
                MessageBox.Show(ZENVOFEN.Properties.Resources.MAMPPRO_ErrorInPathDirective, ZENVOFEN.Properties.Resources.MAMPPRO_ErrorConfigurationCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            catch (System.IO.IOException exc)
            {

                if (String.IsNullOrEmpty(exc.Message))
                {
                    MessageBox.Show(String.Format(ZENVOFEN.Properties.Resources.MAMPPRO_ErrorFolderNotAccessable, dir, account), ZENVOFEN.Properties.Resources.MAMPPRO_ErrorConfigurationCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    MessageBox.Show(exc.Message.ToString(), ZENVOFEN.Properties.Resources.MAMPPRO_ErrorConfigurationCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }


            }
            catch (Exception exc)
            {
                if (String.IsNullOrEmpty(exc.Message))
                {
                    MessageBox.Show(String.Format(ZENVOFEN.Properties.Resources.MAMPPRO_ErrorFolderNotAccessable, dir, account), ZENVOFEN.Properties.Resources.MAMPPRO_ErrorConfigurationCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    MessageBox.Show(exc.Message.ToString(), ZENVOFEN.Properties.Resources.MAMPPRO_ErrorConfigurationCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }


            }
            return false;
        }

        /// <summary>
        /// Hands the path or URL to the shell with UseShellExecute, so its default handler opens
        /// it. The call runs synchronously on the UI thread, and a failure shows a warning box. It
        /// returns true whether or not opening worked.
        /// </summary>
        protected bool OpenDocumentOnSystemExt(string page)
        {
            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(
                       delegate
                       {
                           try
                           {
                               Process.Start(new ProcessStartInfo
                               {
                                   FileName = page,
                                   UseShellExecute = true
                               });
                           }
                           catch (Exception)
                           {
                               MessageBox.Show(ZENVOFEN.Properties.Resources.WindowBase_Couldnotopen + " " + page, ZENVOFEN.Properties.Resources.WindowBase_CouldnotopenTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                           }
                       }));
            return true;
        }
    }
}
