/*
 * Runs one service controller either as a console loop or under the Windows service control
 * manager.
 */
using System;
using System.ServiceProcess;

namespace SelriRix.DesktopService
{
    class ConsoleApp
    {
        private static void Main(string[] args)
        {
            Processing.Service1Controller srv = new Processing.Service1Controller();
            if (Environment.UserInteractive)
            {
                srv.Start(args);
                // Each typed console line goes to the controller until it reports itself no longer
                // active.
                while (srv.Active)
                {
                    srv.ExecuteCommand(Console.ReadLine());
                }
                srv.Stop();
            }
            else
            {
                ServiceBase.Run(srv);
            }
        }
    }
}
