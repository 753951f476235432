// Stand-in for the Bonjour responder service (a host program, not here): it sends no multicast
// traffic and keeps each registration as a line of bonjour-registrations.txt beside this assembly.
namespace Bonjour
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    public class Responder
    {
        public static string RegistrationsFile
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "bonjour-registrations.txt"); }
        }

        /// <summary>
        /// Registers a service instance NAME of type REGTYPE (e.g. "_http._tcp") on PORT of this machine.
        /// </summary>
        public void Register(string name, string regtype, int port)
        {
            File.AppendAllText(RegistrationsFile, string.Join("\t", name, regtype, "local.", port, Process.GetCurrentProcess().Id) + "\n");
        }
    }
}
