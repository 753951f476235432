/*
 * Plain data shapes for a package manifest. PackageManifest holds its name, version, author,
 * packager, start page, PackageParameter list and PackageContents. Each parameter carries editable
 * and show flags, a default value and a PackageLocalization of string-keyed label and help
 * dictionaries. PackageInfo pairs a language with a description.
 */
using System.Collections.Generic;

namespace ZENVOFEN.Model
{
    public class PackageInfo
    {
        public string lang;
        public string description;
    }

    public class PackageLocalization
    {
        public IDictionary<string, string> label { get; set; }
        public IDictionary<string, string> help { get; set; }
    }

    public class PackageManifest
    {
        public string name;
        public string version;
        public string author;
        public string packager;
        public string start_page;

        public ICollection<PackageParameter> parameters;
        public PackageContents contents;
    }

    public class PackageParameter
    {
        public string name;
        public bool editable;
        public bool show;
        /// <summary>
        /// The @ prefix lets the field use the C# keyword default as its name.
        /// </summary>
        public string @default;
        public PackageLocalization localization;
    }
}
