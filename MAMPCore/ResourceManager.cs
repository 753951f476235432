namespace MAMPCore.Utility
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// The texts embedded in the core (Resources\Templates: the configuration templates).
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// The text of an embedded resource by its full name, e.g.
        /// "MAMPCore.Resources.Templates.httpd.conf"; null when there is none.
        /// </summary>
        public static string GetResourceText(string name)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    return null;
                }
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Writes an embedded resource's bytes to the file; false when the core holds no resource
        /// of that name (nothing is written then).
        /// </summary>
        public static bool SaveResourceBinary(string name, string filename)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    return false;
                }
                using (var file = File.Create(filename))
                {
                    stream.CopyTo(file);
                }
                return true;
            }
        }
    }
}
