namespace MAMPCore.Model
{
    /// <summary>
    /// A program that the system registers for a file extension: its name, executable, icon and
    /// the name it is registered under. The icon is a WPF ImageSource, held as object so that the
    /// core's types load where WPF is missing (Entity Framework reads every type of the assembly).
    /// </summary>
    public class RegisteredApplication
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public object IconBitmapImage { get; set; }
        public string AppDerivedName { get; set; }
    }
}
