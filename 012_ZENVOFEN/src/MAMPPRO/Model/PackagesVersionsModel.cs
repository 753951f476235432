/*
 * Holds a version string, a URL and a minmamp integer together.
 */
namespace ZENVOFEN.Model
{
    public class PackagesVersionsModel
    {
        public string version;
        public string url;
        public int minmamp;
    }
}
