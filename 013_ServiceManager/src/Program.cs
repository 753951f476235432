/*
 * Console entry point that takes an executable path, a command and a bitness value, and runs that
 * executable elevated with the command and bitness as its arguments, waiting for it to finish. It
 * exits with -1 on a wrong argument count, -2 if the launch throws, otherwise 0.
 */
using System;
using System.IO;
using System.Net.Mail;

internal class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.WriteLine("Must have 3 arguments provided.");
            return -1;
        }
        Console.WriteLine("Start Service Manager.");

        string execPath = args[0]; // Full Path

        string arguments = args[1]; // Command
        string bits = args[2];     // 32 or 64
        // For example, args "stop" and "64" become the single argument string "stop 64".
        arguments = arguments + " " + bits; // Command 32 or 64

        int result = UnInstallMySQLBlockUI(execPath, arguments, null);

        Console.WriteLine("Finished Service Manager.");
        return result;
    }

    static int UnInstallMySQLBlockUI(string execpath, string arguments, 
        ServiceManager.ServiceManager.HandleRequest requestSingle)
    {
        try
        {
            // The filename is empty, so execPath alone is the program path, and with no callbacks
            // nothing runs after the process ends.
            ServiceManager.ServiceManager.DoWithShellExecuteCommandExceptionRaiseBlockUI(execpath, string.Empty,
                    arguments, requestSingle, null, null);
                return 0;
        }
        catch (Exception)
        {
            return -2;
        }

    }
}
