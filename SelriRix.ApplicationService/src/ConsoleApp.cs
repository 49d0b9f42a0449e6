/*
 * Runs one controller either as a console command loop or as a Windows service, chosen by whether
 * the session is interactive.
 */
namespace SelriRix.ApplicationService
{
    using System;
    using System.ServiceProcess;
    using SelriRix.ApplicationService.Processing;

    internal class ConsoleApp
    {
        #region Private Methods

        private static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            Service1Controller service = new Service1Controller();
            if (Environment.UserInteractive)
            {
                service.Start(args);

                while (service.Active)
                {
                    // ReadLine returns null at end of input, and that null is passed to the
                    // controller unchanged.
                    service.ExecuteCommand(Console.ReadLine());
                }
                service.Stop();
            }

            else
            {
                // ServiceBase.Run hands the controller to the service control manager and blocks
                // until the service stops.
                ServiceBase.Run(service);
            }
        }
        #endregion
    }
}
