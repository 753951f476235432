/*
 * Dispatches on the first command-line argument: "stop" runs a Stopper inside a try/catch that
 * logs any failure, "syspath" runs SysPathWriter.ClearAllPaths, and any other value or no argument
 * does nothing but log. Start and finish log lines bracket each path.
 */
using MAMPCore.Utility;
using System;
using System.Linq;

namespace stopProcesses
{
    class Program
    {
        static void Main(string[] args)
        {
            SimpleLogger.Add2LogDirectly("stopProcess process is started.");
            if (args.Count() > 0)
            {
                // Only args[0] is read, and the match is exact and case-sensitive after trimming,
                // so "Stop" or "STOP" leads to no action.
                if (args[0].ToString().Trim() == "stop")
                {
                    SimpleLogger.Add2LogDirectly("stopProcess argument is stop.");
                    try
                    {
                        Console.WriteLine("Stopping MAMP processes...");
                        SimpleLogger.Add2LogDirectly("stopProcess is stopping MAMP processes...");
                        Stopper stopper = new Stopper();
                        stopper.DoStopping();
                    }catch(Exception ex)
                    {
                        ex.Message.ToString();
                        SimpleLogger.Add2LogDirectly("Error - could not stop services in stopproceses.");
                    }
                }
                else if (args[0].ToString().Trim() == "syspath")
                {
                    Console.WriteLine("Clearing enviroment variables.");
                    SimpleLogger.Add2LogDirectly("Clearing enviroment variables.");
                    // Unlike the stop branch, this one has no catch, so an exception here ends
                    // Main before the finish log line.
                    SysPathWriter syspathwriter = new SysPathWriter();
                    syspathwriter.ClearAllPaths();
                    SimpleLogger.Add2LogDirectly("Finished clearing enviroment variables.");
                    Console.WriteLine("Finished clearing enviroment variables.");
                }
            }
            SimpleLogger.Add2LogDirectly("stopProcess process is finished.");
        }
    }
}
