using System.Reflection;
using MAMPCore.Utility;
using Settings = MAMPCore.Settings.Settings;

namespace ZENVOFEN.Utility
{
    /// <summary>
    /// Brings the files of the Web Start page up to date after the settings were saved.
    /// </summary>
    public class ExecutorOverScript
    {
        /// <summary>
        /// Writes the installed version into the Web Start feed (feed\home.json of the web app
        /// folder), in the form the version check writes it.
        /// </summary>
        public bool DoExecuteMAMPWebStartFeedUpdate()
        {
            string version = FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());
            string feed = Settings.GetAllUsersMampWebAppFeedFolder();
            FileManager.CheckAndCreateDirectory(feed, false, null);
            return FileManager.SaveTextToFile(feed + MAMPCore.Constants.MAMPWebStartAppHomeJson, "{\"currentVersion\":\"" + version + "\"}");
        }
    }
}
