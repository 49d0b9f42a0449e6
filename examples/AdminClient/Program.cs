/*
 * Main starts an application server inside this process and then talks to it through the admin
 * client's proxy singleton, so it acts as both server and client. OpenApplicationServer must fill
 * every ApplicationStatic field before it opens the host, because the served ApplicationServer
 * reads that shared static state. Main then reads clients, settings and computers through the
 * proxy. It adds one schedule and saves the whole list through the controller, then reads the list
 * back from the server. Whatever happens in between, the host is aborted in the finally block.
 */
using System;
using System.Linq;
using System.ServiceModel;
using AdminClient;
using SelriRix.ApplicationService.Processing;
using SelriRix.ApplicationService.Share;
using SelriRix.Scheduler;
using SelriRix.Share.Central;

namespace AdminClientExample
{
    /// <summary>
    /// Connects the admin client to an application server, prints its clients, settings and
    /// computers, and saves a schedule through AdminClientController.
    /// The server is opened in this process behind the licence gate (which always refuses here), as
    /// Service1Controller does once authorised: its state is loaded from the database and its WCF
    /// host opened on the loopback address of the admin client's configuration.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // The endpoint address is the admin client's ApplicationServiceUrl with
            // "ApplicationService.rem" appended. If opening throws, no host exists yet, so the
            // try/finally below is never entered.
            ServiceHost host = OpenApplicationServer(AdminClient.Configuration.Instance().ApplicationServiceUrl + "ApplicationService.rem");
            try
            {
                ApplicationServiceProxy proxy = ApplicationServiceProxy.Instance();
                Console.WriteLine("Connected: {0}", proxy.Connected);

                Console.WriteLine("Clients:");
                foreach (Client client in proxy.GetClients())
                {
                    Console.WriteLine("  {0}", client.ClientID);
                }

                Console.WriteLine("Settings:");
                foreach (string key in new[] { "HeartbeatInterval", "LogHeartBeat", "CostPerkWh", "ProcessEmails" })
                {
                    // The ?. operator makes a null entry for a key print an empty value instead of
                    // throwing.
                    Console.WriteLine("  {0} = {1}", key, proxy.GetSettingsManager()[key]?.Value);
                }

                Console.WriteLine("Computers:");
                foreach (Computer computer in proxy.GetComputerList())
                {
                    Console.WriteLine("  {0} {1} {2} kWh", computer.ComputerId, computer.Description, computer.kWh);
                }

                ScheduleDataList schedules = proxy.GetAllSchedules();
                // The new ID is one more than the largest existing one: for example, IDs 3 and 7
                // give 8.
                ScheduleData schedule = new ScheduleData
                {
                    ScheduleID = schedules.Max(s => s.ScheduleID) + 1,
                    Name = "Example schedule",
                    Description = "Saved by the AdminClient example",
                    Modified = true
                };
                schedules.Add(schedule);
                // The whole list, existing schedules included, goes to SaveScheduleData. The
                // server is then queried again, so the printout shows what was actually stored,
                // not the local list.
                new AdminClientController("example").SaveScheduleData(schedules);
                Console.WriteLine("Saved schedule {0}; schedules on the server:", schedule.ScheduleID);
                foreach (ScheduleData saved in proxy.GetAllSchedules())
                {
                    Console.WriteLine("  {0} {1}", saved.ScheduleID, saved.Name);
                }

                // The proxy is stopped before returning. The finally still aborts the host on this
                // path and on any exception.
                proxy.Stop();
                return 0;
            }
            finally
            {
                // Abort closes the host at once, without waiting for open sessions to end, as
                // Close would.
                host.Abort();
            }
        }

        private static ServiceHost OpenApplicationServer(string url)
        {
            // The order matters. DbAccess must be set before any select. GroupClients_Select needs
            // the Clients and GroupList loaded just before it, and GroupSchedules_Select needs
            // GroupList.
            ApplicationStatic.Configuration = SelriRix.ApplicationService.Processing.Configuration.Instance();
            ApplicationStatic.DbAccess = DAL.Instance();
            ApplicationStatic.ScheduleCache = ScheduleCache.Instance();
            ApplicationStatic.Clients = ApplicationStatic.DbAccess.Client_Select();
            // Admin clients start as an empty collection; they are not loaded from the database.
            ApplicationStatic.AdminClients = new Clients();
            ApplicationStatic.GroupList = ApplicationStatic.DbAccess.GroupList_Select();
            ApplicationStatic.GroupsClients = ApplicationStatic.DbAccess.GroupClients_Select(ApplicationStatic.Clients, ApplicationStatic.GroupList);
            ApplicationStatic.GroupSchedules = ApplicationStatic.DbAccess.GroupSchedules_Select(ApplicationStatic.GroupList);
            ApplicationStatic.ComputerList = ApplicationStatic.DbAccess.Computers_Select();
            ApplicationStatic.ScriptList = ApplicationStatic.DbAccess.Scripts_Select();
            ApplicationStatic.SettingManager = ApplicationStatic.DbAccess.SettingsManager_Select();
            ApplicationStatic.AuthorisationStatus = new AuthorisationStatus();

            // The binding Service1Controller.InitialiseWCF builds.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None, false);
            // NetTcpBinding defaults to buffered transfer, where WCF requires MaxBufferSize to
            // equal MaxReceivedMessageSize. That is why the same configured value is used three
            // times. The int cast keeps them equal only while the value fits in Int32.
            binding.MaxConnections = ApplicationStatic.Configuration.MaxConnections;
            binding.MaxReceivedMessageSize = ApplicationStatic.Configuration.MaxReceivedMessageSize;
            binding.MaxBufferSize = (int)ApplicationStatic.Configuration.MaxReceivedMessageSize;
            binding.MaxBufferPoolSize = ApplicationStatic.Configuration.MaxReceivedMessageSize;
            // Infinite timeouts mean idle sessions are never closed on the server side, and sends
            // never time out.
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            binding.SendTimeout = TimeSpan.MaxValue;

            ServiceHost host = new ServiceHost(typeof(ApplicationServer));
            // IncludeExceptionDetailInFaults sends server exception details back to the client in
            // faults. Raising MaxItemsInObjectGraph lets large lists be serialized.
            ServiceBehaviorAttribute behaviour = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            behaviour.IncludeExceptionDetailInFaults = true;
            behaviour.MaxItemsInObjectGraph = Int32.MaxValue;
            // The endpoint and the behaviour settings must be in place before Open, since a WCF
            // host's description cannot be changed once it is opened.
            host.AddServiceEndpoint(typeof(IApplicationServer), binding, url);
            host.Open();
            Console.WriteLine("Application server opened at {0}", url);
            return host;
        }
    }
}
