/*
 * Reports through its exit code whether MAMP servers or apps are running and, when the first
 * argument is "services", whether the related Windows services are active too.
 */
using System;
using System.Linq;

namespace checkMAMPservers
{
    class Program
    {
 
        static int Main(string[] args)
        {
            ProcessChecker checker = new ProcessChecker();

            //application runnig result
            int result = checker.CheckRunnig();
            Console.WriteLine("MAMP Servers/MAMP-MAMP PRO apps runnig result:" + result.ToString());

            //check services as well
            if (args.Count() > 0 && args[0] == "services")
            {
                int inresult = checker.CheckServices();
                Console.WriteLine("MAMP PRO Services running result:" + inresult.ToString());
                // Adds 0 or 1 to 0 or 2, so each sum names one case: for example, 3 means both
                // processes and services are running.
                result += inresult;
            }
            
            Console.WriteLine("Runnig result:" + result.ToString());
            return result;
        }

    }
}
