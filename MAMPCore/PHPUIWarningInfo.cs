namespace MAMPCore.Utility
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// A note about a PHP version that the app shows when the user picks it; opcode 1 means the
    /// note is a warning to show, 0 that there is nothing to show.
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
    /// The notes about PHP versions, a JSON list of PHPUIWarningInfoData in
    /// bin\php\phpuiwarnings.json under the base folder.
    /// </summary>
    public class PHPUIWarningInfo
    {
        public const string WarningsFile = @"bin\php\phpuiwarnings.json";

        /// <summary>
        /// The note for a version (given without the "php" prefix, e.g. "7.4.33"); null when there
        /// is none or the file is missing or unreadable.
        /// </summary>
        public PHPUIWarningInfoData GetInformationForSelectedVersion(string phpversion)
        {
            string path = Settings.GetBaseMampPath() + WarningsFile;
            if (string.IsNullOrEmpty(phpversion) || !File.Exists(path))
            {
                return null;
            }

            try
            {
                var notes = JsonConvert.DeserializeObject<List<PHPUIWarningInfoData>>(File.ReadAllText(path));
                return notes?.FirstOrDefault(x => x.phpversion == phpversion);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
