using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using Logger;
using MAMPCore.Utility;
using MAMPCore;
using Newtonsoft.Json;
using System.ServiceProcess;
using MAMPCore.Settings;
using MAMPCore.Model;
using MAMPCore.Servers;


namespace MAMPNGINX
{
	public class NginxService : ServiceBase
	{
		/// <summary>
		/// Both fields are set once, by InitConfiguration during construction, and OnStart and
		/// OnStop pass them to GetNginxPortConfigurations.
		/// </summary>
		VirtualHostController hostController;
		AppSettings appDataSettings;
		IContainer components;

		private Logger.LoggerToFile log { get; set; }
		public NginxService()
		{
		// The property is always null on a new instance, so this branch runs every time and
		// creates the log before any other step writes to it.
		if (log == null)
		{ log = new LoggerToFile(FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + @"\logs\" + Constants.nginxServiceLogFile));
		};

            log.Add2Log("I", "Starting Nginx service.");
			components = new System.ComponentModel.Container();
			this.ServiceName = Constants.servicenamenginx;

			SimpleLogger.Add2LogDirectly("Starting Nginx service");
			string assemblyPath =Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Stores the per-user folder as the AppDomain's DataDirectory value, which .NET
			// substitutes for |DataDirectory| in connection strings.
			AppDomain.CurrentDomain.SetData("DataDirectory", Settings.GetCurrentUserMAMPFolder());
            log.Add2Log("I", "DataDirectory path: " + Settings.GetCurrentUserMAMPFolder());
			log.Add2Log("I", "Executing location: " + Assembly.GetExecutingAssembly().Location);

			// Runs last because it writes to the log at each step.
			InitConfiguration();
		}

		private void InitConfiguration()
        {
            log.Add2Log("I", "Initilizing nginx data.");
			// The settings file under the base path is passed through basicconverttodecfile, and
			// only the result is parsed as JSON.
			string json = Conversions.basicconverttodecfile(FileManager.LoadTextFromFile(Settings.GetBaseMampPath() + Constants.servicesbindataAppSettings));
			//-- Lets go and parse the json AppSettings.json
			 appDataSettings = JsonConvert.DeserializeObject<AppSettings>(json);
			log.Add2Log("I", "appDataSettings.dnsservicelogfile: " + appDataSettings.dnsservicelogfile);
			log.Add2Log("I", "appDataSettings.DnsUpdateInterval: " + appDataSettings.DnsUpdateInterval.ToString());

			log.Add2Log("I", "dnsservicelogfile: "+ log.GetPathToLogFile());
			log.Add2Log("I", "finished Init logfile");

			log.Add2Log("I", "Init VirtualHostController()");
			 hostController = new VirtualHostController(true);
			log.Add2Log("I", "Finished Init VirtualHostController()");
			if (hostController == null)
			{
				log.Add2Log("E", "hostController is null.");
			}
			if (appDataSettings==null)
			{
				log.Add2Log("E", "appDataSettings is null.");
			}
		}
		/// <summary>
		/// Public method so console mode can start the service without the service control
		/// manager; it passes null args. Named apart from OnStart(string[]), like OnStopConsole, as
		/// Mono's mono-service looks OnStart up by name alone.
		/// </summary>
		public void OnStartConsole()
		{
			this.OnStart(null);
		}
	
		protected override void OnStart(string[] args)
		{
			log.Add2Log("I", "onStart Nginx service, starting nginx.");
			// A failure is logged with its inner exception messages and rethrown. A service then
			// fails to start, and in console mode the exception reaches Main, which prints it and
			// returns -1.
			try
			{
				// read the existing virtual hosts and store into list of dictionaries
				Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>> portList = PHPSettings.GetNginxPortConfigurations(9100, hostController, appDataSettings);
                // read the existing virtual hosts ends
				NginxWebServerPRO nginx = new NginxWebServerPRO("127.0.0.1", portList);
				nginx.StartProcesses(null);

				log.Add2Log("I", "onStart Nginx Finished.");
			}
			catch (Exception e)
			{
				log.Add2Log("E", "Error in init section of service.");
				log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(e));
				throw e;
			}
		}
		//-- special onstop for testing as console and debugging
		public void OnStopConsole(){
			OnStop();
		}
		protected override void OnStop()
		{
			log.Add2Log("I", "onStop Nginx service, stopping nginx.");
			// The same port map and a new NginxWebServerPRO are built again instead of reusing the
			// one from OnStart. Stopping therefore depends only on the shared fields, not on any
			// object OnStart created.
			Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>> portList = PHPSettings.GetNginxPortConfigurations(9100, hostController, appDataSettings);
			NginxWebServerPRO nginx = new NginxWebServerPRO("127.0.0.1", portList);
		    nginx.StopProcesses();
			log.Add2Log("I", "OnStop Nginx Finished.");
		}

		/// <summary>
		/// Disposes the container created in the constructor, then lets ServiceBase release its own
		/// resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
	}
}
