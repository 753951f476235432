using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;

namespace MAMPCore.Utility
{
	using Settings = MAMPCore.Settings.Settings;

	public class ProccessHelper
	{
		public ProccessHelper()
		{
		}

		/// <summary>
		/// Gets latest process id.
		/// </summary>
		/// <returns>The latest process ID of the given process, or -1 if none was found.</returns>
		public static long GetLatestProcessID (string name, bool child = false, string mysqldatadir = null)
		{
			// The child flag changes nothing here: both Apache branches read the same pid file, so
			// the child and parent lookups return the same number.
			if (name == Constants.PROC_APACHE && child) {
				string filenamechild = Settings.GetBaseMampPath () + Constants.apacheprocesspidpath;
				if (FileManager.FileExists (filenamechild)) {
					int litlog = 0;
					if (FileManager.ReadFileAndConvertToInt (filenamechild, out litlog)) {
						return litlog;
					}
				}
			} else if (name == Constants.PROC_APACHE) {
				string filename = Settings.GetBaseMampPath () + Constants.apacheprocesspidpath;
				if (FileManager.FileExists (filename)) {
					int litlog = 0;
					if (FileManager.ReadFileAndConvertToInt (filename, out litlog)) {
						return litlog;
					}
				}
			} else if (name == Constants.PROC_NGINX) {
				string filename = Settings.GetBaseMampPath () + Constants.NginxProcessPidPath;
				if (FileManager.FileExists (filename)) {
					int litlog = 0;
					if (FileManager.ReadFileAndConvertToInt (filename, out litlog)) {
						return litlog;
					}
				}
			} else if (name == Constants.PROC_MYSQL) {
				// Without an explicit data dir, the pid is looked for under the base path. A given
				// data dir has its slashes turned to backslashes before the search.
				string datadirstr = Settings.GetBaseMampPath () + Constants.mysqlprocesspidpath;
				if (mysqldatadir != null) {
					datadirstr = FileManager.ChangeSlashToBackSlash (mysqldatadir);
				}


				var filenames = FileManager.GetAllFileNamesFromDirectoryWithFileMask (datadirstr, "*.pid");

				foreach (var filenameorg in filenames) {
					string filename = filenameorg;


					// Only a pid file named after this machine counts, compared
					// case-insensitively. For example, host "DEVBOX" matches "devbox.pid", and any
					// other *.pid in the folder is ignored.
					if ((filename.ToLower ()) == (System.Environment.MachineName.ToLower () + ".pid")) {
						// The directory and file name are joined as they are, so the data dir must
						// already end with a separator.
						string filenametocheck = datadirstr + filename;
						if (FileManager.FileExists (filenametocheck)) {
							int litlog = 0;
							if (FileManager.ReadFileAndConvertToInt (filenametocheck, out litlog)) {
								return litlog;
							}
						}
					}
				}
			} else if (name == Constants.PROC_PHP_CGI) {
				// PHP CGI writes no pid file: a php-cgi found in memory gives its own pid.
				if (IsProcessActiveByNameInMemory (name)) {
					foreach (int id in GetProccessIDsByName (name))
						return id;
				}
			}
			// Returned when there is no file, a file that is unreadable or not an integer, or a
			// name that is not handled.
			return -1;
		}

		/// <summary>
		/// Determines whether process pid is active by pid in memory.
		/// </summary>
		/// <returns><c>true</c> if this instance is chid process active in memory the specified ParentId; otherwise, <c>false</c>.</returns>
		/// <param name="name">Name.</param>
		/// <param name="ParentId">ProcID for search of the child process</param>
		public static bool IsChildProcessActiveInMemory (string name, int ParentId)
		{
			Process[] myProcess = Process.GetProcessesByName (name);

			bool proccessfound = false;
			try {
				if (myProcess != null && myProcess.Length >= 1) {

					bool parentexit = false;
					bool apacheproc = false;

					// This is true only when the given id is among the processes of this name and
					// at least one other such process has an Apache parent. Both flags must be
					// set.
					foreach (Process procmem in myProcess) {
						Process parentid = GetParentProcessById (procmem.Id);

						if (parentid != null) {
							if (procmem.Id == ParentId)
								parentexit = true;
							else {
								if (parentid.ProcessName == Constants.PROC_APACHE)
									apacheproc = true;
							}
						} else {
							// If the parent lookup gives null, the process can still count as the
							// parent itself.
							if (procmem.Id == ParentId)
								parentexit = true;
						}
					}
					if (apacheproc && parentexit)
						proccessfound = true;
				}

				return proccessfound;
			} catch (Exception) {
			}
			return false;
		}

		/// <summary>
		/// Gets the child process from active memory.
		/// </summary>
		/// <returns>The process id of the child process started by Apache; otherwise, -1.</returns>
		/// <param name="name">Name.</param>
		/// <param name="ParentId">ProcID for search of the child process</param>
		public static int GetChildProcessFromActiveMemory (string name, int ParentId)
		{
			Process[] myProcess = Process.GetProcessesByName (name);

			int retpid = -1;
			bool parentexit = false;
			try {
				if (myProcess != null && myProcess.Length >= 1) {


					// When several processes have an Apache parent, the last one enumerated wins.
					// ParentId is not used in the match.
					foreach (Process procmem in myProcess) {
						Process parentid = GetParentProcessById (procmem.Id);

						if (parentid != null) {
							if (parentid.ProcessName == Constants.PROC_APACHE) {
								parentexit = true;
								retpid = procmem.Id;
							}
						}
					}
				}
				if (parentexit)
					return retpid;
			} catch (Exception) {
			}
			return retpid;
		}

		/// <summary>
		/// Determines whether process pid is active by name in memory.
		/// </summary>
		/// <returns><c>true</c> if this instance is process active by name in memory the specified name; otherwise, <c>false</c>.</returns>
		/// <param name="name">Name.</param>
		public static bool IsProcessActiveByNameInMemory (string name)
		{
			Process[] myProcessPhpCgiStart = Process.GetProcessesByName (name);

			if (myProcessPhpCgiStart != null && myProcessPhpCgiStart.Length >= 1) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether process pid is active by given name.
		/// </summary>
		/// <returns><c>true</c> if this instance is process active by name the specified name; otherwise, <c>false</c>.</returns>
		/// <param name="name">process name</param>
		public static bool IsProcessActiveByName (string name, bool checkParent = false, bool checkLatestProcID = true, string mysqldatadir = null)
		{
			try {
				long pid = 0;
				if (checkLatestProcID) {
					pid = ProccessHelper.GetLatestProcessID (name, false, mysqldatadir);
					// When the pid file is required, a missing or non-positive pid means inactive,
					// even if processes with this name are running.
					if (pid < 1) {
						return false;
					}
				}

				Process[] myProcess = Process.GetProcessesByName (name);

				bool proccessfound = false;
				if (myProcess != null && myProcess.Length >= 1) {
					// MySQL counts only when a running process has exactly the pid from the file.
					if (name == Constants.PROC_MYSQL) {
						foreach (Process procmem in myProcess) {
							if (procmem.Id == pid)
								proccessfound = true;
						}
					} else {
						bool parentexit = false;
						bool childexist = false;
						foreach (Process procmem in myProcess) {
							Process parentid = null;
							if (checkParent) {
								parentid = GetParentProcessById (procmem.Id);
							}
							// This is read again on every iteration. For Apache it is the same pid
							// as the parent pid.
							long childedpid = GetLatestProcessID (name, true);
							if (parentid != null) {
								// A process started by Apache or Nginx is matched only against the
								// child pid and skips the parent check.
								if (parentid.ProcessName == Constants.PROC_APACHE || parentid.ProcessName == Constants.PROC_NGINX) {
									if (procmem.Id == childedpid) {
										childexist = true;
										continue;
									}
								}
								if (procmem.Id == pid)
									parentexit = true;
							} else {
								if (procmem.Id == childedpid)
									childexist = true;
								else if (procmem.Id == pid)
									parentexit = true;
							}
						}
						// Either the child pid or the parent pid being alive is enough.
						if (childexist || parentexit) {
							proccessfound = true;
						}
					}
				}


				return proccessfound;
			} catch (Exception) {
			}
			return false;
		}

		public static Process GetParentProcessById (int p)
		{
			// This throws when WMI has no row for the pid, for example after the process has
			// exited. Callers catch it.
			int pPid = p;
			// Query the Win32_Process WMI class, filtering results based on specified set of PID (pPid).
			// Since the PID (ProcessId) field is the primary key, the WMI provider is optimized to only bring back
			// that specific process (or processes in the case of a PID is reused on a different architecture).
			string strQry = string.Format ("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", pPid);

			// Initialize an ManagementObjectSearcher object and pass it the WMI query.
			ManagementObjectSearcher mgmtSearcher =
						new ManagementObjectSearcher (@"root\CIMV2", strQry);

			// We only expect there to be 0 or 1 objects in the collection.
			ManagementObjectCollection.ManagementObjectEnumerator mgmtObjectEnum =
						mgmtSearcher.Get ().GetEnumerator ();

			if (!mgmtObjectEnum.MoveNext ()) {
				throw new Exception ("Problem with getting process parent.");
			}
			// The parent may have exited, or its pid may have been reused. When the parent is
			// gone, null is returned.
			uint ppPid = (uint)mgmtObjectEnum.Current ["ParentProcessId"];

			try {
				return Process.GetProcessById ((int)ppPid);
			} catch (Exception) {
			}
			return null;
		}

		/// <summary>
		/// Determines whether process pid is active by given name and its port is open.
		/// </summary>
		/// <returns><c>true</c> if this instance is process active by name the specified name; otherwise, <c>false</c>.</returns>
		/// <param name="name">process name</param>
		/// <param name="port">local port to check</param>
		public static bool IsProcessActiveByNameAndPort (string name, int port, string mysqldatadir)
		{
			try {
				long pid = ProccessHelper.GetLatestProcessID (name, false, mysqldatadir);
				if (pid < 1) {
					return false;
				}

				Process[] myProcess = Process.GetProcessesByName (name);


				bool proccessfound = false;
				if (myProcess != null && myProcess.Length >= 1) {


					foreach (Process procmem in myProcess) {
						if (procmem.Id == pid) {
							// The port is checked only for the process whose id matches the pid
							// file. Any listener on the port satisfies it.
							if (NetworkHelper.CheckIfLocalPortIsOpen (port)) {
								proccessfound = true;
							}
						}
					}
				}


				return proccessfound;
			} catch (Exception) {
			}
			return false;
		}

		public static ICollection<int> GetProccessIDsByName (string name)
		{
			ICollection<int> black_list = new List<int> ();

			Process[] myProcess = Process.GetProcessesByName (name);


			if (myProcess != null && myProcess.Length >= 1) {
				foreach (Process procmem in myProcess) {
					black_list.Add (procmem.Id);
				}
			}
			return black_list;
		}

		/// <summary>
		/// Determines whether process pid is active.
		/// </summary>
		/// <returns><c>true</c> if this instance is process active the specified name; otherwise, <c>false</c>.</returns>
		/// <param name="pid">process id</param>
		public static bool IsProcessActive (long pid)
		{
			try {
				Process checkprocess = Process.GetProcessById ((int)pid);
				if (checkprocess != null) {
					return true;
				}
			} catch (Exception) {
				//do nothing SystemException catches if process is not active anymore
			}
			return false;
		}

		/// <summary>
		/// This returns true even when no process matched the pid, so true does not mean something
		/// was killed.
		/// </summary>
		public static bool KillProcess (string name, long pid)
		{
			try {
				Process[] myProcess = Process.GetProcessesByName (name);

				if (myProcess != null && myProcess.Length >= 1) {
					foreach (Process procmem in myProcess) {
						if (procmem.Id == pid) {
							procmem.Kill ();
						}
					}
				}
				return true;
			} catch (Exception) {
			}
			return false;
		}

		public static void KillProcessAndChildren (int pid)
		{
			// The tree is walked depth-first, so children are killed before their parent.
			ManagementObjectSearcher searcher = new ManagementObjectSearcher
				("Select * From Win32_Process Where ParentProcessID=" + pid.ToString ());
			foreach (ManagementObject mo in searcher.Get ()) {
				// Because this recurses for each child found by WMI, a deep process tree leads to
				// one query per node.
				KillProcessAndChildren (Convert.ToInt32 (mo ["ProcessID"]));
			}

			// We must kill child processes first!
			try {
				Process proc = Process.GetProcessById (pid);
				proc.Kill ();
			} catch (ArgumentException) {
				// Process already exited.
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Whether the current process runs with the administrators' role.
		/// </summary>
		public static bool IsAdministrator ()
		{
			var principal = new System.Security.Principal.WindowsPrincipal (System.Security.Principal.WindowsIdentity.GetCurrent ());
			return principal.IsInRole (System.Security.Principal.WindowsBuiltInRole.Administrator);
		}

		/// <summary>
		/// Starts a program from a command line such as "C:\app.exe" "C:\file.txt" (program quoted
		/// or up to the first space, then its arguments).
		/// </summary>
		public static Process CreateProcess (string commandLine)
		{
			string[] parts = FileManager.SplitCommandLine (commandLine);
			return Process.Start (new ProcessStartInfo (parts [0], parts [1]) { UseShellExecute = false });
		}
	}
}
