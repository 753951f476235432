using System.Collections.Generic;

namespace ZENVOFEN.Model
{
    /// <summary>
    /// The JSON an extras installer writes when it finishes: result code (0 is success), its
    /// description, the database it created and the paths it installed.
    /// </summary>
    public class InstallerResult
    {
        public int code { get; set; }
        public string description { get; set; }
        public string database { get; set; }
        public List<string> path { get; set; }
    }
}
