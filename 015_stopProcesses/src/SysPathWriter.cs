/*
 * Undoes MAMP's changes to the machine. It deletes php.ini from the folder of each version
 * returned by PHPSettings.InitPhpSettings. It then rewrites the system-wide Path registry value to
 * drop entries containing the MAMP base path. CreateSystemPathVariable can also append entries
 * from a collection, and it writes the registry only when it removed or appended something.
 */
using MAMPCore;
using MAMPCore.Settings;
using MAMPCore.Utility;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace stopProcesses
{
    public class SysPathWriter
    {
        public SysPathWriter()
        {
        }
        public void ClearAllPaths()
        {
            ICollection<string> oldpathlist = new List<string>();
            string newbasePath = Settings.GetBaseMampPath();
            //delete php ini files in folders
            List<string> phpversionswithmysql = PHPSettings.InitPhpSettings();
            SimpleLogger.Add2LogDirectly("Clearing PHP ini files.");

            foreach (string mysqlversion in phpversionswithmysql)
            {
                // Each folder is the base path, then the optional PHP folder, then "php" plus the
                // version, then a trailing backslash, all passed through ClearExcessBackSlashes,
                // so "php.ini" is appended directly.
                string pathtophpini = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + Constants.phpoptionalfolder + "php" + mysqlversion+ "\\");
                FileManager.DeleteFile((pathtophpini + "php.ini"));
                SimpleLogger.Add2LogDirectly((pathtophpini + "php.ini"));
            }
            //delete environment paths

            SimpleLogger.Add2LogDirectly("MAMP path for Sys Environment Path clear is :" + newbasePath);

            CreateSystemPathVariable(newbasePath, oldpathlist);
            SimpleLogger.Add2LogDirectly("After clearing sys path.");
        }
        private void CreateSystemPathVariable(string basepath, ICollection<string> paths)
        {
            bool needtoRemove = false;
            const string userRoot = "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment";
            RegistryKey envKey = Registry.LocalMachine.CreateSubKey(userRoot);
            // DoNotExpandEnvironmentNames keeps tokens like %SystemRoot% literal, and the value is
            // written back as ExpandString, so those tokens survive the rewrite. A missing value
            // reads as an empty string.
            string syspath = (string)envKey.GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames);
            //remove existing
            List<string> allpathelement = Regex.Split(syspath, ";").Where(x => x.Contains(basepath)).ToList();
            foreach (string existplace in allpathelement)
            {
                bool existplacehasprevDelimiter = false;
                bool existplacehasafterDelimiter = false;
                if (syspath.Contains(existplace + ";"))
                {
                    existplacehasafterDelimiter = true;
                }
                if (syspath.Contains(";" + existplace))
                {
                    existplacehasprevDelimiter = true;
                }
                string replaceitem = existplace;
                // The replacement depends on where the entry sits. In "A;M;B" both delimiters
                // exist, so ";M;" becomes ";" and gives "A;B". In "A;M" only the leading one
                // exists, so ";M" is removed and gives "A". An entry that is the whole Path has
                // neither delimiter and is left alone.
                if (existplacehasprevDelimiter && existplacehasafterDelimiter)
                {
                    replaceitem = ";" + existplace + ";";
                }
                else if (existplacehasprevDelimiter)
                {
                    replaceitem = ";" + existplace;
                }
                else if (existplacehasafterDelimiter)
                {
                    replaceitem = existplace + ";";
                }

                if (existplacehasprevDelimiter | existplacehasafterDelimiter)
                {
                    needtoRemove = true;
                    syspath = syspath.Replace(replaceitem, existplacehasprevDelimiter && existplacehasafterDelimiter ? ";" : string.Empty);
                }
            }
            //add new ones
            foreach (string path in paths)
            { 
                if (syspath.EndsWith(";"))
                {
                    syspath = syspath + path + ";";
                }
                else
                {
                    syspath = syspath + ";" + path + ";";
                }
            }

            // The registry is written only when there are paths to add or an entry was removed;
            // otherwise Path stays untouched.
            if (paths.Count > 0 | needtoRemove)
            {
                Registry.LocalMachine.CreateSubKey(userRoot).SetValue("Path", syspath, RegistryValueKind.ExpandString);
            }
        }
    }
}
