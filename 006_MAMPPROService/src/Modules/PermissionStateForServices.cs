/*
 * Builds a JSON report of directory permission checks for the current Windows user.
 * GetStateAsString loads the stored virtual-host list, adds the check for the base htdocs folder
 * first, then passes the list to GetState. GetState appends one entry per host's document root,
 * labelled with the host's server name. The parameterless GetState returns null.
 */
using MAMPCore;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.Principal;

namespace MAMPPROService.Modules
{
    public class PermissionStateForServices : IMAMPPROServiceState
    {
        /// <summary>
        /// Filled only by InitHostData, which GetStateAsString calls before reading it.
        /// </summary>
        List<VirtualHosts> virtualHosts;
        

        public PermissionPathData GetState(ICollection<VirtualHosts>hosts, PermissionPathData alllist)
        {

            foreach (var item in hosts)
            {                
                var perm = FileManager.DirectoryHasPermission(item.documentroot);
                perm.name = item.servername;
                alllist.allpaths.Add(perm);
            }
            return alllist;
        }

        public PermissionPathData GetState()
        {
            return null;
        }

        public string GetStateAsString()
        {
            InitHostData();

            PermissionPathData alllist = new PermissionPathData(); ;
            alllist.computeruser = WindowsIdentity.GetCurrent().Name;
            alllist.allpaths = new List<PermissionData>();
            // The path is the base path with "htdocs\" appended, so the base path is expected to
            // end with a separator.
            var perm = FileManager.DirectoryHasPermission(Settings.GetBaseMampPath() + "htdocs" + @"\");
            perm.name = "MAMP htdocs folder";
            alllist.allpaths.Add(perm);

            var state = this.GetState(virtualHosts, alllist);
            return JsonConvert.SerializeObject(state);
        }


        void InitHostData()
        {            
            // The stored text is passed through the converter before it is parsed as JSON into the
            // host list.
            string str = FileManager.LoadTextFromFile(Settings.GetBaseMampPath() + Constants.servicesbindataHostsCollection);
            var decrypted = Conversions.basicconverttodecfile(str);

            virtualHosts = JsonConvert.DeserializeObject<List<VirtualHosts>>(decrypted);

        }        
    }
}
