/*
 * The tests drive the application server's WCF operations over duplex channels from AppServerHost,
 * then check the in-memory state in ApplicationStatic, the rows read back through DAL and the
 * callbacks each TestCallback records. A test first deletes rows under its own fixed ids, so a
 * rerun starts from the same state. Its first Desktop call opens a fresh host and later ones join
 * that host, and every channel is aborted in a finally block. Callback messages are awaited with
 * TestCallback.Next and shared state is polled with WaitUntil. The "ApplicationStatic" collection
 * stops xUnit from running these tests in parallel with other tests that share that static state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SelriRix.ApplicationService.Processing;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Share.Scripts;
using Xunit;

namespace ApplicationService.Tests
{
    /// <summary>
    /// AS3-AS12: the WCF operations of ApplicationServer through its own host, behind the licence
    /// gate, with duplex clients that receive the callbacks. Each test uses its own ids.
    /// </summary>
    [Collection("ApplicationStatic")]
    public class ApplicationServerTests
    {
        private static NICList Nics(string ip) => new NICList
        {
            new NIC { IPAddress = IPAddress.Parse(ip), SubnetMask = IPAddress.Parse("255.0.0.0"), MAC = "0011223344AA", Type = "Ethernet" }
        };

        /// <summary>Removes the test's rows, opens the host and connects a desktop service.</summary>
        private static IApplicationServer Desktop(string id, TestCallback cb, bool first = true)
        {
            // AppServerHost.Sql binds args[0] as p0, so @p0 is the client id in both statements.
            // Only a call with first=true opens a new host; a second client in the same test
            // passes false and connects to the current Url, so both share one server. Connecting
            // must return true, and the two description strings are joined with a space into the
            // Computer description.
            AppServerHost.Sql("DELETE FROM clients WHERE clientid = @p0; DELETE FROM groupclients WHERE clientid = @p0", id);
            if (first) AppServerHost.Open();
            var server = AppServerHost.Connect(cb);
            Assert.True(server.ConnectDesktopService(id, Nics("127.0.0.1"), PlatformID.Unix, new Version(6, 1), "Contoso", "Box " + id));
            return server;
        }

        /// <summary>
        /// Sends a heartbeat with fixed values, so heartbeats from different tests differ only in
        /// the client id.
        /// </summary>
        private static void Beat(IApplicationServer server, string id) =>
            server.HeartBeat("WORKGROUP", id, "alice", DateTimeOffset.Now, 12.5f, 2048f, false, false, DateTime.MinValue);

        [Fact]
        public void DesktopServiceConnectsBeatsPingsAndDisconnects()
        {
            var cb = new TestCallback();
            var server = Desktop("AST-PC3", cb);
            try
            {
                // Connecting alone creates the Clients entry, its Computer and the database row,
                // before any heartbeat is sent.
                Client client = ApplicationStatic.Clients["AST-PC3"];
                Assert.Equal("127.0.0.1", client.ActiveNIC.IPAddress.ToString());
                Computer computer = ApplicationStatic.ComputerList[client.ComputerId];
                Assert.Equal("Contoso Box AST-PC3", computer.Description);
                Assert.Contains(DAL.Instance().Client_Select(), c => c.ClientID == "AST-PC3" && c.ComputerId == computer.ComputerId);

                Beat(server, "AST-PC3");
                // The heartbeat is polled for (up to 5000 ms) instead of asserted once.
                AppServerHost.WaitUntil(() => HeartbeatManager.Instance().AllHeartbeats["AST-PC3"] != null);
                Assert.True(client.IsActive(30000));
                // Ping returns the server's clock, so a one-minute window on either side is enough
                // to show it is a current time.
                Assert.InRange(server.Ping(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

                server.DisconnectDesktopService("AST-PC3");
                // Disconnecting is observed through the client's Callback becoming null; the
                // Client object itself is still the one read at the start.
                AppServerHost.WaitUntil(() => client.Callback == null);
            }
            finally { AppServerHost.Abort(server); }
        }

        [Fact]
        public void AdminSubscribesAndReceivesBroadcasts()
        {
            var desk = new TestCallback();
            var admin = new TestCallback();
            var deskServer = Desktop("AST-PC4", desk);
            // The admin is connected as another desktop service on the same host, then subscribes
            // under the same id, which moves it into AdminClients.
            var adminServer = Desktop("Admin_AST4", admin, false);
            try
            {
                Beat(deskServer, "AST-PC4");
                Beat(adminServer, "Admin_AST4");
                adminServer.SubscribeHeartbeatBroadcast("Admin_AST4");
                AppServerHost.WaitUntil(() => ApplicationStatic.AdminClients.Contains("Admin_AST4"));
                Assert.Contains("Admin_AST4", adminServer.GetActiveAdminClientNames());
                Assert.True(adminServer.GetAuthorisationStatus().Authorised);
                Assert.Contains(adminServer.GetActiveClientHeartbeats(), h => h.ClientID == "AST-PC4");

                var hb = ApplicationStatic.HeartbeatBroadcastManager;
                // A 100 ms interval makes broadcasts arrive well within Next's 5000 ms wait. Stop
                // runs in finally so the timer does not keep sending into later tests.
                hb.Interval = 100;
                hb.Start();
                try
                {
                    // Next discards non-matching messages while it waits, so the StatisticsCommand
                    // has to arrive after the broadcast it follows.
                    var broadcast = admin.Next(m => m.Command is HeartbeatBroadcastCommand);
                    Assert.NotNull(broadcast);
                    Assert.Contains(((HeartbeatBroadcastCommand)broadcast.Command).HeartbeatList, h => h.ClientID == "AST-PC4");
                    var stats = admin.Next(m => m.Command is StatisticsCommand);
                    Assert.True(((StatisticsCommand)stats.Command).ActiveClientCount >= 1);
                }
                finally { hb.Stop(); }

                adminServer.UnsubscribeHeartbeatBroadcast("Admin_AST4");
                AppServerHost.WaitUntil(() => !ApplicationStatic.AdminClients.Contains("Admin_AST4"));
            }
            finally { AppServerHost.Abort(deskServer); AppServerHost.Abort(adminServer); }
        }

        [Fact]
        public void SaveChangesStoresGroupsAndTellsMembersToRefreshSchedules()
        {
            // Clears group 905 from all three tables so an earlier run's rows cannot satisfy the
            // asserts.
            AppServerHost.Sql("DELETE FROM groups WHERE groupid = 905; DELETE FROM groupclients WHERE groupid = 905; DELETE FROM groupschedules WHERE groupid = 905");
            var cb = new TestCallback();
            var server = Desktop("AST-PC5", cb);
            try
            {
                // Each list is fetched from the server, extended, flagged Modified and handed back
                // in one SaveChanges call with an empty Clients list and no clients to delete.
                GroupList groups = server.GroupList;
                groups.Add(new Group { GroupID = 905, GroupName = "Lab", ParentGroupID = 0, Description = "test", GenerateStatistics = true });
                groups.Modified = true;
                GroupClients members = server.GroupClients;
                members.Add(905, "AST-PC5");
                members.Modified = true;
                GroupSchedules schedules = server.GroupSchedules;
                schedules.Add(905, 0);
                schedules.Modified = true;

                server.SaveChanges(groups, members, schedules, new Clients(), new List<string>(), true);

                // Saving a group the client belongs to sends that member a ScheduleUpdate
                // addressed to it alone.
                var refresh = cb.Next(m => m.Command.Request == RequestType.ScheduleUpdate);
                Assert.NotNull(refresh);
                Assert.Equal("AST-PC5", refresh.Header.To);
                Assert.Equal("Lab", DAL.Instance().GroupList_Select()[905].GroupName);
                Assert.Contains("AST-PC5", DAL.Instance().GroupClients_Select(ApplicationStatic.Clients, ApplicationStatic.GroupList).GetClients(905));
                Assert.Contains(0, DAL.Instance().GroupSchedules_Select(ApplicationStatic.GroupList).GetSchedules(905));
                Assert.Contains(905, server.GetGroupsForClient("AST-PC5"));
                Assert.Contains(server.GetClientsInGroups(new List<int> { 905 }), c => c.ClientID == "AST-PC5");
                Assert.True(server.Clients.Contains("AST-PC5"));

                // An empty group list removes the client from 905, which leaves that group with no
                // members. The check below adds ?? because GetClients can then return null, and a
                // second ScheduleUpdate is expected.
                server.UpdateGroupMembership("AST-PC5", new List<int>());
                Assert.DoesNotContain(905, server.GetGroupsForClient("AST-PC5"));
                Assert.DoesNotContain("AST-PC5", DAL.Instance().GroupClients_Select(ApplicationStatic.Clients, ApplicationStatic.GroupList).GetClients(905) ?? new List<string>());
                Assert.NotNull(cb.Next(m => m.Command.Request == RequestType.ScheduleUpdate));
            }
            finally { AppServerHost.Abort(server); }
        }

        [Fact]
        public void SchedulesAreSavedAndServedToTheirClients()
        {
            AppServerHost.Sql("DELETE FROM scheduledata WHERE scheduleid = 906; DELETE FROM groups WHERE groupid = 906; DELETE FROM groupschedules WHERE groupid = 906");
            var cb = new TestCallback();
            var server = Desktop("AST-PC6", cb);
            try
            {
                // Drops schedule 906 from the cache, then wires group 906, its member and its
                // schedule in memory only; the database holds just the schedule after
                // SaveScheduleData.
                ApplicationStatic.ScheduleCache.RemoveSchedule(new ScheduleData { ScheduleID = 906 });
                ApplicationStatic.GroupList.Add(new Group { GroupID = 906, GroupName = "G6", ParentGroupID = 0 });
                ApplicationStatic.GroupsClients.Add(906, "AST-PC6");
                ApplicationStatic.GroupSchedules.Add(906, 906);

                ScheduleDataList all = server.GetAllSchedules();
                // The new schedule is appended to the full list the server returned, so the save
                // passes every existing schedule together with the new one.
                all.Add(new ScheduleData("Nightly") { ScheduleID = 906, Description = "off at night" });
                server.SaveScheduleData(all, true);

                Assert.NotNull(cb.Next(m => m.Command.Request == RequestType.ScheduleUpdate));
                Assert.Contains(server.GetAllSchedules(), s => s.ScheduleID == 906 && s.Name == "Nightly");
                Assert.Equal("Nightly", DAL.Instance().ScheduleData_Select()[906].Name);
                bool isPrimary;
                // Schedule 906 reaches the client through its group, and isPrimary comes back
                // false for that case.
                Assert.Contains(server.GetClientSchedules("AST-PC6", out isPrimary), s => s.ScheduleID == 906);
                Assert.False(isPrimary);
            }
            finally { AppServerHost.Abort(server); }
        }

        [Fact]
        public void ComputersAndScriptsAreSaved()
        {
            AppServerHost.Sql("DELETE FROM computers WHERE computerid = 907; DELETE FROM scripts WHERE scriptid = 907");
            var cb = new TestCallback();
            var server = Desktop("AST-PC7", cb);
            try
            {
                ComputerList computers = server.GetComputerList();
                // Computer 907 is added with a kWh of 0.05m, a decimal, so the read-back compares
                // exactly.
                computers.Add(907, "Laptop", 0.05m);
                server.SaveComputerList(computers);
                // Saves are checked by polling the database rather than asserting straight after
                // the call.
                AppServerHost.WaitUntil(() => DAL.Instance().Computers_Select().Any(c => c.ComputerId == 907));
                Assert.Equal(0.05m, server.GetComputerList()[907].kWh);

                ScriptList scripts = server.GetScriptList();
                scripts.Add(907, "Hello", "says hello", "echo hello", DateTime.Now, 1);
                server.SaveScriptList(scripts);
                AppServerHost.WaitUntil(() => DAL.Instance().Scripts_Select().Any(s => s.ScriptID == 907 && s.ScriptString == "echo hello"));
                Assert.Contains(server.GetScriptList(), s => s.ScriptID == 907);

                computers = server.GetComputerList();
                // Removing the entry from the full list and saving it again deletes the row, which
                // the last wait confirms.
                computers.Remove(907);
                server.SaveComputerList(computers);
                AppServerHost.WaitUntil(() => !DAL.Instance().Computers_Select().Any(c => c.ComputerId == 907));
            }
            finally { AppServerHost.Abort(server); }
        }

        [Fact]
        public void SettingsAreReadAndUpdatedWithSideEffects()
        {
            var cb = new TestCallback();
            var server = Desktop("AST-PC9", cb);
            try
            {
                SettingManager settings = server.GetSettingsManager();
                // Reads the stored HeartbeatInterval; the value 30000 matches the interval used by
                // the e-mail tests.
                Assert.Equal("30000", settings["HeartbeatInterval"].Value);

                // Sets the field to 1 first, so reading 100 afterwards shows that UpdateSetting
                // applied the new value as well as storing it.
                ApplicationStatic.HeartbeatBroadcastManager.HeartbeatsPerBroadcast = 1;
                server.UpdateSetting(new Setting("HeartbeatsPerBroadcast", "100", "per packet"));
                Assert.Equal(100, ApplicationStatic.HeartbeatBroadcastManager.HeartbeatsPerBroadcast);
                Assert.Equal("per packet", DAL.Instance().SettingsManager_Select()["HeartbeatsPerBroadcast"].Comment);

                server.UpdateSetting(new Setting("LogHeartBeat", "true", ""));
                Assert.True(ApplicationStatic.LogHeartBeats);
                // Switches the flag back off, leaving LogHeartBeats false for later tests, and
                // checks the stored value.
                server.UpdateSetting(new Setting("LogHeartBeat", "false", ""));
                Assert.Equal("false", DAL.Instance().SettingsManager_Select()["LogHeartBeat"].Value);
            }
            finally { AppServerHost.Abort(server); }
        }

        [Fact]
        public void MessagesAreRelayedToOneAllOrAGroup()
        {
            AppServerHost.Sql("DELETE FROM groupclients WHERE groupid = 911");
            var one = new TestCallback();
            var two = new TestCallback();
            var s1 = Desktop("AST-PC11a", one);
            var s2 = Desktop("AST-PC11b", two, false);
            try
            {
                // Group 911 lives only in memory. The member with no Clients entry checks that a
                // group send passes over an unknown id and still reaches AST-PC11b.
                ApplicationStatic.GroupsClients.Add(911, "AST-PC11-unknown"); // a member with no client entry
                ApplicationStatic.GroupsClients.Add(911, "AST-PC11b");
                s1.SendMessage(new Message(new Header("Admin", "AST-PC11a"), new Command(RequestType.Chat)));
                Assert.NotNull(one.Next(m => m.Command.Request == RequestType.Chat));

                // To "*" sends to every connected client, so both callbacks receive the command.
                s1.SendMessage(new Message(new Header("Admin", "*"), new Command(RequestType.RefreshScripts)));
                Assert.NotNull(one.Next(m => m.Command.Request == RequestType.RefreshScripts));
                Assert.NotNull(two.Next(m => m.Command.Request == RequestType.RefreshScripts));

                // With To null and GroupId 911 the message goes only to group members. The 500 ms
                // wait shows that client one, outside the group, gets nothing.
                s1.SendMessage(new Message(new Header("Admin", null) { GroupId = 911 }, new Command(RequestType.RefreshSettings)));
                Assert.NotNull(two.Next(m => m.Command.Request == RequestType.RefreshSettings));
                Assert.Null(one.Next(m => m.Command.Request == RequestType.RefreshSettings, 500));
            }
            finally { AppServerHost.Abort(s1); AppServerHost.Abort(s2); }
        }

        /// <summary>An open admin callback channel whose sends time out, or are counted.</summary>
        private class AdminChannel : System.ServiceModel.Channels.CommunicationObject, IApplicationServerCallback
        {
            /// <summary>
            /// Stands in for an admin callback channel: the constructor calls Open, so the object
            /// is in the Opened state. Message throws TimeoutException or counts the message in
            /// Received. The overrides do nothing with zero timeouts, so opening completes at once.
            /// </summary>
            private readonly bool _timesOut;
            public int Received;
            public AdminChannel(bool timesOut) { _timesOut = timesOut; Open(); }
            public void Message(Message message) { if (_timesOut) throw new TimeoutException(); Received++; }
            protected override TimeSpan DefaultCloseTimeout => TimeSpan.Zero;
            protected override TimeSpan DefaultOpenTimeout => TimeSpan.Zero;
            protected override void OnAbort() { }
            protected override void OnClose(TimeSpan timeout) { }
            protected override void OnOpen(TimeSpan timeout) { }
            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) => null;
            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => null;
            protected override void OnEndClose(IAsyncResult result) { }
            protected override void OnEndOpen(IAsyncResult result) { }
        }

        [Fact]
        public void AdminBroadcastGoesOnPastACallbackThatTimesOut()
        {
            // Runs without any host: AdminClients is replaced by two in-process channels, and
            // SendMessageToAdminClients is called directly.
            var slow = new AdminChannel(true);
            var ok = new AdminChannel(false);
            ApplicationStatic.AdminClients = new Clients();
            ApplicationStatic.AdminClients.AddClientOnly(new Client("Admin_Slow", slow, PlatformID.Unix, new Version(6, 1), 0, false));
            ApplicationStatic.AdminClients.AddClientOnly(new Client("Admin_Ok", ok, PlatformID.Unix, new Version(6, 1), 0, false));

            ApplicationStatic.SendMessageToAdminClients(new Message(new Header("APP_SERVER", "ADMIN_CLIENTS"), new Command(RequestType.Chat)));

            // The timeout on the first channel does not stop the send; the second channel still
            // receives one message, and only the channel that timed out is dropped from
            // AdminClients.
            Assert.Equal(1, ok.Received);
            Assert.False(ApplicationStatic.AdminClients.Contains("Admin_Slow"));
            Assert.True(ApplicationStatic.AdminClients.Contains("Admin_Ok"));
        }

        [Fact]
        public void DeletedClientLeavesItsGroupsSoGroupMessagesReachTheOthers()
        {
            var gone = new TestCallback();
            var kept = new TestCallback();
            var s1 = Desktop("AST-PC13a", gone);
            var s2 = Desktop("AST-PC13b", kept, false);
            try
            {
                // Both clients join group 913 through the server. SaveChanges then gets empty
                // membership and schedule objects and lists AST-PC13a as a client to delete.
                s1.UpdateGroupMembership("AST-PC13a", new List<int> { 913 });
                s1.UpdateGroupMembership("AST-PC13b", new List<int> { 913 });
                s2.SaveChanges(s2.GroupList, new GroupClients(), new GroupSchedules(), new Clients(), new List<string> { "AST-PC13a" }, true);

                // The group message still reaches the remaining member, and the database holds no
                // groups for the deleted client.
                s2.SendMessage(new Message(new Header("Admin", null) { GroupId = 913 }, new Command(RequestType.RefreshSettings)));
                Assert.NotNull(kept.Next(m => m.Command.Request == RequestType.RefreshSettings));
                Assert.Empty(DAL.Instance().GroupClients_Select(null, null).GetGroups("AST-PC13a"));
            }
            finally { AppServerHost.Abort(s1); AppServerHost.Abort(s2); }
        }

        [Fact]
        public void ConfigurationIsReturned()
        {
            var server = Desktop("AST-PC12", new TestCallback());
            try
            {
                // The configuration is returned as XML; the asserts check two plain values and the
                // absence of the connection string and the account password.
                string xml = server.GetConfiguration();
                Assert.Contains("<RemotingPort>18451</RemotingPort>", xml);
                Assert.Contains("<SelriRixAccount>selririx</SelriRixAccount>", xml);
                Assert.DoesNotContain("ConnectionString", xml); // no secrets in the reply
                Assert.DoesNotContain("SelriRixPassword", xml);
            }
            finally { AppServerHost.Abort(server); }
        }
    }
}
