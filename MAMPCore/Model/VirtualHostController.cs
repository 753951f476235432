namespace MAMPCore.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using MAMPCore.Utility;
    using Newtonsoft.Json;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// The virtual hosts. A service loads them from the hosts data file the main app writes; the
    /// main app from its settings database.
    /// </summary>
    public class VirtualHostController
    {
        public List<VirtualHosts> virtualHosts { get; set; }

        public VirtualHostController()
        {
            using (var context = new Model())
            {
                virtualHosts = context.VirtualHosts.ToList();
            }
        }

        /// <summary>
        /// The document root of the default host, localhost, which is the host with id 1; null
        /// when there is none.
        /// </summary>
        public static string GetLocalHostDocumentRoot(IEnumerable<VirtualHosts> hosts)
        {
            VirtualHosts localhost = hosts.SingleOrDefault(x => x.id == 1);
            if (localhost != null)
            {
                return localhost.documentroot;
            }

            SimpleLogger.Add2LogDirectly("ERROR: It returns null for localhost.");
            return null;
        }

        public VirtualHostController(bool asService)
        {
            if (asService)
            {
                string json = Conversions.basicconverttodecfile(FileManager.LoadTextFromFile(Settings.GetBaseMampPath() + Constants.servicesbindataHostsCollection));
                virtualHosts = JsonConvert.DeserializeObject<List<VirtualHosts>>(json);
            }
        }
    }
}
