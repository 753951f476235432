namespace MAMPCore.Utility
{
    using System.Linq;

    /// <summary>
    /// The trial's limits in the main app: where DoISkip answers true, the caller skips the action
    /// (extras install, trash, cloud and database actions). SetDataForList is
    /// Constants.SerialDataForMain once the serial and trial check (xdebugCacheModel) has run or
    /// the user continues without a serial; no serial is accepted, so the limits then hold.
    /// </summary>
    public class TemplateChecker
    {
        public static string SetDataForList { get; set; }

        public static bool DoISkip()
        {
            return SetDataForList == Constants.SerialDataForMain;
        }

        /// <summary>
        /// Runs the serial and trial check again on the stored data, so the limits hold on every
        /// path the app started by; true when they apply.
        /// </summary>
        public bool Needsbackup()
        {
            using (var dataContext = new MAMPCore.Model.Model())
            {
                new xdebugCacheModel().InitDataCache(dataContext.phpcachesdatael.ToList(), dataContext.phpcachesdataelva.ToList());
            }
            return DoISkip();
        }
    }
}
