/*
 * Builds one live application server inside the test process and shares it across every test class
 * marked with the "AdminServer" collection. The constructor first fills the ApplicationStatic
 * fields the server reads. It then opens a ServiceHost for ApplicationServer, and only after that
 * creates the admin proxy, which the tests expect to be connected. The heartbeat broadcaster is
 * created but not started. WaitFor gives tests a polling wait for effects that reach the server or
 * the database asynchronously. Dispose stops the broadcaster and the proxy before aborting the
 * host.
 */
using System;
using System.ServiceModel;
using System.Threading;
using AdminClient;
using SelriRix.ApplicationService.Processing;
using SelriRix.ApplicationService.Share;
using SelriRix.Share.Central;
using Xunit;

namespace AdminClient.Tests
{
    /// <summary>
    /// An application server opened behind the licence gate, as Service1Controller does once
    /// authorised: state loaded from the PostgreSQL database (tests/run.sh), the WCF host opened with
    /// the controller's binding on the loopback address of this assembly's config, and the admin
    /// proxy connected to it.
    /// </summary>
    public sealed class AdminServerFixture : IDisposable
    {
        public readonly ServiceHost Host;
        public readonly ApplicationServiceProxy Proxy;
        public readonly HeartbeatBroadcastManager Broadcaster;
        /// <summary>
        /// The client id the tests look for in the server's client list, heartbeats and admin
        /// subscribers once the proxy is connected.
        /// </summary>
        public readonly string AdminId = "Admin_" + Environment.MachineName;

        public AdminServerFixture()
        {
            // DbAccess must be set before any of the selects below, which all go through it.
            ApplicationStatic.Configuration = SelriRix.ApplicationService.Processing.Configuration.Instance();
            ApplicationStatic.DbAccess = DAL.Instance();
            ApplicationStatic.ScheduleCache = ScheduleCache.Instance();
            ApplicationStatic.Clients = ApplicationStatic.DbAccess.Client_Select();
            ApplicationStatic.AdminClients = new Clients();
            ApplicationStatic.GroupList = ApplicationStatic.DbAccess.GroupList_Select();
            // Needs Clients and GroupList already loaded, as GroupSchedules on the next line needs
            // GroupList, so these assignments cannot be reordered.
            ApplicationStatic.GroupsClients = ApplicationStatic.DbAccess.GroupClients_Select(ApplicationStatic.Clients, ApplicationStatic.GroupList);
            ApplicationStatic.GroupSchedules = ApplicationStatic.DbAccess.GroupSchedules_Select(ApplicationStatic.GroupList);
            ApplicationStatic.ComputerList = ApplicationStatic.DbAccess.Computers_Select();
            ApplicationStatic.ScriptList = ApplicationStatic.DbAccess.Scripts_Select();
            ApplicationStatic.SettingManager = ApplicationStatic.DbAccess.SettingsManager_Select();
            ApplicationStatic.StatisticsManager = new SelriRix.ApplicationService.Processing.Statistics.StatisticsManager();
            // Only today's hourly statistics are cached, from midnight to the next midnight.
            ApplicationStatic.StatisticsManager.StatisticsCache = ApplicationStatic.DbAccess.StatsHourly_Select(DateTime.Today, DateTime.Today.AddDays(1));
            // A licence status with just a company name, which ProxyTests reads back as "Test Co"
            // through GetAuthorisationStatus.
            ApplicationStatic.AuthorisationStatus = new AuthorisationStatus { Company = "Test Co" };

            // No transport or message security, and the second argument turns reliable sessions
            // off.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None, false);
            binding.MaxConnections = ApplicationStatic.Configuration.MaxConnections;
            binding.MaxReceivedMessageSize = ApplicationStatic.Configuration.MaxReceivedMessageSize;
            // WCF requires MaxBufferSize to equal MaxReceivedMessageSize in buffered transfer
            // mode, so the same configured value is cast to int here.
            binding.MaxBufferSize = (int)ApplicationStatic.Configuration.MaxReceivedMessageSize;
            binding.MaxBufferPoolSize = ApplicationStatic.Configuration.MaxReceivedMessageSize;
            // Infinite receive and send timeouts keep an idle proxy session open for the whole
            // test run.
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            binding.SendTimeout = TimeSpan.MaxValue;
            Host = new ServiceHost(typeof(ApplicationServer));
            // ServiceHost always adds a ServiceBehaviorAttribute to the description. Turning this
            // on sends server exception details to the client inside faults, so failing calls show
            // their cause in test output.
            Host.Description.Behaviors.Find<ServiceBehaviorAttribute>().IncludeExceptionDetailInFaults = true;
            // The address is the admin client's configured ApplicationServiceUrl plus
            // "ApplicationService.rem". The proxy reads the same configuration, so both ends agree
            // on the address.
            Host.AddServiceEndpoint(typeof(IApplicationServer), binding,
                AdminClient.Configuration.Instance().ApplicationServiceUrl + "ApplicationService.rem");
            Host.Open();

            // Created only after Host.Open, so there is a listening endpoint for it to connect to.
            Proxy = ApplicationServiceProxy.Instance();
            // Not started here. BroadcastsFillHeartbeatsStatsAndSavings starts and stops it around
            // its own checks.
            Broadcaster = new HeartbeatBroadcastManager { Interval = 200 };
        }

        /// <summary>
        /// Polls the condition every 50 ms until it returns true or ms milliseconds pass. The
        /// default of 8000 allows about 160 tries. An exception from the condition counts as not
        /// yet true, so a lookup on data that has not arrived simply retries.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int ms = 8000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            while (DateTime.UtcNow < end)
            {
                try { if (condition()) return true; } catch (Exception) { }
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Stops the client side first, then aborts the host rather than closing it, so teardown
        /// does not wait on open sessions.
        /// </summary>
        public void Dispose()
        {
            Broadcaster.Stop();
            Proxy.Stop();
            Host.Abort();
        }
    }

    /// <summary>
    /// xUnit creates one AdminServerFixture for every class in the "AdminServer" collection and
    /// disposes it after the last of them. Tests in one collection do not run in parallel, so they
    /// take turns with the shared static state.
    /// </summary>
    [CollectionDefinition("AdminServer")]
    public class AdminServerCollection : ICollectionFixture<AdminServerFixture>
    {
    }
}
