namespace ZENVOFEN
{
    /// <summary>
    /// What the message and waiting boxes take from the main window: the logo they show.
    /// </summary>
    public static class MainWindow
    {
        /// <summary>The logo image (a blank placeholder in this tree).</summary>
        public static string LogotypePaths { get; } = "pack://application:,,,/MAMPPRO;component/Images/logotype.png";
    }
}
