using System.Collections.Generic;

namespace ZENVOFEN.Model
{
    /// <summary>
    /// The reduced package manifest written beside the installer for the PHP installer run: the
    /// package's name, version, author, packager, contents and each parameter's default.
    /// </summary>
    public class InstallerManifest
    {
        public string name;
        public string version;
        public string author;
        public string packager;
        public PackageContents contents;
        public ICollection<InstallParameter> parameters;
    }

    /// <summary>
    /// A package parameter as the installer reads it, without its localized texts.
    /// </summary>
    public class InstallParameter
    {
        public string name;
        public string @default;
        public bool editable;
        public bool show;
    }
}
