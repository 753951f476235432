/*
 * Drives the stopping of MAMP processes in two steps. It first calls the exe-stopping routine. It
 * then reads the MySQL port from the MySQL config file and passes it to the port-based stop
 * routine, falling back to 3306 when no port can be found or parsed.
 */
using MAMPCore;
using MAMPCore.Settings;
using MAMPCore.Utility;
using System;
using System.Text.RegularExpressions;

namespace stopProcesses
{
    public class Stopper
    {
        public Stopper()
        {
        }

        public void DoStopping()
        {
            string mysqlconfpath = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + Constants.mysqlconfpath);
            string mysqlport = string.Empty;
            ProccessStartManager.StopAllMAMPExesBlockUI();
            mysqlport = GetMySQLPortFromConf(FileManager.LoadTextFromFile(mysqlconfpath));
            if (string.IsNullOrEmpty(mysqlport))
            {
                SimpleLogger.Add2LogDirectly("Mysqlport is empty. Set to default 3306.");
                mysqlport = "3306";
            }
            if (int.TryParse(mysqlport, out int mysqlport_i))
            {
                DoProcessStopping(mysqlport_i);
            }
            else
            {
                DoProcessStopping(3306);
            }
        }
        public static string GetMySQLPortFromConf(string mysqlConfText)
        {
            // The pattern needs a line break, then "port", two tabs, "=", one or more spaces and
            // digits. For example, "\nport\t\t= 3307" matches and the second regex pulls out
            // "3307". A port line with other spacing does not match, so the method returns an
            // empty string.
            Match matchresult = Regex.Match(mysqlConfText, @"[\r\n]port\t\t= +([0-9]+)");

            if (matchresult.Success)
            {
                Match justports = Regex.Match(matchresult.Value.ToString(), @"(\d+)");
                if (justports.Success)
                {
                    try
                    {
                        // Digits too long for an int make int.Parse throw, and the catch then
                        // leads to the empty-string return.
                        int port_i = int.Parse(justports.Value);
                        return port_i.ToString();
                    }
                    catch (Exception ex)
                    {
                        ex.Message.ToString();
                    }
                }
            }
            return string.Empty;
        }
        private static void DoProcessStopping(int mysqlport)
        {
            ProccessStartManager.StopAllMAMPFreeProcessesBlockUI(mysqlport);
        }
    }
}
