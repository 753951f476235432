namespace MAMPCore.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// File and path helpers. Paths use backslashes as the rest of the suite does.
    /// </summary>
    public static class FileManager
    {
        public static bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        public static bool FileExistsInMampFolder(string filename)
        {
            return File.Exists(Settings.GetBaseMampPath() + filename);
        }

        /// <summary>
        /// Reads the first line of the file as an integer, as a pid file holds it.
        /// </summary>
        public static bool ReadFileAndConvertToInt(string filename, out int value)
        {
            value = 0;
            try
            {
                return int.TryParse(File.ReadAllText(filename).Trim(), out value);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The file's text, or an empty string when it cannot be read.
        /// </summary>
        public static string LoadTextFromFile(string filename)
        {
            try
            {
                return File.ReadAllText(filename);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static void AppendTextToFile(string filename, string text)
        {
            File.AppendAllText(filename, text);
        }

        public static string ChangeSlashToBackSlash(string path)
        {
            return path.Replace('/', '\\');
        }

        public static string ChangeBackSlashToSlash(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// Collapses runs of backslashes into one.
        /// </summary>
        public static string ClearExcessBackSlashes(string path)
        {
            while (path.Contains(@"\\"))
            {
                path = path.Replace(@"\\", @"\");
            }
            return path;
        }

        /// <summary>
        /// A relative filename is placed under basePath.
        /// </summary>
        public static string CheckAndCreateRootedPath(string filename, string basePath)
        {
            if (Path.IsPathRooted(filename))
            {
                return filename;
            }
            return ClearExcessBackSlashes(basePath + filename);
        }

        /// <summary>
        /// Names (without folder) of the files in the directory that fit the mask; none when the
        /// directory is missing.
        /// </summary>
        public static ICollection<string> GetAllFileNamesFromDirectoryWithFileMask(string directory, string mask)
        {
            var names = new List<string>();
            if (Directory.Exists(directory))
            {
                foreach (var file in Directory.GetFiles(directory, mask))
                {
                    names.Add(Path.GetFileName(file));
                }
            }
            return names;
        }

        /// <summary>
        /// The PHP versions installed as bin\php\php{version} folders, keyed by their numeric order
        /// ("7.4.33" sorts as 7.004033), with the "php" prefix taken off.
        /// </summary>
        public static Dictionary<double, string> GetPHPVersionsFromDirectoryNoPhpPrefix()
        {
            var versions = new Dictionary<double, string>();
            var phpFolder = Settings.GetBaseMampPath() + @"bin\php\";
            if (!Directory.Exists(phpFolder))
            {
                return versions;
            }
            foreach (var dir in Directory.GetDirectories(phpFolder, "php*"))
            {
                var version = Path.GetFileName(dir).Substring(3);
                double key = 0, scale = 1;
                foreach (var part in version.Split('.'))
                {
                    if (!int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
                    {
                        break;
                    }
                    key += number * scale;
                    scale /= 1000;
                }
                if (key > 0 && !versions.ContainsKey(key))
                {
                    versions.Add(key, version);
                }
            }
            return versions;
        }

        /// <summary>
        /// The message of the exception and of each inner exception, one per line.
        /// </summary>
        public static string GetAllMessagesFromExceptionAndInnerException(Exception exception)
        {
            var messages = new List<string>();
            for (var e = exception; e != null; e = e.InnerException)
            {
                messages.Add(e.Message);
            }
            return string.Join(Environment.NewLine, messages);
        }

        /// <summary>
        /// Opens the text file with the program the system's shell gives it.
        /// </summary>
        public static void ShellOpenTextFile(string filename)
        {
            Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
        }
    }
}
