namespace MAMPCore.Utility
{
    using System.Linq;
    using MAMPCore.Model;

    /// <summary>
    /// The trial's limits in the main app: where DoISkip answers true, the caller skips the action
    /// (extras install, trash, cloud and database actions). SetDataForList is
    /// Constants.SerialDataForMain once the user continues after the trial ended, or Needsbackup
    /// finds the trial over; no serial is accepted, so the limits then hold.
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
        /// path the app started by: they are set unless a first start or a running trial is
        /// answered (the trial is over, or a refused serial is stored); true when they apply.
        /// </summary>
        public bool Needsbackup()
        {
            using (var dataContext = new MAMPCore.Model.Model())
            {
                var res = new xdebugCacheModel().InitDataCache(dataContext.phpcachesdatael.ToList(), dataContext.phpcachesdataelva.ToList());
                if (res != xdebugCacheModelTypes.FatalNoStartWarning && res != xdebugCacheModelTypes.MatchOkPeriodInSerial)
                {
                    SetDataForList = Constants.SerialDataForMain;
                }
            }
            return DoISkip();
        }
    }
}
