/*
 * Shuts down the MAMP executables, then reads the MySQL config file to find its port and passes
 * that port to a second stop call. When no port is found or it won't parse as an int, 3306 is used
 * instead.
 */
using MAMPCore;
using MAMPCore.Settings;
using MAMPCore.Utility;
using System.Text.RegularExpressions;
namespace stopProcessesMAMP
{
    public class Stopper
    {
        public Stopper(){}
        public void DoStopping()
        {
            // The base path and the relative config path are joined, then doubled backslashes are
            // collapsed.
            var mysqlconfpath=FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + Constants.mysqlconfpath);
            var mysqlconftext = string.Empty;
            var checkMysqlPort = string.Empty;
            ProccessStartManager.StopAllMAMPExesBlockUI();
            mysqlconftext = FileManager.LoadTextFromFile(mysqlconfpath);
            checkMysqlPort = GetMySQLPortFromConf(mysqlconftext);
            if(string.IsNullOrEmpty(checkMysqlPort))
            {
                SimpleLogger.Add2LogDirectly("Mysqlport is empty. Set to default 3306.");
                checkMysqlPort = "3306";
            }
            // This is a second fallback to 3306, for a value that is present but not a valid int.
            if (int.TryParse(checkMysqlPort, out var checkMysqlPortInt))
            {
                DoProcessStopping(checkMysqlPortInt);
            }
            else
            {
                DoProcessStopping(3306);
            }
        }

        public static string GetMySQLPortFromConf(string mysqlConfText)
        {
            // This needs a line break, "port", two tabs, "=", spaces, then digits. For example,
            // "\nport\t\t= 3307" matches. Only the first match is used.
            var portPattern = @"[\r\n]port\t\t= +([0-9]+)";
            var portMatch= Regex.Match(mysqlConfText,portPattern);
            if(portMatch.Success)
            {
                // The match value begins with the line break, so the digits are pulled out
                // separately.
                var numPromise=Regex.Match(portMatch.Value.ToString(),@"(\d+)");
                if(numPromise.Success)
                {
                    try
                    {
                        // Parsing drops leading zeros ("03306" becomes "3306"). A digit run too
                        // large for an int lands in the catch, and the method returns empty.
                        var intNum = int.Parse(numPromise.Value);
                        return intNum.ToString();
                    }
                    catch(System.Exception exp)
                    {
                        exp.Message.ToString();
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
