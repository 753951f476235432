namespace MAMPCore.Helpers
{
    using System.Collections.Generic;
    using System.Linq;
    using MAMPCore.Model;
    using MAMPCore.Utility;
    using Newtonsoft.Json;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// The recently selected hosts, highest Sort first, kept in the current user's folder
    /// (recenthosts.json) across starts.
    /// </summary>
    public static class RecentHostsManager
    {
        private static string RecentFile
        {
            get { return Settings.GetCurrentUserMAMPFolder() + "recenthosts.json"; }
        }

        /// <summary>Fills the list from the file, without the entries whose host is no longer in the hosts tree, with the hosts' names.</summary>
        public static void LoadFromFileClearOld(ICollection<RecentVirtualHost> recent, IEnumerable<VirtualHosts> hosts)
        {
            recent.Clear();
            if (FileManager.FileExists(RecentFile))
            {
                var stored = JsonConvert.DeserializeObject<List<RecentVirtualHost>>(FileManager.LoadTextFromFile(RecentFile));
                foreach (var item in stored ?? new List<RecentVirtualHost>())
                {
                    if (VirtualHostsHelper.CheckHostPresentInCollection(hosts, item.Guid))
                    {
                        item.Name = VirtualHostsHelper.GetFlatVirtualHostList(hosts, false).First(x => x.GUID == item.Guid).servername;
                        recent.Add(item);
                    }
                }
            }
            Save(recent);
        }

        /// <summary>Puts the host on top of the list, adding it when it is not there.</summary>
        public static void AddToRecent(ICollection<RecentVirtualHost> recent, VirtualHosts host)
        {
            var top = recent.Count == 0 ? 0 : recent.Max(x => x.Sort);
            var item = recent.FirstOrDefault(x => x.Guid == host.GUID);
            if (item == null)
            {
                recent.Add(new RecentVirtualHost { Guid = host.GUID, Sort = top + 1, Name = host.servername });
            }
            else if (item.Sort != top)
            {
                item.Sort = top + 1;
            }
            Save(recent);
        }

        public static void RemoveFromRecent(ICollection<RecentVirtualHost> recent, VirtualHosts host)
        {
            foreach (var item in recent.Where(x => x.Guid == host.GUID).ToList())
            {
                recent.Remove(item);
            }
            Save(recent);
        }

        private static void Save(IEnumerable<RecentVirtualHost> recent)
        {
            FileManager.CheckAndCreateDirectory(Settings.GetCurrentUserMAMPFolder());
            FileManager.SaveTextToFile(RecentFile, JsonConvert.SerializeObject(recent.ToList()));
        }
    }
}
