/*
 * Registers the host process as an automatically starting Windows service under the LocalSystem
 * account when an installer tool finds this class through its RunInstaller attribute.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace SelriRix.ApplicationService
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Public Constructor for ProjectInstaller.
        /// </summary>
        public ProjectInstaller()
        {
            ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            
            //service will be run under system account
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;

            //service name
            serviceInstaller.DisplayName = "UPM Application Service";
            
            //service description
            serviceInstaller.Description = "SelriRix Utopia Power Manager. Application Service";

            // ServiceName is the key the service control manager uses, and here it equals the
            // display name.
            serviceInstaller.ServiceName = "UPM Application Service";

            //service starts automatically
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            // Both installers are needed: the process installer supplies the account, the service
            // installer the name and start mode.
            this.Installers.Add(serviceProcessInstaller);
            this.Installers.Add(serviceInstaller);
        }
    }
}
