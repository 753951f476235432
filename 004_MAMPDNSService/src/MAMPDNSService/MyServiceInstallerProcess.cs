using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;

namespace MAMPDNSService
{
    /// <summary>
    /// Paired with MyServiceInstaller. AssemblyInstaller picks up both through RunInstaller(true).
    /// </summary>
    [RunInstaller(true)]
    public sealed class MyServiceInstallerProcess : ServiceProcessInstaller
    {
        public MyServiceInstallerProcess()
        {
            // Here you can set properties on serviceProcessInstaller or register event handlers
            this.Account = ServiceAccount.NetworkService;
            // A built-in account needs no credentials, so both stay null.
            this.Username = null;
            this.Password = null;
        }
    }
}
