namespace MAMPCore.Utility
{
    /// <summary>
    /// Splits a file's path into its folder and its name; a relative path is first placed under
    /// the base folder. Without a file, the folder is the base folder and the name the given
    /// default.
    /// </summary>
    public class ConstructFilePathsAndNames
    {
        public string path;
        public string filename;

        public ConstructFilePathsAndNames(string file, string defaultFilename, string basePath)
        {
            if (string.IsNullOrEmpty(file))
            {
                path = basePath;
                filename = defaultFilename;
                return;
            }
            var full = FileManager.CheckAndCreateRootedPath(file, basePath);
            var cut = full.LastIndexOfAny(new[] { '\\', '/' });
            path = cut < 0 ? basePath : full.Substring(0, cut + 1);
            filename = full.Substring(cut + 1);
        }
    }
}
