using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AutoMapper;
using MAMPCore.Model;

namespace Infrastructure.Services
{
    /// <summary>
    /// Fills the bindable model from the per-user settings database, and the rules the views read
    /// from it.
    /// </summary>
    public static class ModelRepository
    {
        /// <summary>
        /// A settings row onto the model, as the window's compare copy takes it: each column to the
        /// member of its name, and the few the model names otherwise.
        /// </summary>
        private static readonly IMapper SettingsMapper = new MapperConfiguration(cfg => cfg.CreateMap<AppSettings, Model>()
            .ForMember(m => m.PhpCacheSelected, o => o.MapFrom(s => s.PHPCacheID))
            .ForMember(m => m.PhpVersionSelected, o => o.MapFrom(s => s.PHPVersionID))
            .ForMember(m => m.PhpCacheSelectedText, o => o.MapFrom(s => s.phpcache))
            .ForMember(m => m.PhpVersionSelectedText, o => o.MapFrom(s => s.phpversion))
            .ForMember(m => m.authenticationsmtp, o => o.MapFrom(s => s.smtpauthentication))
            .ForMember(m => m.usernamesmtp, o => o.MapFrom(s => s.smtpusername))
            .ForMember(m => m.passwordsmtp, o => o.MapFrom(s => s.smtppassword))
            .ForMember(m => m.sslsmtp, o => o.MapFrom(s => s.smtpssl))).CreateMapper();

        /// <summary>
        /// The PHP version a host runs: its own, or the settings' version when it names none.
        /// </summary>
        public static string GetPHPVersionDefaultOrVirtualHost(IModel data, VirtualHosts host)
        {
            return string.IsNullOrEmpty(host.phpversion) ? data.PhpVersionSelectedText : host.phpversion;
        }

        /// <summary>
        /// Loads the hosts, PHP versions and cache modules, DNS providers, databases with their
        /// host mappings and tables, and the assets into the model's lists, and the active
        /// configuration's settings row into its settings (from the given context, or a new one).
        /// The hosts come as the window's compare copy builds them: with their aliases, packages
        /// and databases, and as a tree under their groups and the Inactive and Trash groups.
        /// </summary>
        public static void InitilizeData(Model data, MAMPCore.Model.Model context = null)
        {
            var db = context ?? new MAMPCore.Model.Model();
            try
            {
                // Loaded into the context, aliases and packages join their hosts' lists.
                db.VirtualHostServerAlias.ToList();
                db.PackageInstalled.ToList();
                Fill(data.HostsCollection, db.VirtualHosts);
                Fill(data.PhpVersions, db.PHPVersion);
                Fill(data.phpVersionsList, db.PHPVersion);
                Fill(data.PhpCacheVersions, db.PHPCacheVersions);
                Fill(data.DNSProvidersList, db.DNSProviders);
                Fill(data.DatabasesCollection, db.Databases);
                Fill(data.DatabasesMapperCollection, db.DatabasesMapper);
                Fill(data.TablesCollection, db.Tables);
                Fill(data.AssetsCollection, db.Assets);
                foreach (DatabasesMapper map in data.DatabasesMapperCollection)
                {
                    VirtualHosts host = data.HostsCollection.FirstOrDefault(h => h.GUID == map.guid_virtualhost);
                    Databases mapped = data.DatabasesCollection.FirstOrDefault(d => d.GUID == map.guid_database);
                    if (host != null && mapped != null && !host.VirtualHostDatabases.Contains(mapped))
                    {
                        host.VirtualHostDatabases.Add(mapped);
                    }
                }
                data.HostsCollection.Add(new VirtualHosts { servername = "Inactive", GroupType = (int)GroupType.InactiveGroup, GUID = MAMPCore.Constants.GUIDInactiveHosts });
                data.HostsCollection.Add(new VirtualHosts { servername = "Trash", GroupType = (int)GroupType.TrashGroup, GUID = MAMPCore.Constants.GUIDTrashHosts });
                List<VirtualHosts> all = data.HostsCollection.ToList();
                foreach (VirtualHosts child in all.Where(h => !string.IsNullOrEmpty(h.ParentGUID)))
                {
                    VirtualHosts parent = all.FirstOrDefault(h => h.GUID == child.ParentGUID);
                    if (parent != null)
                    {
                        parent.Children.Add(child);
                        data.HostsCollection.Remove(child);
                    }
                }
                int id = MAMPCore.Settings.Settings.GetActiveConfigurationId();
                AppSettings settings = db.AppSettingsData.SingleOrDefault(a => a.id == id);
                if (settings != null)
                {
                    SettingsMapper.Map(settings, data);
                }
            }
            finally
            {
                if (context == null)
                {
                    db.Dispose();
                }
            }
        }

        private static void Fill<T>(ObservableCollection<T> list, IEnumerable<T> rows)
        {
            list.Clear();
            foreach (T row in rows)
            {
                list.Add(row);
            }
        }
    }
}
