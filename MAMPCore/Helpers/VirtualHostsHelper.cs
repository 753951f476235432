namespace MAMPCore.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MAMPCore.Model;

    /// <summary>
    /// The hosts tree of the main app: the top-level entries of the hosts collection are hosts and
    /// groups (user groups, the Inactive and Trash groups), and a group holds its hosts in Children.
    /// </summary>
    public static class VirtualHostsHelper
    {
        /// <summary>GroupType of a plain host; groups have other types.</summary>
        private const int HostGroupType = 0;

        /// <summary>
        /// Every entry of the tree, children after their parent; with onlyHosts, only the hosts,
        /// without the groups that hold them.
        /// </summary>
        public static ICollection<VirtualHosts> GetFlatVirtualHostList(IEnumerable<VirtualHosts> hosts, bool onlyHosts)
        {
            var flat = new List<VirtualHosts>();
            foreach (var host in hosts)
            {
                if (!onlyHosts || host.GroupType == HostGroupType)
                {
                    flat.Add(host);
                }
                if (host.Children != null)
                {
                    flat.AddRange(GetFlatVirtualHostList(host.Children, onlyHosts));
                }
            }
            return flat;
        }

        /// <summary>The hosts of the top-level group with that GUID; null when there is no such group.</summary>
        public static ICollection<VirtualHosts> GetHostsFromFolder(IEnumerable<VirtualHosts> hosts, string folderGuid)
        {
            var folder = hosts.FirstOrDefault(x => x.GUID == folderGuid);
            return folder == null ? null : folder.Children.ToList();
        }

        /// <summary>Takes the host out of the tree, from the top level or from the group that holds it.</summary>
        public static void RemoveHostHostsTree(ICollection<VirtualHosts> hosts, VirtualHosts host)
        {
            if (hosts.Remove(host))
            {
                return;
            }
            foreach (var entry in hosts.Where(x => x.Children != null))
            {
                RemoveHostHostsTree(entry.Children, host);
            }
        }

        /// <summary>Whether an entry with that GUID is anywhere in the tree.</summary>
        public static bool CheckHostPresentInCollection(IEnumerable<VirtualHosts> hosts, string guid)
        {
            return guid != null && GetFlatVirtualHostList(hosts, false).Any(x => x.GUID == guid);
        }

        /// <summary>The first of group-1, group-2, ... that no entry of the tree is named.</summary>
        public static string NewFolderName(IEnumerable<VirtualHosts> hosts)
        {
            var names = new HashSet<string>(GetFlatVirtualHostList(hosts, false).Select(x => x.servername), StringComparer.OrdinalIgnoreCase);
            int number = 1;
            while (names.Contains("group-" + number))
            {
                number++;
            }
            return "group-" + number;
        }
    }
}
