using System.Windows.Media;

namespace ZENVOFEN.Model
{
    /// <summary>
    /// An application of the "Open with" menu of a file: its name, executable and icon.
    /// </summary>
    public class OpenWithApplicationItem
    {
        public string Title { get; set; }
        public string AppExecutablePath { get; set; }
        public ImageSource AppIcon { get; set; }
        public string AppDerivedName { get; set; }
    }
}
