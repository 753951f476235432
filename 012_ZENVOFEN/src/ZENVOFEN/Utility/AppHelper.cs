using ZENVOFEN.Model;

namespace ZENVOFEN.Utility
{
    /// <summary>
    /// The app's own callback types, passed between the main window, the extras installer and
    /// the MySQL watcher.
    /// </summary>
    public static class AppHelper
    {
        /// <summary>Stores what an extras installer reported for a host.</summary>
        public delegate void HandleSavingInstallerData(int virtualHostID, InstallerResult iresult);

        /// <summary>Runs the post-install steps on the installer's output, then saves it through the handler.</summary>
        public delegate bool HandleParamStringAndSaveInstaller(string result, HandleSavingInstallerData savingDataHandler);

        /// <summary>Brings the database list up to date once the MySQL watcher sees changes.</summary>
        public delegate void HandleRequestMySQLDatabaseQueueWatcher(MySQLDatabaseQueueWatcher watcher);
    }
}
