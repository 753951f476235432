using System.Collections.Generic;

namespace ZENVOFEN.Model
{
    /// <summary>
    /// The editor's completion words per language, keyword to description, read at start from the
    /// language files under bin\editor\languages (ControlPanel.ReadParseTextStatic).
    /// </summary>
    public static class SourceMetaData
    {
        public static Dictionary<string, string> PHPSourceBase { get; } = new Dictionary<string, string>();
        public static Dictionary<string, string> HTMLSourceBase { get; } = new Dictionary<string, string>();
        public static Dictionary<string, string> JavaScriptSourceBase { get; } = new Dictionary<string, string>();
        public static Dictionary<string, string> PerlSourceBase { get; } = new Dictionary<string, string>();
        public static Dictionary<string, string> PythonSourceBase { get; } = new Dictionary<string, string>();
        public static Dictionary<string, string> RubySourceBase { get; } = new Dictionary<string, string>();
    }
}
