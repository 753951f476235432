namespace MAMPCore.Utility
{
    using System.Collections.Generic;
    using MAMPCore.Model;

    public static class AppUtility
    {
        /// <summary>
        /// Bought is a stored serial that the serial and trial check accepts (MatchOk). No serial
        /// is accepted and no key is made (xdebugCacheModel answers NoMatch for one), so nothing is
        /// bought and the app keeps showing Buy.
        /// </summary>
        public static bool IsBought(List<phpcachesdataelva> data)
        {
            return new xdebugCacheModel().InitDataCache(null, data) == xdebugCacheModelTypes.MatchOk;
        }
    }
}
