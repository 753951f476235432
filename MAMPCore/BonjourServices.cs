namespace MAMPCore.Helpers
{
    using MAMPCore.Model;
    using MAMPCore.Utility;
    using Newtonsoft.Json;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// Publishes the virtual hosts that ask for it (bonjour) through the Bonjour responder, as web
    /// sites on the Apache port of the settings.
    /// </summary>
    public class BonjourServices
    {
        public void DoInitialization()
        {
            string json = Conversions.basicconverttodecfile(FileManager.LoadTextFromFile(Settings.GetBaseMampPath() + Constants.servicesbindataAppSettings));
            AppSettings settings = JsonConvert.DeserializeObject<AppSettings>(json);
            var responder = new Bonjour.Responder();
            foreach (VirtualHosts host in new VirtualHostController(asService: true).virtualHosts)
            {
                if (host.bonjour)
                {
                    responder.Register(host.servername, "_http._tcp", settings.apacheport);
                }
            }
        }
    }
}
