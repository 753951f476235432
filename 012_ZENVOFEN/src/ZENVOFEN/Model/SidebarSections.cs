namespace ZENVOFEN.Model
{
    /// <summary>
    /// An entry of the settings list of the main window's side bar (hosts, ports, editor).
    /// </summary>
    public class SettingsSectionMAMPPRO
    {
        public string SettingsName { get; set; }
        public string SettingsIcon { get; set; }
    }

    /// <summary>
    /// An entry of the languages list of the main window's side bar.
    /// </summary>
    public class Languages
    {
        public string LanguageName { get; set; }
        public string LanguageIcon { get; set; }
    }
}
