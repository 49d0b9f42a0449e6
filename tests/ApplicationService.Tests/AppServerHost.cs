using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.ServiceModel;
using Npgsql;
using SelriRix.ApplicationService.Processing;
using SelriRix.ApplicationService.Processing.Statistics;
using SelriRix.ApplicationService.Share;
using SelriRix.Messaging;
using SelriRix.Share.Central;

namespace ApplicationService.Tests
{
    /// <summary>
    /// Behind the licence gate: fills ApplicationStatic from the database the way
    /// Service1Controller.InitialiseApplicationStatic does, and opens the WCF host through the
    /// controller's own InitialiseWCF (its binding) on a loopback port. The central licence
    /// stand-in always refuses, so the tests begin behind the gate.
    /// Each Open starts a fresh host on the next port: Mono's net.tcp listener keeps the channels of
    /// aborted clients and silently drops a new connection from a client port one of them used
    /// (loopback ports are reused at once), after which it waits forever for the next client's
    /// preamble. A listener per test has no such stale channels.
    /// </summary>
    internal static class AppServerHost
    {
        private static int _port = 18460;
        public static string Url { get; private set; }
        private static ServiceHost _host;

        public static void Fill()
        {
            var dal = DAL.Instance();
            ApplicationStatic.Configuration = Configuration.Instance();
            ApplicationStatic.DbAccess = dal;
            ApplicationStatic.ScheduleCache = ScheduleCache.Instance();
            ApplicationStatic.Clients = dal.Client_Select();
            ApplicationStatic.AdminClients = new Clients();
            ApplicationStatic.GroupList = dal.GroupList_Select();
            ApplicationStatic.GroupsClients = dal.GroupClients_Select(ApplicationStatic.Clients, ApplicationStatic.GroupList);
            ApplicationStatic.GroupSchedules = dal.GroupSchedules_Select(ApplicationStatic.GroupList);
            ApplicationStatic.ComputerList = dal.Computers_Select();
            ApplicationStatic.ScriptList = dal.Scripts_Select();
            ApplicationStatic.SettingManager = dal.SettingsManager_Select();
            ApplicationStatic.StatisticsManager = new StatisticsManager();
            ApplicationStatic.StatisticsManager.StatisticsCache = dal.StatsHourly_Select(DateTime.Today, DateTime.Today.AddDays(1));
            ApplicationStatic.HeartbeatBroadcastManager = new HeartbeatBroadcastManager();
            ApplicationStatic.AuthorisationStatus = new AuthorisationStatus { Authorised = true, Company = "Test", LicensedClients = 100 };
        }

        /// <summary>Fills ApplicationStatic and opens a fresh host, aborting the previous one.</summary>
        public static void Open()
        {
            Fill();
            if (_host != null) _host.Abort();
            Url = "net.tcp://127.0.0.1:" + _port++ + "/ApplicationService.rem";
            ApplicationStatic.Configuration.ApplicationServiceURL = Url;
            var controller = new Service1Controller();
            typeof(Service1Controller).GetMethod("InitialiseWCF", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(controller, null);
            _host = (ServiceHost)typeof(Service1Controller).GetField("_svh", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
        }

        public static IApplicationServer Connect(TestCallback callback)
        {
            var binding = new NetTcpBinding(SecurityMode.None, false) { MaxReceivedMessageSize = 67108864 };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            var factory = new DuplexChannelFactory<IApplicationServer>(new InstanceContext(callback), binding, Url);
            return factory.CreateChannel();
        }

        public static void Abort(object channel) => ((ICommunicationObject)channel).Abort();

        public static void Sql(string sql, params object[] args)
        {
            using (var conn = new NpgsqlConnection(Configuration.Instance().ConnectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("p" + i, args[i]);
                cmd.ExecuteNonQuery();
            }
        }

        public static void WaitUntil(Func<bool> condition, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!condition() && DateTime.Now < end) System.Threading.Thread.Sleep(20);
            Xunit.Assert.True(condition(), "condition not met in time");
        }
    }

    /// <summary>The desktop-service or admin side of the duplex channel: records every message.</summary>
    public class TestCallback : IApplicationServerCallback
    {
        public readonly BlockingCollection<Message> Messages = new BlockingCollection<Message>();

        public void Message(Message message) => Messages.Add(message);

        public Message Next(Func<Message, bool> match, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            Message m;
            while (Messages.TryTake(out m, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
                if (match(m)) return m;
            return null;
        }
    }
}
