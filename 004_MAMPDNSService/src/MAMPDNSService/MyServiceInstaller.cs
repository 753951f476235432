/*
 * Serves as both the process entry point and the service installer. Main reads the command-line
 * switches and uninstalls, then installs, the service through an AssemblyInstaller over this
 * assembly. It then either runs a ServicesEngine in the console until a key is pressed, or hands
 * control to the Service Control Manager with a WindowsService. Failures print their message and
 * give exit code -1, except on the service path.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Timers;

namespace MAMPDNSService
{
    /// <summary>
    /// RunInstaller(true) lets the AssemblyInstaller built in Install find this class by reflection
    /// and apply its service name, texts and start mode.
    /// </summary>
    [RunInstaller(true)]
    public sealed class MyServiceInstaller : ServiceInstaller
    {
        public MyServiceInstaller()
        {
            this.Description = MAMPCore.Constants.mampServiceDNSDescription;
            this.DisplayName = MAMPCore.Constants.mampServiceDNSfullname;
            this.ServiceName = MAMPCore.Constants.serviceNameMampDNS;
            this.StartType = ServiceStartMode.Automatic;
        }


        /// <summary>
        /// The main entry point for the process
        /// </summary>
        static int Main(string[] args)
        {
            // Switches may be combined; each flag is set on its own, and an unknown argument is
            // reported but does not stop processing.
            bool install = false, uninstall = false, rethrow = false, console = false;

            try
            {
                foreach (string arg in args)
                {
                    switch (arg)
                    {
                        case "-i":
                        case "-install":
                            install = true;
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
                // Uninstall runs before install, so passing both switches removes and then
                // re-registers the service; the full argument array is forwarded to the installer
                // as its command-line options.
                if (uninstall)
                {
                    Install(true, args);
                }
                if (install)
                {
                    Install(false, args);
                }
                // Console mode bypasses the Service Control Manager. It also runs after an install
                // or uninstall in the same call, and it waits for a key even if onStart found no
                // hosts and started no timer.
                if (console)
                {
                    Console.WriteLine("Starting MAMPPRO System Services in console mode...");

                    var engine = new ServicesEngine();

                    engine.onStart();

                    Console.WriteLine("MAMPPRO System Services running in console mode; press any key to stop");

                    Console.ReadKey(true);

                    engine.onStop();

                    Console.WriteLine("MAMPPRO System Services stopped.");
                }
                else if (!(install || uninstall))
                {
                    // rethrow is true only while ServiceBase.Run is executing, so an exception
                    // from it is rethrown by the catch instead of becoming exit code -1.
                    rethrow = true; // so that windows sees error...
                    ServiceBase.Run(new WindowsService());
                    rethrow = false;
                }
                return 0;
            }
            catch (Exception ex)
            {
                if (rethrow) throw;
                Console.Error.WriteLine(ex.Message);
                return -1;
            }
        }

        static void Install(bool undo, string[] args)
        {
            try
            {
                Console.WriteLine(undo ? "uninstalling" : "installing");
                using (AssemblyInstaller inst = new AssemblyInstaller(typeof(MyServiceInstaller).Assembly, args))
                {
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
                            // Commit is reached only if Install succeeded; any failure goes to the
                            // catch below, which rolls back with the same state dictionary.
                            inst.Commit(state);
                        }
                    }
                    catch
                    {
                        try
                        {
                            inst.Rollback(state);
                        }
                        catch { }
                        // A rollback error is swallowed so that the original exception is the one
                        // rethrown.
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                // Rethrown after printing, so Main prints the message a second time and returns
                // -1.
                throw;
            }
        }
    }
}
