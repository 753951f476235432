namespace MAMPCore.Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// A warning the main window shows once when a PHP version is chosen: opcode 1 shows it.
    /// </summary>
    public class PHPUIWarningInfoData
    {
        public string phpversion { get; set; }
        public int opcode { get; set; }
        public string title { get; set; }
        public string message { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// The PHP versions' warnings, a JSON list of PHPUIWarningInfoData in bin\php\phpuiwarnings.json
    /// beside the installed versions; none when the file is missing.
    /// </summary>
    public class PHPUIWarningInfo
    {
        public const string WarningsFile = @"bin\php\phpuiwarnings.json";

        /// <summary>
        /// The warning of the version ("7.4.33" or "php7.4.33"); null when it has none.
        /// </summary>
        public PHPUIWarningInfoData GetInformationForSelectedVersion(string phpversion)
        {
            string path = Settings.GetBaseMampPath() + WarningsFile;
            if (string.IsNullOrEmpty(phpversion) || !FileManager.FileExists(path))
            {
                return null;
            }
            string version = phpversion.Replace("php", string.Empty);
            List<PHPUIWarningInfoData> all = JsonConvert.DeserializeObject<List<PHPUIWarningInfoData>>(FileManager.LoadTextFromFile(path));
            return all?.FirstOrDefault(w => w.phpversion != null && w.phpversion.Replace("php", string.Empty) == version);
        }
    }
}
