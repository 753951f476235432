using System.Collections.Generic;
using System.Windows.Media;
using Infrastructure.Services;

namespace ZENVOFEN.Model
{
    /// <summary>
    /// The version feed of the app: the latest version and the beta revision.
    /// </summary>
    public class LatestMampVersion
    {
        public string latestVersion { get; set; }
        public int betarevision { get; set; }
    }

    /// <summary>
    /// A program of the "open with" menu of an editor item.
    /// </summary>
    public class OpenWithApplicationItem
    {
        public string Title { get; set; }
        public string AppExecutablePath { get; set; }
        public object AppIcon { get; set; }
        public string AppDerivedName { get; set; }
    }

    /// <summary>
    /// The two entries of the cloud encryption window over the settings model that keeps the key.
    /// </summary>
    public class ModelEncryptionBox
    {
        public ModelEncryptionBox(IModel dataMAMP)
        {
            this.dataMAMP = dataMAMP;
        }

        public IModel dataMAMP { get; set; }
        public string FirstCode { get; set; }
        public string SecondCode { get; set; }
    }

    /// <summary>
    /// What the extras installer reports: its code, the paths and database it made, and a message.
    /// </summary>
    public class InstallerResult
    {
        public int code { get; set; }
        public List<string> path { get; set; }
        public string database { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// The part of the settings model that is written out as JSON.
    /// </summary>
    public class ModelSmallForJson
    {
    }
}
