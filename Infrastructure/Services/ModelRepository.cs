using System.Collections.Generic;
using System.Collections.ObjectModel;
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
        /// The PHP version a host runs: its own, or the settings' version when it names none.
        /// </summary>
        public static string GetPHPVersionDefaultOrVirtualHost(IModel data, VirtualHosts host)
        {
            return string.IsNullOrEmpty(host.phpversion) ? data.PhpVersionSelectedText : host.phpversion;
        }

        /// <summary>
        /// Loads the hosts, PHP versions and cache modules, DNS providers, databases with their
        /// host mappings and tables, and the assets into the model's lists (from the given
        /// context, or a new one).
        /// </summary>
        public static void InitilizeData(Model data, MAMPCore.Model.Model context = null)
        {
            var db = context ?? new MAMPCore.Model.Model();
            try
            {
                Fill(data.HostsCollection, db.VirtualHosts);
                Fill(data.PhpVersions, db.PHPVersion);
                Fill(data.phpVersionsList, db.PHPVersion);
                Fill(data.PhpCacheVersions, db.PHPCacheVersions);
                Fill(data.DNSProvidersList, db.DNSProviders);
                Fill(data.DatabasesCollection, db.Databases);
                Fill(data.DatabasesMapperCollection, db.DatabasesMapper);
                Fill(data.TablesCollection, db.Tables);
                Fill(data.AssetsCollection, db.Assets);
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
