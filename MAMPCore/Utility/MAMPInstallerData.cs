namespace MAMPCore.Utility
{
    /// <summary>The versions of the extras installer and uninstaller in the install base.</summary>
    public class MAMPInstallerData
    {
        public string installerversion { get; set; }
        public string uninstallerversion { get; set; }
    }
}
