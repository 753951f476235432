/*
 * Plain holder for operating system version numbers and two age flags.
 */
namespace MAMPCore.Helpers
{
    public class OSDetails
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public bool tooOldOS { get; set; }
        public bool VistaOrNewer { get; set; }
        public OSDetails()
        {

        }
    }
}
