namespace MAMPCore.Model
{
    using System.Collections.Generic;
    using MAMPCore.Utility;
    using Newtonsoft.Json;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// The virtual hosts. A service loads them from the hosts data file the main app writes.
    /// </summary>
    public class VirtualHostController
    {
        public List<VirtualHosts> virtualHosts { get; set; }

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
