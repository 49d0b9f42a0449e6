/*
 * Registers the program as an automatically started Windows service running as LocalSystem,
 * pairing a process installer for the account with a service installer for its names.
 */
namespace SelriRix.DesktopService
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;

    /// <summary>
    /// The RunInstaller attribute lets installation tools discover and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            var serviceProcessInstaller = new ServiceProcessInstaller();
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            var serviceInstaller = new ServiceInstaller();
            serviceInstaller.DisplayName = "UPM Desktop Service";
            serviceInstaller.Description = "Fabrikam Utopia Power Manager. Desktop Service";
            serviceInstaller.ServiceName = "UPM Service";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            this.Installers.Add(serviceProcessInstaller);
            this.Installers.Add(serviceInstaller);
        }
    }
}
