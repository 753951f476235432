/*
 * Finds, tests and ends Windows processes for the servers this program runs. GetLatestProcessID
 * reads a PID from a pid file under Settings.GetBaseBridatiaPath(), or from a given mysql data
 * directory. The IsProcessActive checks compare that PID with the live processes from
 * Process.GetProcessesByName. Some checks also look up each process's parent through a WMI
 * Win32_Process query in GetParentProcessById. The kill helpers end one process by name and PID,
 * or a whole process tree found through the same WMI table. All methods are static and share no
 * state, and several catch every exception and return false, -1 or nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Management;

namespace checkMAMPservers
{
    public class ProccessHelper
    {
        public ProccessHelper()
        {
        }

        /// <summary>
        /// Returns the PID stored in a server's pid file, or -1 when the name matches none of the
        /// handled constants, the file is absent, or its text does not convert to an int. For
        /// PROC_APACHE the child flag leads to the same file as without it. For PROC_PHP_CGI no
        /// file is read and the branch still ends at the -1 below.
        /// </summary>
        public static long GetLatestProcessID(string name, bool child = false, string mysqldatadir = null)
        {
            if (name == Constants.PROC_APACHE & child)
            {
                string processpath = Settings.GetBaseBridatiaPath() + Constants.apacheprocesspidpath;
                if (FileManager.FileExists(processpath))
                {
                    int procID = 0;
                    if (FileManager.ReadFileAndConvertToInt(processpath, out procID))
                    {
                        return procID;
                    }
                }
            }
            else if (name == Constants.PROC_APACHE)
            {
                string processpath = Settings.GetBaseBridatiaPath() + Constants.apacheprocesspidpath;
                if (FileManager.FileExists(processpath))
                {
                    int procID = 0;
                    if (FileManager.ReadFileAndConvertToInt(processpath, out procID))
                    {
                        return procID;
                    }
                }
            }
            else if (name == Constants.PROC_NGINX)
            {
                string processpath = Settings.GetBaseBridatiaPath() + Constants.NginxProcessPidPath;
                if (FileManager.FileExists(processpath))
                {
                    int procID = 0;
                    if (FileManager.ReadFileAndConvertToInt(processpath, out procID))
                    {
                        return procID;
                    }
                }
            }
            else if (name == Constants.PROC_MYSQL)
            {
                string path = Settings.GetBaseBridatiaPath() + Constants.mysqlprocesspidpath;

                // A given data directory replaces the default pid folder entirely; it is only
                // converted from forward to back slashes.
                if (mysqldatadir != null)
                {
                    path = FileManager.ChangeSlashToBackSlash(mysqldatadir);
                }
                // Names are compared below with machine name + ".pid", so they are bare file
                // names. path + pidfile adds no separator, so path must already end with one.
                var pidfiles = FileManager.GetAllFileNamesFromDirectoryWithFileMask(path, "*.pid");

                foreach (string pidfile in pidfiles)
                {
                    // Only the pid file named after this machine counts, compared without case: on
                    // machine HOST, "host.pid" matches and "other.pid" is skipped.
                    if (pidfile.ToLower() == Environment.MachineName.ToLower() + ".pid") {
                        string processpath = path + pidfile;

                        if (FileManager.FileExists(processpath))
                        {
                            int procID = 0;
                            if (FileManager.ReadFileAndConvertToInt(processpath, out procID))
                            {
                                return procID;
                            }
                        }
                    }
                }


            }
            else if (name == Constants.PROC_PHP_CGI)
                ProccessHelper.IsProcessActiveByNameInMemory(name);
            return -1;
        }

        /// <summary>
        /// True only when, among processes named name, one has the id ParentId and another has a
        /// parent named PROC_APACHE. Each process costs one WMI lookup. If a lookup throws
        /// (GetParentProcessById does when WMI has no row, e.g. the process just exited), the whole
        /// scan ends with false.
        /// </summary>
        public static bool IsChildProcessActiveInMemory(string name, int ParentId)
        {
            Process[] procs = Process.GetProcessesByName(name);
            var active = false;
            try
            {
                if (procs != null && procs.Length >= 1)
                {
                    bool mainProcessStarted = false;
                    bool childProcessStarted = false;
                    foreach (Process proc in procs)
                    {
                        Process parentProccess = GetParentProcessById(proc.Id);

                        if (parentProccess != null) {
                            if (proc.Id == ParentId)
                            {
                                mainProcessStarted = true;
                            }
                            else if (parentProccess.ProcessName == Constants.PROC_APACHE)
                            {
                                childProcessStarted = true;
                            }
                        }
                        else if (proc.Id == ParentId)
                            mainProcessStarted = true;
                    }
                    if (childProcessStarted & mainProcessStarted)
                    {
                        active = true;
                    }
                }
                return active;
            }
            catch (Exception ex)
            {
            }


            return false;
        }

        /// <summary>
        /// Returns the id of the last process, in GetProcessesByName order, whose parent is named
        /// PROC_APACHE, or -1 when none has such a parent. An exception ends the scan and returns
        /// whatever id was found up to then.
        /// </summary>
        public static int GetChildProcessFromActiveMemory(string name, int ParentId)
        {
            Process[] procs = Process.GetProcessesByName(name);
            int childProcessStarted = -1;
            bool mainProcessStarted = false;
            try
            {
                if (procs != null && procs.Length >= 1)
                {
                    foreach (Process proc in procs)
                    {
                        Process parentProccess = GetParentProcessById(proc.Id);
                        if (parentProccess != null)
                        {
                            if (parentProccess.ProcessName == Constants.PROC_APACHE)
                            {
                                mainProcessStarted = true;
                                childProcessStarted = proc.Id;
                            }
                        }
                    }
                }
                if (mainProcessStarted)
                {
                    return childProcessStarted;
                }
            }
            catch (Exception ex)
            {
            }
            return childProcessStarted;
        }

        /// <summary>
        /// Only asks whether any process of that name exists; no pid file is read.
        /// </summary>
        public static bool IsProcessActiveByNameInMemory(string name)
        {
            Process[] procs = Process.GetProcessesByName(name);
            if (procs != null && procs.Length >= 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With checkLatestProcID, a pid-file PID below 1 returns false at once; without it PID
        /// stays 0. For PROC_MYSQL, true means a running process of that name has that PID. For
        /// other names, a process matching the pid-file PID or the child PID counts. With
        /// checkParent, a child-PID match counts only when that process's parent is named
        /// PROC_APACHE or PROC_NGINX. Any exception, including a failed WMI parent lookup, gives
        /// false.
        /// </summary>
        public static bool IsProcessActiveByName(string name, bool checkParent = false, bool checkLatestProcID = true, string mysqldatadir = null)
        {
            try
            {
                long PID = 0;
                if (checkLatestProcID)
                {
                    PID = ProccessHelper.GetLatestProcessID(name, false, mysqldatadir);
                    if (PID < 1)
                    {
                        return false;
                    }
                }
                Process[] procs = Process.GetProcessesByName(name);
                var active = false;
                if (procs != null && procs.Length >= 1)
                {
                    if (name == Constants.PROC_MYSQL)
                    {
                        foreach (Process proc in procs)
                        {
                            if (proc.Id == PID)
                                active = true;
                        }
                    }
                    else
                    {
                        var MainProcessStarted = false;
                        var ChildProccesStarted = false;

                        foreach (Process proc in procs)
                        {
                            Process _ProccessParent = null;
                            if (checkParent)
                            {
                                _ProccessParent = GetParentProcessById(proc.Id);
                            }
                            // The child PID is re-read from its pid file on every pass of the
                            // loop, and without mysqldatadir.
                            var childpid = ProccessHelper.GetLatestProcessID(name, true);
                            if (_ProccessParent != null)
                            {
                                if (_ProccessParent.ProcessName == Constants.PROC_APACHE || _ProccessParent.ProcessName == Constants.PROC_NGINX)
                                {
                                    if (proc.Id == childpid)
                                    {
                                        ChildProccesStarted = true;
                                        continue;
                                    }
                                }
                                if (proc.Id == PID)
                                {
                                    MainProcessStarted = true;
                                }
                            }
                            else
                            {
                                if (proc.Id == childpid)
                                {
                                    ChildProccesStarted = true;
                                }
                                else
                                {
                                    if (proc.Id == PID)
                                    {
                                        MainProcessStarted = true;
                                    }
                                }
                            }
                        }

                        // Either match is enough. Example: the pid file holds 1200 and processes
                        // 1100 and 1200 run, so 1200 matches and the result is true; if only 1100
                        // runs, it is false.
                        if (ChildProccesStarted | MainProcessStarted)
                        {
                            active = true;
                        }
                    }
                }
                return active;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Asks WMI (root\CIMV2, Win32_Process) for the ParentProcessId of process p and opens that
        /// id with Process.GetProcessById. Throws when WMI returns no row for p. Returns null when
        /// nothing runs under the parent id. Windows can reuse ids, so a returned process may not
        /// be the real parent.
        /// </summary>
        public static Process GetParentProcessById(int p)
        {
            int id = p;
            var strCommandLine = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", id);
            var scope = new ManagementScope("root\\CIMV2");
            var query = new ObjectQuery(strCommandLine);

            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                var enumerator = searcher.Get().GetEnumerator();
                if (!enumerator.MoveNext())
                {
                    throw new Exception("Problem with getting process parent.");
                }

                var managementObject = enumerator.Current;
                // WMI reports the id as a boxed uint, so it must be unboxed as uint before the
                // cast to int; unboxing straight to int would throw InvalidCastException.
                var parentId = (uint)managementObject["ParentProcessId"];
                try
                {

                    var parentProcess = Process.GetProcessById((int)parentId);
                    return parentProcess;
                }
                catch (Exception ex)
                {
                    //not parent and did not exist or have different names then that process was not started by my app
                }
            }

            return null;
        }

        /// <summary>
        /// True only when the pid-file PID belongs to a live process of that name and
        /// NetworkHelper.CheckIfLocalPortIsOpen(port) returns true. The port test runs only for the
        /// matching process, and any exception gives false.
        /// </summary>
        public static bool IsProcessActiveByNameAndPort(string name, int port, string mysqldatadir)
        {
            try
            {
                long PID = ProccessHelper.GetLatestProcessID(name, false, mysqldatadir);
                if (PID < 1)
                {
                    return false;
                }
                Process[] procs = Process.GetProcessesByName(name);
                var active = false;
                if (procs != null && procs.Length >= 1)
                {
                    foreach (Process proc in procs)
                    {
                        if (proc.Id == PID)
                            if (NetworkHelper.CheckIfLocalPortIsOpen(port))
                                active = true;
                    }
                }
                return active;
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        static int GetProccessID(string proccess)
        {
            return 0;
        }

        /// <summary>
        /// Returns the ids of all processes with that name; the collection is empty, not null, when
        /// none run.
        /// </summary>
        public static ICollection<int> GetProccessIDsByName(string name)
        {
            ICollection<int> ids = new List<int>();
            Process[] procs = Process.GetProcessesByName(name);
            if (procs != null && procs.Length >= 1)
            {
                foreach (Process proc in procs)
                {
                    ids.Add(proc.Id);
                }
            }
            return ids;
        }

        /// <summary>
        /// GetProcessById throws ArgumentException when no process has that id, which lands in the
        /// catch and gives false. A pid over int.MaxValue is narrowed by the (int) cast, which in
        /// the default unchecked context keeps only the low 32 bits.
        /// </summary>
        public static bool IsProcessActive(long pid)
        {
            try
            {
                Process myProc = Process.GetProcessById((int)pid);
                if (myProc != null) {
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Kills the process of that name whose id is pid. Returns true even when none matched, and
        /// false only when listing or killing threw, for example on access denied or an already
        /// exited process.
        /// </summary>
        public static bool KillProcess(string name, long pid)
        {
            try
            {
                Process[] procs = Process.GetProcessesByName(name);
                if (procs != null && procs.Length >= 1)
                {
                    foreach (Process proc in procs)
                    {
                        if (proc.Id == pid)
                        {
                            proc.Kill();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Depth-first: each child found through WMI's ParentProcessID is ended, with its own
        /// children, before pid itself. A pid that no longer exists or a failing Kill is caught,
        /// but errors from the WMI query itself are not.
        /// </summary>
        public static void KillProcessAndChildren(int pid)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher
              ("Select * From Win32_Process Where ParentProcessID=" + pid);
            foreach (ManagementObject mo in searcher.Get())
            {
                KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
            }

            try
            {
                Process proc = Process.GetProcessById(pid);
                proc.Kill();
            }
            catch (ArgumentException arg)
            {
                // Process already exited.
            }
            catch (Exception ex)
            {
                // Process already exited.
            }
        }
    }
}
