/*
 * Serves as the executable's entry point and as its service installer. The constructor sets the
 * description, names and start type, which AssemblyInstaller applies when it finds this
 * RunInstaller(true) class. Main reads the flags, uninstalls and/or installs through Install, then
 * either runs NginxService in the console until a key is pressed or hands it to the service
 * control manager. Exit code 0 means success, and -1 means an error was caught and its message
 * printed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Reflection;

namespace MAMPNGINX
{
    [RunInstaller(true)]
    public class ProjectInstaller : ServiceInstaller
    {
        #region INITIALIZE
        private System.ComponentModel.IContainer components = null;

        public ProjectInstaller()
        {
            Console.WriteLine("Init ProjectInstaller...");
            Description = "MAMPPRO NGINX PHP-CGI service";
            DisplayName = MAMPCore.Constants.servicenamenginx;
            ServiceName = MAMPCore.Constants.servicenamenginx;
            // With the Manual start type the service is registered but not started at boot, so it
            // has to be started explicitly.
            StartType = System.ServiceProcess.ServiceStartMode.Manual;
        }

        /// <summary>
        /// Cleaning the resources used
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion INITIALIZE

        #region MAIN

        /// <summary>
        /// Entry point of the service
        /// </summary>
        /// <param name="args"></param> 
        private static int Main(string[] args)
        {
            Console.WriteLine("Starting service installer...");
            bool installed = false;
            bool uninstall = false;
            bool console = false;
            bool unhandled = false;
            try
            {
                // Arguments are matched exactly, so forms such as "/i" or "-I" fall to the default
                // branch. That branch only reports the argument; parsing continues and the flags
                // stay false.
                foreach (string arg in args)
                {
                    switch (arg)
                    {
                        case "-i":
                        case "-install":
                            installed = true;
                            break;

                        case "-u":
                        case "-uninstall":
                            uninstall = true;
                            break;

                        case "-c":
                        case "-console":
                            console = true;
                            break;

                        default:
                            Console.Error.WriteLine("Argument not expected: " + arg);
                            break;
                    }
                }

                // Uninstall runs before install whatever the argument order, so "-i -u" removes
                // the service and then registers it again.
                if (uninstall)
                {
                    Install(true, args);
                }
                // A failure in either step throws to the catch below, so the steps after it,
                // console mode included, are skipped.
                if (installed)
                {
                    Install(false, args);
                }
                // Console mode can be combined with the install flags and runs after them.
                if (console)
                {
                    Console.WriteLine("Starting MAMPPRO NGinx in console mode...");
                    //Create and run an instance of our Win32 service class.
                    NginxService s = new NginxService();
                    s.OnStartConsole();
                    Console.WriteLine("MAMPPRO NGinx running in console mode; press any key to stop");
                    Console.ReadKey(true);
                    s.OnStopConsole();
                    Console.WriteLine("MAMPPRO NGinx stopped.");
                }
                else if (!(installed || uninstall))
                {
                    // Reached only when no recognised flag was given. That includes running with
                    // no arguments and running with only unknown ones.
                    MAMPCore.Utility.SimpleLogger.Add2LogDirectly("Running NGinx service.");
                    // The flag is true only while ServiceBase.Run executes. An exception from Run
                    // is therefore rethrown by the catch instead of being turned into exit code
                    // -1.
                    unhandled = true;
                    System.ServiceProcess.ServiceBase.Run(new NginxService());
                    unhandled = false;
                }
            }
            catch (Exception e)
            {
                if (unhandled)
                    throw;
                // Every other failure, from parsing, installing or console mode, ends here with
                // its message printed and -1 returned.
                Console.Error.WriteLine(e.Message);
                return -1;
            }
            return 0;
        }


        /// <summary>
        /// undo selects uninstall; install is committed only after Install succeeds. Errors are
        /// printed here and passed on to Main, which returns -1.
        /// </summary>
        private static void Install(bool undo, string[] args)
        {

            try
            {
                Console.WriteLine(undo ? "uninstalling" : "installing");
                // Main's arguments are passed on as the installer's command line, so the same
                // flags reach the install context.
                using (AssemblyInstaller inst = new AssemblyInstaller(typeof(ProjectInstaller).Assembly, args))
                {
                    // One state dictionary is shared by Install, Commit and Rollback, so Rollback
                    // can undo what Install recorded in it.
                    IDictionary state = new Hashtable();
                    inst.UseNewContext = true;
                    try
                    {
                        if (undo)
                        {
                            inst.Uninstall(state);
                        }
                        else
                        {
                            inst.Install(state);
                            inst.Commit(state);
                        }
                    }
                    catch
                    {
                        // Rollback is attempted for both install and uninstall failures. Its own
                        // errors are swallowed so that the original exception is the one rethrown.
                        try
                        {
                            inst.Rollback(state);
                        }
                        catch { }
                        throw;
                    }
                }

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw;
            }
        }
        #endregion MAIN

    }
}
