/*
 * Defines the installer classes that register the service and the command-line entry point. Main
 * scans the arguments for install, uninstall and console flags. Uninstall runs before install when
 * both are given. Console mode runs ServicesEngine until a key is pressed. With none of the three
 * flags, the process is handed to the service control manager. Main returns 0 on success and -1
 * when it prints a caught error, except that errors raised while running as a service are
 * rethrown.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;


namespace MAMPPROService
{
    #region installer process and service
    /// <summary>
    /// RunInstaller lets AssemblyInstaller find this class; the service runs under the built-in
    /// Network Service account, which needs no username or password.
    /// </summary>
    [RunInstaller(true)]
    public sealed  class MyServiceInstallerProcess : ServiceProcessInstaller
    {
        public MyServiceInstallerProcess()
        {
            this.Account = ServiceAccount.NetworkService;
            this.Username = null;
            this.Password = null;
        }
    }

    
    [RunInstaller(true)]
    public sealed  class MyServiceInstaller : ServiceInstaller
    {
        public MyServiceInstaller()
        {
            this.Description = MAMPCore.Constants.mampproservicedescription;
            this.DisplayName = MAMPCore.Constants.mampproservicefullname;
            this.ServiceName = MAMPCore.Constants.servicenamemamppro;
            // Automatic start means Windows launches the service at boot without a manual start.
            this.StartType = ServiceStartMode.Automatic;
        }

        static int Main(string[] args)
        {
            // Holds the process exit code despite its name: 0 on success, -1 after a caught error.
            int port = 0;
            bool install = false, uninstall = false, console = false, rethrow = false;
            try
            {               

                foreach (string arg in args)
                {
                    switch (arg)
                    {
                        case "-i":
                        case "-install":
                            install = true; break;
                        case "-u":
                        case "-uninstall":
                            uninstall = true; break;
                        case "-c":
                        case "-console":
                            console = true; break;
                        default:
                            // Unknown arguments are reported but do not stop parsing; if every
                            // argument is unknown, Main still runs as a service.
                            Console.Error.WriteLine("Argument not expected: " + arg);
                            break;
                    }
                }

                if (uninstall)
                {
                    // Because uninstall runs first, "-u -i" removes and then reinstalls the
                    // service.
                    Install(true, args);
                }
                if (install)
                {
                    Install(false, args);
                }
                // Console mode is checked after install, so "-i -c" installs and then runs in the
                // console.
                if (console)
                {
                    Console.WriteLine("Starting MAMPPRO System Services in console mode...");
                    ServicesEngine engine = new ServicesEngine();

                    engine.onStart();
                    Console.WriteLine("MAMPPRO System Services running in console mode; press any key to stop");
                    Console.ReadKey(true);
                    engine.onStop();


                    Console.WriteLine("MAMPPRO System Services stopped.");
                }
                else if (!(install || uninstall))
                {
                    // rethrow is true only around Run, so an exception from the service host
                    // escapes Main instead of being turned into a printed message and -1.
                    rethrow = true; // so that windows sees error
                    ServiceBase.Run(new WindowsService());
                    rethrow = false;
                }

                port = 0;

            }
            catch (Exception ex)
            {
                if (rethrow) throw;
                Console.Error.WriteLine(ex.Message);
                port = -1;
            }
            return port;



        }

        /// <summary>
        /// Install runs Install followed by Commit. Any failure triggers Rollback, whose own errors
        /// are swallowed, and then the original error is printed and rethrown, so Main returns -1.
        /// </summary>
        static void Install(bool undo, string[] args)
        {
            try
            {

                Console.WriteLine(undo ? "uninstalling" : "installing");

                using (System.Configuration.Install.AssemblyInstaller installer = new System.Configuration.Install.AssemblyInstaller(typeof(MyServiceInstaller).Assembly, args))
                {
                    // The same state dictionary goes to Install, Commit and Rollback, so Rollback
                    // can undo what Install recorded in it.
                    IDictionary state = new Hashtable();
                    installer.UseNewContext = true;
                    try
                    {
                        if (undo)
                        {
                            installer.Uninstall(state);
                        }
                        else
                        {
                            installer.Install(state);
                            installer.Commit(state);
                        }
                    }
                    catch
                    {
                        try
                        {
                            // Rollback errors are discarded so that the original install or
                            // uninstall exception is the one rethrown.
                            installer.Rollback(state);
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
    }
    #endregion
}
