/*
 * Holds a package's file entries and database entries as string collections.
 */
using System.Collections.Generic;

namespace ZENVOFEN.Model
{
    public class PackageContents
    {
        public ICollection<string> files { get; set; }
        public ICollection<string> db { get; set; }
    }
}
