/*
 * Starts the local web server and MySQL in sequence, and later stops them in reverse order. The
 * sequence is driven by callbacks. StartProcesses runs StartApache on a BackgroundWorker.
 * StartApache registers StartMySQL with the IWebServer as its next step. The MySQL start or stop
 * helpers then end in finishedrequest. Stopping mirrors this: StopApache registers StopMySQL,
 * which ends in MySQLStoppped and then finishedrequest. The shared request and webServer fields
 * hold the current step and server. The static StopAll methods instead kill processes by name or
 * by pid file, synchronously on the caller's thread.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Management;
using System.Collections.Generic;
using MAMPCore.Interfaces;

namespace MAMPCore.Utility
{
	using Settings = MAMPCore.Settings.Settings;
	public class ProccessStartManager
	{
		/// <summary>
		/// Holds whichever step is handed to the web server next: StartMySQL, StopMySQL or
		/// MySQLStoppped.
		/// </summary>
		ServiceHelper.HandleRequest request;
		public ServiceHelper.HandleRequest finishedrequest;
		public ServiceHelper.HandleErrorRequest simpleExceptionHandler{ get; set; }
		/// <summary>
		/// This field is static and is never set by the constructors. It receives a worker failure
		/// only when no simpleExceptionHandler is supplied.
		/// </summary>
		public static ServiceHelper.HandleErrorRequest exceptionHandler;

		BackgroundWorker workerServicesStart;


		int mysqlport;
		string mySQLDataDir;

		IWebServer webServer;

		/// <summary>
		/// Sets the error handler used by the worker and by both start-failure callbacks; mysqlport
		/// keeps its default of 0.
		/// </summary>
		public ProccessStartManager (ServiceHelper.HandleRequest finishedrequest, ServiceHelper.HandleErrorRequest exceptionHandler, string mySQLDataDir = null)
		{
			this.finishedrequest = finishedrequest;
			this.simpleExceptionHandler = exceptionHandler;
			this.mySQLDataDir = mySQLDataDir;

			workerServicesStart = new BackgroundWorker ();
			workerServicesStart.DoWork += new DoWorkEventHandler (workerServicesStart_DoWork);
			workerServicesStart.RunWorkerCompleted += new RunWorkerCompletedEventHandler (workerServicesStart_RunWorkerCompleted);
		}

		/// <summary>
		/// Sets mysqlport, which StopMySQL passes to the stop command; simpleExceptionHandler stays
		/// null, so worker failures go to the static exceptionHandler.
		/// </summary>
		public ProccessStartManager (ServiceHelper.HandleRequest finishedrequest, int mysqlport, string mySQLDataDir = null)
		{
			this.finishedrequest = finishedrequest;
			this.mySQLDataDir = mySQLDataDir;

			workerServicesStart = new BackgroundWorker ();
			workerServicesStart.DoWork += new DoWorkEventHandler (workerServicesStart_DoWork);
			workerServicesStart.RunWorkerCompleted += new RunWorkerCompletedEventHandler (workerServicesStart_RunWorkerCompleted);
			this.mysqlport = mysqlport;
		}

		/// <summary>
		/// Runs on the worker thread. An exception from StartApache, or from anything it calls
		/// synchronously, is stored as the result rather than rethrown, so RunWorkerCompleted can
		/// report it.
		/// </summary>
		void workerServicesStart_DoWork (object sender, DoWorkEventArgs e)
		{
			try {
				StartApache ();
				e.Result = "OK";

			} catch (Exception ex) {
				e.Result = ex;
			}
		}

		/// <summary>
		/// Any result that is not an Exception, such as "OK", is ignored; finishedrequest is not
		/// called from here.
		/// </summary>
		void workerServicesStart_RunWorkerCompleted (object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Result is Exception error) {
				if (simpleExceptionHandler != null)
					simpleExceptionHandler.Invoke (error);
				else if (exceptionHandler != null)
					exceptionHandler.Invoke (error);
			}
		}

		public void StartProcesses (IWebServer webServer)
		{
			// Must be stored before RunWorkerAsync, because StartApache reads it on the worker
			// thread; BackgroundWorker throws if a previous start is still running.
			this.webServer = webServer;
			workerServicesStart.RunWorkerAsync ();
		}

		public void StopProcesses (ServiceHelper.HandleRequest request, IWebServer server)
		{
			webServer = server;

			// The request parameter hides the field; it is invoked on this thread once StopApache
			// returns.
			Thread startThread = new Thread (() => {
				StopApache ();
				if (request != null) {
					request.Invoke ();
				}
			});  
			startThread.Start ();
		}

		void StartApache ()
		{
			// Registered with the server so that StartMySQL becomes the step after the web server.
			request = StartMySQL;
			webServer.SetNextProgramEntity (request);
			// When the server is already running, no start happens to trigger the registered step,
			// so MySQL is started directly.
			if (!webServer.IsRunning ()) {
				webServer.StartProcesses ();
			} else {
				StartMySQL ();
			}

		}

		/// <summary>
		/// Unlike RunWorkerCompleted, this has no fallback to the static exceptionHandler.
		/// </summary>
		void apachenotstarted (Exception e)
		{
			if (simpleExceptionHandler != null) {
				simpleExceptionHandler.Invoke (e);
			}
		}

		void apachestarted (int ProcID)
		{
			WaitForApacheChild (Constants.PROC_APACHE, ProcID);
		}

		/// <summary>
		/// Polls up to 10 times, one second apart, for a child of Apache, so it waits about 10
		/// seconds at most. A final check then throws if none is found, and otherwise MySQL is
		/// started.
		/// </summary>
		void WaitForApacheChild(string p, int ProcID)
		{
			for (int i = 0; i < 10; i++) {
				if (ProccessHelper.IsChildProcessActiveInMemory (Constants.PROC_APACHE, ProcID)) {
					break;
				}
				Thread.Sleep (1000); 
			}
			if (!ProccessHelper.IsChildProcessActiveInMemory (Constants.PROC_APACHE, ProcID)){
				throw new Exception("Could not wait for starting of Apache child. Apache parent process id is: " + ProcID.ToString());
			}
			ProccessHelper.GetChildProcessFromActiveMemory (Constants.PROC_APACHE, ProcID);
			StartMySQL();
		}

		void apachestartedresult (string strRes)
		{
			StartMySQL ();
		}

		void StartMySQL()
		{
			// The running check reads the pid file from mySQLDataDir, or from the default MySQL
			// path when it is null, so a mysqld with no pid file counts as not running.
			if (!ProccessHelper.IsProcessActiveByName (Constants.PROC_MYSQL, false, true, mySQLDataDir)) {
				// The config path is wrapped in quotes so that a base path containing spaces stays
				// one argument.
				ProcessStartHelper.DoShellExecuteCommandProcessIDErrorResultHandler (
						Settings.GetBaseMampPath (), 
						"\\bin\\mysql\\bin\\mysqld.exe", 
						@" --defaults-file=" + "\"" + Settings.GetBaseMampPath () + Constants.mainconfPath + @"mysql\my.ini" + "\"",
						this.mysqlstarted,
						this.mysqlnotstarted);
				
			} else {
				if (finishedrequest != null) {
					finishedrequest.Invoke ();
				}
			}
		}

		/// <summary>
		/// A start failure is passed to simpleExceptionHandler, then finishedrequest is called.
		/// </summary>
		void mysqlnotstarted(Exception e)
		{
			if (simpleExceptionHandler != null) {
				simpleExceptionHandler.Invoke (e);
			}
			if (finishedrequest != null) {
				finishedrequest.Invoke ();
			}
		}


		/// <summary>
		/// The new process id is not stored; reaching this point only ends the start sequence.
		/// </summary>
		void mysqlstarted(int ProcID)
		{
			//call the end of start process
			if (finishedrequest != null) {
				finishedrequest.Invoke ();
			}
		}
	
		void StopApache ()
		{
			// Registered so that MySQL is stopped after the web server.
			request = StopMySQL;
			webServer.SetNextProgramEntity(request);
			webServer.StopProcesses ();
		}

		void StopMySQL ()
		{
			SimpleLogger.Add2LogDirectly ("Stoppping mysql process with mysqladmin.");
			// Set before the branch, because both the mysqladmin success path and the not-running
			// path end in MySQLStoppped.
			request = MySQLStoppped;
			if (ProccessHelper.IsProcessActiveByName (Constants.PROC_MYSQL, false, true, mySQLDataDir)) {
				// The StopMysqlCommand setting is a format string whose {0} receives mysqlport;
				// the leading space separates it from the executable path.
				string myconf = " " + String.Format (Settings.ReadAppSetting ("StopMysqlCommand"), mysqlport);
				
				ProcessStartHelper.DoShellExecuteCommandWithErrorHandler (
						Settings.GetBaseMampPath(),
						"\\bin\\mysql\\bin\\mysqladmin.exe",
						myconf, request, mysqlnotstopped);

			} else {
				// MySQL is not running, so the stop command is skipped and the finishing step runs
				// at once.
				request ();
			
			}
		}

		/// <summary>
		/// Only logs; finishedrequest is not called on this path.
		/// </summary>
		void mysqlnotstopped()
		{
			SimpleLogger.Add2LogDirectly ("MySQL did not stop.");
			SimpleLogger.Add2LogDirectly ("Please check your configuration and try again..");
			SimpleLogger.Add2LogDirectly ("Please also check if you use proper root passowrd if you have changed default.");
		}

		void MySQLStoppped ()
		{
			SimpleLogger.Add2LogDirectly ("MySQL stopped. Checking if mysql is still active by name.");
			//check if mysql is active for 10 sec
			for (int i = 0; i < 10; i++) {
				if (!ProccessHelper.IsProcessActiveByName (Constants.PROC_MYSQL, false, true, mySQLDataDir)) {
					break;
				}
				Thread.Sleep (1000);
			}
			// After at most about 10 seconds of polling, a MySQL that is still running is only
			// logged; finishedrequest is called either way.
			if (ProccessHelper.IsProcessActiveByName (Constants.PROC_MYSQL, false, true, mySQLDataDir)) {
				SimpleLogger.Add2LogDirectly ("MySQL did not stopped in requested time. Please try again later..");
			} 
			//call finish in main program
			if (finishedrequest != null) {
				finishedrequest.Invoke ();
			}
		}

		//Stops all processes.
		public static void StopAllMAMPExesBlockUI ()
		{
			//kill all mamp exes
			ICollection<int> procids = ProccessHelper.GetProccessIDsByName (Constants.appName);
			// Each match is killed together with its child processes, children first, by
			// KillProcessAndChildren.
			foreach (int id in procids) {
				ProccessHelper.KillProcessAndChildren (id);
				SimpleLogger.Add2LogDirectly ("killing mamp: " + id);
			}
			//kill all mampPRO exes
			ICollection<int> procidspro = ProccessHelper.GetProccessIDsByName (Constants.appNamePRO);
			foreach (int id in procidspro) {
				ProccessHelper.KillProcessAndChildren (id);
				SimpleLogger.Add2LogDirectly ("killing mampPRO: " + id);
			}

			//kill all systray exes
			ICollection<int> procidstray = ProccessHelper.GetProccessIDsByName (Constants.appSysTray);
			foreach (int id in procidstray) {
				ProccessHelper.KillProcessAndChildren (id);
				SimpleLogger.Add2LogDirectly ("killing systray: " + id);
			}

			//kill all service process management exes
			ICollection<int> procidsap = ProccessHelper.GetProccessIDsByName (Constants.appServprocManagment);
			foreach (int id in procidsap) {
				ProccessHelper.KillProcessAndChildren (id);
				SimpleLogger.Add2LogDirectly ("killing appServprocManagment: " + id);
			}
		}
			
		//Stops all processes.
		public static void StopAllMAMPFreeProcessesBlockUI (int mysqlport)
		{
			// Kills the MAMP front-end executables first, then the servers below.
			StopAllMAMPExesBlockUI ();
			//kill all systray exes
			ICollection<int> procidstray = ProccessHelper.GetProccessIDsByName (Constants.appSysTray);
			foreach (int id in procidstray) {
				ProccessHelper.KillProcessAndChildren (id);
			}


			SimpleLogger.Add2LogDirectly ("stopprocess - Stopping Apache instances.");
			//local instance
			if (ProccessHelper.IsProcessActiveByName (Constants.PROC_APACHE)) {
				// Kills only the Apache tree named in the pid file; further Apache processes are
				// killed by name after the MySQL shutdown.
				ProccessHelper.KillProcessAndChildren ((int)ProccessHelper.GetLatestProcessID (Constants.PROC_APACHE));
			}	

			SimpleLogger.Add2LogDirectly ("stopprocess - Stopping MySQL instances.");
			//stop only ours and only our ports things..
			//setting local arguments
			string arguments = @"--user=root --password=root --port=" + mysqlport.ToString() + " shutdown";
			// Asks mysqladmin to shut down the server on the given port, with root credentials
			// written into the arguments. Any mysqld still present afterwards is killed by name at
			// the end of this method.
			ProcessStartHelper.DoShellExecuteCommandWithResultNonThread (Settings.GetBaseMampPath(), @"\bin\mysql\bin\mysqladmin.exe", arguments);

			//kill apaches
			ICollection<int> ids = ProccessHelper.GetProccessIDsByName (Constants.PROC_APACHE);
			// Kills every Apache process regardless of pid file, for example one whose parent was
			// already killed above.
			foreach (int id in ids) {
				ProccessHelper.KillProcessAndChildren (id);
			}

			SimpleLogger.Add2LogDirectly ("stopprocess - Stopping Nginx instances.");
			// nginx is sent a stop signal with its config file path, converted to forward slashes
			// and quoted.
			string bintitlestr = @" -s stop -c " + "\"" + FileManager.ChangeBackSlashToSlash (Settings.GetBaseMampPath () + Constants.mainconfPath + @"nginx/nginx.conf") + "\"";
			ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI (Settings.GetBaseMampPath(), @"bin\nginx\nginx.exe",
				bintitlestr, Settings.GetBaseMampPath() + @"bin\nginx\");

			SimpleLogger.Add2LogDirectly ("stopprocess - Stopping PHP CGI instances.");
			ICollection<int> phpcgiids = ProccessHelper.GetProccessIDsByName (Constants.PROC_PHP_CGI);
			foreach (int id in phpcgiids) {
				ProccessHelper.KillProcessAndChildren (id);
			}



			SimpleLogger.Add2LogDirectly ("stopprocess - Stopping MySQL instances.");
			// Kills any MySQL process that remains after the mysqladmin shutdown.
			ICollection<int> ids2 = ProccessHelper.GetProccessIDsByName (Constants.PROC_MYSQL);
			foreach (int id in ids2) {
				ProccessHelper.KillProcessAndChildren (id);
			}
		}

		//Stops all processes.
		public static void StopAllMAMPFreeProcessesBlockUISimple ()
		{
			//local instance
			if (ProccessHelper.IsProcessActiveByName (Constants.PROC_APACHE)) {
				// Nothing is killed when the pid file is missing or unreadable, because
				// IsProcessActiveByName then returns false.
				ProccessHelper.KillProcessAndChildren ((int)ProccessHelper.GetLatestProcessID (Constants.PROC_APACHE));
			}	
			//stop only ours and only our ports things..
			if (ProccessHelper.IsProcessActiveByName (Constants.PROC_MYSQL)) {
				ProccessHelper.KillProcessAndChildren ((int)ProccessHelper.GetLatestProcessID (Constants.PROC_MYSQL));
			}	
		}

		public static bool CheckAnyMAMPandPROappIsRunnig ()
		{
			bool res = false;
			// Every list is walked instead of returning at the first match, so every running pid
			// of every listed executable is logged.
			foreach (int pid in ProccessHelper.GetProccessIDsByName (Constants.appName)) {
				res = true;
				SimpleLogger.Add2LogDirectly ("MAMP is active: " + pid);
			}
			foreach (int pid in ProccessHelper.GetProccessIDsByName (Constants.appNamePRO)) {
				res = true;
				SimpleLogger.Add2LogDirectly ("MAMP PRO is active: " + pid);
			}
			foreach (int pid in ProccessHelper.GetProccessIDsByName (Constants.appNamePRO4)) {
				res = true;
				SimpleLogger.Add2LogDirectly ("MAMP PRO4 is active: " + pid);
			}
			foreach (int pid in ProccessHelper.GetProccessIDsByName (Constants.appSysTray)) {
				res = true;
				SimpleLogger.Add2LogDirectly ("MAMPPRO systray app is active: " + pid);
			}
			foreach (int pid in ProccessHelper.GetProccessIDsByName (Constants.appServprocManagment)) {
				res = true;
				SimpleLogger.Add2LogDirectly ("appServprocManagment is active: " + pid);
			}
			foreach (int pid in ProccessHelper.GetProccessIDsByName (Constants.MAMPDNSServiceExecutable)) {
				res = true;
				SimpleLogger.Add2LogDirectly ("MAMPDNSServiceExecutable is active: " + pid);
			}
			foreach (int pid in ProccessHelper.GetProccessIDsByName (Constants.MAMPPROServiceExecutable)) {
				res = true;
				SimpleLogger.Add2LogDirectly ("MAMPPROServiceExecutable is active: " + pid);
			}
			foreach (int pid in ProccessHelper.GetProccessIDsByName (Constants.MAMPMemcachedExecutable)) {
				res = true;
				SimpleLogger.Add2LogDirectly ("MAMPMemcachedExecutable is active: " + pid);
			}
			foreach (int pid in ProccessHelper.GetProccessIDsByName (Constants.MemcachedExecutable)) {
				res = true;
				SimpleLogger.Add2LogDirectly ("MemcachedExecutable is active: " + pid);
			}
			foreach (int pid in ProccessHelper.GetProccessIDsByName (Constants.MAMPNGINXExecutable)) {
				res = true;
				SimpleLogger.Add2LogDirectly ("MAMPNGINXExecutable is active: " + pid);
			}
			return res;
		}
	}
}
