/*
 * Provides the process installer that AssemblyInstaller finds through RunInstaller(true); it makes
 * the service run as LocalSystem, which needs no user name or password.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using MAMPCore;
using MAMPNGINX;
using MAMPCore.Settings;
using MAMPCore.Utility;

namespace MAMPNGINX
{
    [RunInstaller(true)]
    public sealed class ProjectInstallerProcess : ServiceProcessInstaller
    {
        public ProjectInstallerProcess()
        {
            Console.WriteLine("Init ProjectInstallerProcess...");
            this.Account = ServiceAccount.LocalSystem;
            this.Username = null;
            this.Password = null;
        }
    }
}
