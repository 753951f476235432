using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Infrastructure.Services;

namespace MAMPCore.Model
{
    /// <summary>
    /// One repository entry (in the WPF assembly, since it carries an image), with the paths of its package and manifest files and the package's hash.
    /// </summary>
    public class SinglePackage
    {
        public string name { get; set; }
        public string version { get; set; }

        public Dictionary<string, string> info { get; set; }
        public string icon { get; set; }
        public string packagePath { get; set; }
        public string manifestPath { get; set; }

        /// <summary>
        /// Image is filled in by the application rather than read from the listing.
        /// </summary>
        public BitmapImage Image { get; set; }
        public string packageHash { get; set; }

        /// <summary>
        /// The settings model of the window that lists the package.
        /// </summary>
        public IModel modeldata { get; set; }
    }
}
