namespace MAMPCore.Helpers
{
    using System;
    using System.IO;

    /// <summary>
    /// Whether the Visual C++ runtimes that the stack's programs need are installed: 2010 always,
    /// 2012 and 2015 on Vista or newer. A runtime counts when its DLL is in the system folder or
    /// in the install base.
    /// </summary>
    public class CheckVisualCppRuntimes
    {
        private readonly string basePath;

        public bool IsVistaOrNewer { get; }
        public bool IsVC2010 { get; private set; }
        public bool IsVC2012 { get; private set; }
        public bool IsVC2015 { get; private set; }
        public bool IsSuccess { get; private set; }

        public CheckVisualCppRuntimes(string basePath, bool vistaOrNewer)
        {
            this.basePath = basePath;
            IsVistaOrNewer = vistaOrNewer;
        }

        /// <summary>Checks the runtimes; true when every one needed is there.</summary>
        public bool CheckIfAllRuntimesAreOk()
        {
            IsVC2010 = IsRuntimeInstalled("msvcr100.dll");
            IsVC2012 = IsRuntimeInstalled("msvcr110.dll");
            IsVC2015 = IsRuntimeInstalled("vcruntime140.dll");
            IsSuccess = IsVC2010 && (!IsVistaOrNewer || (IsVC2012 && IsVC2015));
            return IsSuccess;
        }

        private bool IsRuntimeInstalled(string dll)
        {
            return File.Exists(Path.Combine(Environment.SystemDirectory, dll))
                || (!string.IsNullOrEmpty(basePath) && File.Exists(Path.Combine(basePath, dll)));
        }
    }
}
