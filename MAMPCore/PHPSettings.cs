namespace MAMPCore.Utility
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The PHP versions of the install.
    /// </summary>
    public class PHPSettings
    {
        /// <summary>
        /// The PHP versions installed as bin\php\php{version} folders under the base folder, lowest
        /// first, without the "php" prefix.
        /// </summary>
        public static List<string> InitPhpSettings()
        {
            return FileManager.GetPHPVersionsFromDirectoryNoPhpPrefix().OrderBy(v => v.Key).Select(v => v.Value).ToList();
        }
    }
}
