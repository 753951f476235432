namespace MAMPCore.Utility
{
    using System.Linq;
    using Settings = MAMPCore.Settings.Settings;

    /// <summary>
    /// The folders the app works in, made on start when missing: the user's (settings database,
    /// templates, assets, remote, cloud, editor layouts, scrap pad, snapshots), the all-users ones
    /// (configuration, MySQL data, backups, web apps) and the base folder's logs and service data.
    /// </summary>
    public class ProVersionFileStructureManager
    {
        private static string[] Folders()
        {
            return new[]
            {
                Settings.GetCurrentUserMAMPFolder(), Settings.GetCurrentUserSqliteDBFolder(), Settings.GetCurrentUserTemplatesFolder(),
                Settings.GetCurrentAssetFolder(), Settings.GetCurrentRemoteFolder(), Settings.GetCurrentUserCloudPackDocumentRootFolder(),
                Settings.GetCurrentUserEditorLayoutsFolder(), Settings.GetCurrentUserScrapPadWindowFolder(), Settings.GetCurrentUserSnapshotFolder(),
                Settings.GetAllUsersMAMPFolder(), Settings.GetAllUsersConfFolder(), Settings.GetAllUsersDBFolder(), Settings.GetAllUsersDBFolder() + @"mysql\",
                Settings.GetAllUsersDB56Folder(), Settings.GetAllUsersDB57Folder(), Settings.GetAllUsersDBBackupFolder(),
                Settings.GetAllUsersMampWebAppFolder(), Settings.GetAllUsersPhpMyAdminFolder(),
                Settings.GetGeneralMAMPLogsFolder(), Settings.GetBaseMampPath() + @"bin\servicesdata\",
            };
        }

        public bool AreAllMAMPPROFoldersPresent()
        {
            return Folders().All(FileManager.DoesDirectoryExists);
        }

        public void CreateMAMPPROFolderStructure()
        {
            foreach (string folder in Folders())
            {
                FileManager.CheckAndCreateDirectory(folder);
            }
        }

        /// <summary>
        /// Whether every service of the suite whose program is there is installed.
        /// </summary>
        public bool AreAllMAMPPROServicesInstalledExt()
        {
            return ServicesStartManagerFour.services
                .Where(s => FileManager.FileExists(Settings.GetBaseMampPath() + s[1]))
                .All(s => ServicesStartManagerFour.IsServiceInstalled(s[0]));
        }

        /// <summary>
        /// Copies the web apps that come with the install (bin\mamp, bin\phpMyAdmin) to their
        /// all-users folders when those hold none yet, then runs next.
        /// </summary>
        public void CheckWebAppsVersions(ServiceHelper.HandleRequest next)
        {
            CopyWhenEmpty(Settings.GetBaseMampPath() + @"bin\mamp\", Settings.GetAllUsersMampWebAppFolder());
            CopyWhenEmpty(Settings.GetBaseMampPath() + @"bin\phpMyAdmin\", Settings.GetAllUsersPhpMyAdminFolder());
            next?.Invoke();
        }

        private static void CopyWhenEmpty(string source, string destination)
        {
            if (FileManager.DoesDirectoryExists(source) && !(FileManager.DoesDirectoryExists(destination) && FileManager.DoesDirectoryContainFiles(destination)))
            {
                FileManager.CopyAllFilesFromSourceToDestination(source, destination);
            }
        }
    }
}
