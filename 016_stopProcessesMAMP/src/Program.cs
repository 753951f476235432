/*
 * Writes start and finish entries to the log, and runs the MAMP stop routine only when the first
 * argument is exactly "stop". Any exception from stopping is caught, so the finish entry is still
 * written after a failed stop.
 */
using System;
using System.Linq;
using MAMPCore.Utility;

namespace stopProcessesMAMP
{
    class Program
    {
        static void Main(string[] args)
        {
            SimpleLogger.Add2LogDirectly("stopProcess process is started.");
            
            // The length check keeps an empty argument list from indexing past the end. The match
            // is case-sensitive, so "Stop" does nothing.
            if (args.Count()> 0 && args[0].ToString()=="stop")
            {
                SimpleLogger.Add2LogDirectly("stopProcess argument is stop.");
                try
                {
                    Console.WriteLine("Stopping MAMP processes...");
                    SimpleLogger.Add2LogDirectly("stopProcess is stopping MAMP processes...");
                    var st= new Stopper();
                    st.DoStopping();
                }
                catch (Exception exp)
                {
                    exp.Message.ToString();
                }
            }
            SimpleLogger.Add2LogDirectly("stopProcess process is finished.");
        }
    }
}
