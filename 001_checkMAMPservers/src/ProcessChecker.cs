using System;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using MAMPCore;
using MAMPCore.Interfaces;
using MAMPCore.Servers;
using MAMPCore.Settings;
using MAMPCore.Utility;

namespace checkMAMPservers
{
    class ProcessChecker
    {
        /// <summary>
        /// Needed for port number determination and also for 
        /// determining apache is configured on port 80 or 8080 (alternative)
        /// </summary>
        ParserMAMPConfFiles parse{get;set;}

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessChecker() {

            // The parser is built from the base path plus fixed relative config paths, so both
            // config files are located relative to the installation root.
            parse = new ParserMAMPConfFiles(Settings.GetBaseMampPath() + Constants.apacheconfpath, 
                Settings.GetBaseMampPath() + Constants.mysqlconfpath);

        }

        /// <summary>
        /// This should return appropriate error code:
        /// 2 - at least one of processes is running
        /// 0 - no processes are running
        /// </summary>
        public int CheckRunnig()
        {
            bool mampapps = ProccessStartManager.CheckAnyMAMPandPROappIsRunnig();
            bool webserver = CheckWebServer();
            bool mysql = ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL,false, true,
                 parse.GetMySQLDataDirFromConf());

            // Any one of the three checks is enough; all three are always evaluated, so a slow
            // check is not skipped when an earlier one is true.
            if (mampapps || webserver || mysql)
            {
                return 2;
            }
            else
                return 0;
        }

        /// <summary>
        /// This should return appropriate error code:
        /// 1 - one/more services running
        /// 0 - no services running
        /// </summary>
        public int CheckServices()
        {
            // The first active service returns 1 at once, so the result is 1 for any number of
            // active services, never a count.
            if (ServiceHelper.IsServiceActive(Constants.apacheservicename))
            {
                return 1;
            }
            if (ServiceHelper.IsServiceActive(Constants.servicenamenginx))
            {
                return 1;
            }
            if (ServiceHelper.IsServiceActive(Constants.mysqlservicename))
            {
                return 1;
            }
            if (ServiceHelper.IsServiceActive(Constants.servicenamemamppro))
            {
                return 1;
            }
            if (ServiceHelper.IsServiceActive(Constants.serviceNameMampDNS))
            {
                return 1;
            }
            if (ServiceHelper.IsServiceActive(Constants.servicenameemailrelay))
            {
                return 1;
            }
            if (ServiceHelper.IsServiceActive(Constants.serviceNameMemcached))
            {
                return 1;
            }
            if (ServiceHelper.IsServiceActive(Constants.serviceNameRedis))
            {
                return 1;
            }
            return 0;
        }
   
        /// <summary>
        ///  Checks if the currently selected webserver
        ///  (apache or nginx) is running
        /// </summary>
        private bool CheckWebServer()
        {
         // A second parser is built here rather than reusing the one from the constructor; both
         // read the same two config files.
         ParserMAMPConfFiles parse = new ParserMAMPConfFiles(Settings.GetBaseMampPath() + Constants.apacheconfpath,
                Settings.GetBaseMampPath() + Constants.mysqlconfpath);

         string MampProPath = Settings.GetBaseMampPath() + "MAMP.exe.config";
         // The WebServer value chooses between nginx and Apache; anything other than the nginx
         // name, including a missing value, falls through to Apache.
         string getWebServer = FileManager.GetValueFromMAMPAppConfFile("WebServer",MampProPath);

         IWebServer server = this.ChooseWebServer(getWebServer,parse);

            if (server.IsRunning())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Helper method to create web server objet from choosen web server app name
        /// </summary>
        protected IWebServer ChooseWebServer(string serverName, ParserMAMPConfFiles parse)
        {
            IWebServer req = null;

            if (serverName == Constants.nginx_app)
            {
                int port = parse.getNginxListenPort();
                string phpVer = parse.GetPHPversion();
                // The nginx object gets the loopback address, the parsed listen port, a fixed port
                // 9100 and the php.ini path built from the PHP version folder.
                req = new NginxWebServer("127.0.0.1", port, 9100,
                                                  phpVer, FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath()
                                                 + Constants.mainconfPath + phpVer + "\\php.ini"));
            }
            else
            {
                 int port = 80;
                 // TryParse sets port to 0 when parsing fails, overwriting the default of 80, so
                 // an unreadable config value yields port 0.
                 int.TryParse(parse.getApachePortFromConf(), out port);
                 req = new ApacheWebServer(port);
            }

            return req;
            
        }
 
        /// <summary>
        /// Read mysql port from the text of the my.cnf configuration file.
        /// </summary>
        /// <returns>Return port number as string.</returns>
        public static string GetMySQLPortFromConf(string mysqlConfText)
        {
            // The pattern needs the port line to follow a line break and use two tabs before the
            // equals sign; other spacing is not matched and gives an empty string.
            Match resultMatch = Regex.Match(mysqlConfText, @"[\r\n]port\t\t= +([0-9]+)");
            if (resultMatch.Success)
            {
                // check for number contained in match
                Match resultNumbMatch = Regex.Match(resultMatch.Value.ToString(), @"(\d+)");
                if (resultNumbMatch.Success)
                {
                    try
                    {
                        // Parsing and reformatting drops leading zeros, e.g. "03306" becomes
                        // "3306"; a value too large for int is caught and ends in the empty
                        // result.
                        int parsed = int.Parse(resultNumbMatch.Value);
                        return parsed.ToString();
                    }
                    catch (Exception exc)
                    {
                        exc.Message.ToString();
                    }
                }
            }
            // An empty string means no usable port was found.
            return string.Empty;
        }

        /// <summary>
        /// Actual stopping happens here...
        /// </summary>
        /// <param name="mysqlport"></param>
        private static void DoProcessStopping(int mysqlport)
        {
                 ProccessStartManager.StopAllMAMPFreeProcessesBlockUI(mysqlport);
                 return;
        } 


  

    }
}
