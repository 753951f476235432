using System.Collections.Generic;
using MAMPCore.Model;

namespace ZENVOFEN.Model
{
    /// <summary>
    /// The programs the system registers for text, image, PDF and movie files, read once at start
    /// for the "open with" menus and the default programs.
    /// </summary>
    public static class AppData
    {
        public static List<RegisteredApplication> lstTextHandlers { get; set; } = new List<RegisteredApplication>();
        public static List<RegisteredApplication> lstImageHandlers { get; set; } = new List<RegisteredApplication>();
        public static List<RegisteredApplication> lstPDFHandlers { get; set; } = new List<RegisteredApplication>();
        public static List<RegisteredApplication> lstMovieHandlers { get; set; } = new List<RegisteredApplication>();
    }
}
