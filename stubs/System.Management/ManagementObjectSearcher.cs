// Stand-in for WMI's System.Management, referenced only when not building on Windows: Mono leaves
// ManagementObjectSearcher unimplemented. It answers the two Win32_Process queries the core makes
// (a process's parent, a process's children) from /proc. A WMI method (ManagementObject.InvokeMethod,
// e.g. Win32_Service.Change) has no service manager to act on here and throws.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString) { query = queryString; }

        /// <summary>
        /// The scope is ignored here, while WMI runs the query in that namespace.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString) : this(queryString) { }

        public ManagementObjectCollection Get()
        {
            var rows = new List<ManagementObject>();
            var byId = Regex.Match(query, @"WHERE\s+ProcessId\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            var byParent = Regex.Match(query, @"WHERE\s+ParentProcessId\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                if (!uint.TryParse(Path.GetFileName(dir), out var pid)) continue;
                uint? parent = ReadParent(dir);
                if (parent == null) continue;
                if ((byId.Success && pid == uint.Parse(byId.Groups[1].Value))
                    || (byParent.Success && parent == uint.Parse(byParent.Groups[1].Value)))
                {
                    // Rows carry only ProcessId and ParentProcessId, so any other property throws
                    // KeyNotFoundException at the indexer, unlike WMI, which gives every class
                    // property.
                    rows.Add(new ManagementObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["ProcessId"] = pid,
                        ["ParentProcessId"] = parent.Value,
                    }));
                }
            }
            return new ManagementObjectCollection(rows);
        }

        // /proc/PID/stat: "pid (comm) state ppid ...", where comm may hold spaces and parentheses.
        private static uint? ReadParent(string dir)
        {
            try
            {
                var stat = File.ReadAllText(Path.Combine(dir, "stat"));
                var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                return uint.Parse(fields[1]);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> rows;

        internal ManagementObjectCollection(List<ManagementObject> rows) { this.rows = rows; }

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(rows.GetEnumerator());

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator
        {
            private List<ManagementObject>.Enumerator inner;

            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator inner) { this.inner = inner; }

            public ManagementObject Current => inner.Current;

            object IEnumerator.Current => Current;

            public bool MoveNext() => inner.MoveNext();

            public void Reset() => throw new NotSupportedException();
        }
    }

    public class ManagementObject : IDisposable
    {
        private readonly IDictionary<string, object> properties;

        private readonly ManagementPath path;

        internal ManagementObject(IDictionary<string, object> properties) { this.properties = properties; }

        public ManagementObject(ManagementPath path) : this(new Dictionary<string, object>()) { this.path = path; }

        public object InvokeMethod(string methodName, object[] args)
        {
            throw new PlatformNotSupportedException("WMI method " + methodName + " of " + path?.Path + " is not available here.");
        }

        public object this[string propertyName] => properties[propertyName];

        public void Dispose() { }
    }

    public class ManagementPath
    {
        public ManagementPath(string path) { Path = path; }

        public string Path { get; }
    }
}
