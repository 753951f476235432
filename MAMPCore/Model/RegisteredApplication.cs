namespace MAMPCore.Model
{
    using System.Windows.Media;

    /// <summary>
    /// A program that the system registers for a file extension: its name, executable, icon and
    /// the name it is registered under.
    /// </summary>
    public class RegisteredApplication
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public ImageSource IconBitmapImage { get; set; }
        public string AppDerivedName { get; set; }
    }
}
