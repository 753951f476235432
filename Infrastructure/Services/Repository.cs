using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Infrastructure.Services;

namespace MAMPCore.Model
{
    /// <summary>
    /// Top level of a repository listing: the packages it offers.
    /// </summary>
    public class RepositoryPackages
    {
        public List<SinglePackage> packages;
    }

    /// <summary>
    /// One repository entry (in the WPF assembly, since it carries an image), with paths and hashes for its package and manifest files.
    /// </summary>
    public class SinglePackage
    {
        public string name { get; set; }
        public string version { get; set; }

        public Dictionary<string, string> info { get; set; }
        public string icon { get; set; }
        public string packagePath { get; set; }
        public string manifestPath { get; set; }
        public string moreInfo { get; set; }
        public string phpMinVersion { get; set; }
        public int minDiskSpace { get; set; }

        public bool mac { get; set; }
        public bool win { get; set; }
        public bool multiInstall { get; set; }

        /// <summary>
        /// Image is filled in by the application rather than read from the listing.
        /// </summary>
        public BitmapImage Image { get; set; }
        public string packageHash { get; set; }
        public string manifestHash { get; set; }

        /// <summary>
        /// The settings model of the window that lists the package.
        /// </summary>
        public IModel modeldata { get; set; }
    }
}
