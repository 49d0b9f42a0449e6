/*
 * Runs the admin client's ApplicationServiceProxy and AdminClientController against the fixture's
 * live server and database. It checks each effect on both sides: the server's ApplicationStatic
 * state or database tables, and the client's AdminClientStatic copies. The first test calls each
 * request method once. The second drives three broadcast paths into the client tables: heartbeats,
 * an hourly stats message and the end-of-day writer's broadcast. The third saves a group, its
 * member and a schedule through the controller. All three share one proxy and one database, so
 * data a test adds is removed in a finally block, and asynchronous effects are awaited with
 * WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using SelriRix.ApplicationService.Processing;
using SelriRix.ApplicationService.Processing.Statistics;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.WpfControls;
using Xunit;

namespace AdminClient.Tests
{
    /// <summary>
    /// AC1-AC3: the proxy, its broadcast handling and the controller against a live application server.
    /// </summary>
    [Collection("AdminServer")]
    public class ProxyTests
    {
        private readonly AdminServerFixture _server;

        /// <summary>
        /// xUnit passes in the collection's single fixture, so every test here uses the same host,
        /// proxy and broadcaster.
        /// </summary>
        public ProxyTests(AdminServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ProxyConnectsAsAdminAndEachCallIsAnswered()
        {
            ApplicationServiceProxy proxy = _server.Proxy;
            Assert.True(proxy.Connected);
            Assert.True(ApplicationStatic.Clients.Contains(_server.AdminId));
            Assert.NotNull(AdminClientStatic.EnergyConversion);
            // Heartbeats reach the server asynchronously, so the admin's own heartbeat is polled
            // for rather than expected at once.
            Assert.True(AdminServerFixture.WaitFor(() => proxy.GetActiveClientHeartbeats().Cast<Heartbeat>().Any(h => h.ClientID == _server.AdminId)), "admin heartbeat");

            Assert.Equal("Test Co", proxy.GetAuthorisationStatus().Company);
            Assert.True(proxy.GetClients().Contains(_server.AdminId));
            // Of the two ids asked for, only the connected admin is a client the server knows, so
            // one entry comes back and "nobody" is dropped.
            Assert.Equal(1, proxy.GetClients(new List<string> { _server.AdminId, "nobody" }).Count);
            // These two checks expect a schedule and a computer with id 0 in the database the
            // fixture loaded.
            Assert.Contains(proxy.GetAllSchedules(), s => s.ScheduleID == 0);
            Assert.Contains(proxy.GetComputerList(), c => c.ComputerId == 0);
            Assert.NotNull(proxy.GetScriptList());
            Assert.Equal(ApplicationStatic.SettingManager["CostPerkWh"].Value, proxy.GetSettingsManager()["CostPerkWh"].Value);

            // A day far in the past, so the statistics reads are expected to return empty tables.
            DateTime day = new DateTime(2001, 2, 3);
            Assert.Equal(0, proxy.GetIntradayStats(day, day.AddDays(1)).Rows.Count);
            Assert.Equal(0, proxy.GetEODStats(day, day.AddDays(1)).Rows.Count);
            Assert.NotNull(proxy.GetGroupSummary()); // null when the select fails
            // A benchmark over a day with no statistics reports 0 samples, and the end-of-day
            // write on that same empty day still reports success.
            proxy.Getbenchmark(day, day.AddDays(1), 0, out decimal samples, out decimal kWh, out decimal cost);
            Assert.Equal(0m, samples);
            Assert.True(proxy.WriteEndOfDayStats(day));
            proxy.DeleteIntraDayStats(day, day.AddDays(1));
            proxy.DeleteEndOfDayStats(day, day.AddDays(1));

            // Each list is saved back unchanged, and the client's AdminClientStatic copy is
            // expected to be filled afterwards.
            proxy.SaveComputerList(proxy.GetComputerList());
            Assert.NotNull(AdminClientStatic.ComputerList);
            proxy.SaveScriptList(proxy.GetScriptList());
            Assert.NotNull(AdminClientStatic.ScriptList);

            // A fresh comment on every run, so the wait below cannot be satisfied by a value left
            // by an earlier run.
            string comment = Guid.NewGuid().ToString();
            proxy.UpdateSetting(new Setting("AdminClientTest", "1", comment));
            // The null-conditional covers the moments before the new setting reaches the server's
            // SettingManager.
            Assert.True(AdminServerFixture.WaitFor(() => ApplicationStatic.SettingManager["AdminClientTest"]?.Comment == comment));

            proxy.SendMessage(new Message(new Header(_server.AdminId, _server.AdminId), new Command(RequestType.Announcement)));

            // Subscribing adds the admin id to the server's AdminClients and unsubscribing removes
            // it; both are awaited because the server updates the list asynchronously.
            proxy.SubscribeHeartbeatBroadcast();
            Assert.True(AdminServerFixture.WaitFor(() => ApplicationStatic.AdminClients.Contains(_server.AdminId)), "subscribed");
            proxy.UnsubscribeHeartbeatBroadcast();
            Assert.True(AdminServerFixture.WaitFor(() => !ApplicationStatic.AdminClients.Contains(_server.AdminId)), "unsubscribed");
        }

        [Fact]
        public void BroadcastsFillHeartbeatsStatsAndSavings()
        {
            ApplicationServiceProxy proxy = _server.Proxy;
            DateTime day = DateTime.Today.AddDays(-3), today = DateTime.Today;
            // Clears today's end-of-day rows first, so rows from an earlier failed run cannot
            // change the single-row checks below.
            DAL.Instance().StatsEOD_Delete(today, today.AddDays(1));
            AdminClientStatic.IntradayStats = proxy.GetIntradayStats(day, day.AddDays(1));
            AdminClientStatic.EodStats = proxy.GetEODStats(today, today.AddDays(1));
            // A stale row for today (group 9, 99 kWh). After the end-of-day broadcast the table
            // must hold only the single 7 kWh row, so rows of the broadcast day are replaced
            // rather than appended.
            AdminClientStatic.EodStats.ImportRow(ToRow(new EODStatItem { CalcTime = today, GroupID = 9, TotalKwh = 99 }));
            // Starts from an empty summary with the 10 kWh daily benchmark that the final kWhSaved
            // check is computed from. The named columns are added to its SavingsTable by hand.
            AdminClientStatic.SavingCache = new SavingCache(new DataTable(), 10m, 2m, 0.5m);
            foreach (string column in new[] { "Year", "Month", "TotalkWh", "TotalCost" }) AdminClientStatic.SavingCache.SavingsTable.Columns.Add(column);
            int graphs = 0;
            proxy.OnGraphStatsBroadcast += (s, e) => graphs++;
            int serverMessages = 0, secondHandler = 0, statsUpdates = 0;
            proxy.OnServerMessage += m => serverMessages++;
            proxy.OnServerMessage += m => secondHandler++; // each of several handlers gets the message
            // ClientsStatsUpdate is a delegate property, not an event, so assigning it replaces
            // any handler already set.
            proxy.ClientsStatsUpdate = (h, c) => statsUpdates++;

            // Subscribed before the broadcaster starts, so the admin is among the clients that
            // receive its heartbeats.
            proxy.SubscribeHeartbeatBroadcast();
            try
            {
                _server.Broadcaster.Start();
                Assert.True(AdminServerFixture.WaitFor(() =>
                {
                    // The list object itself is the lock, taken while scanning it for the admin's
                    // heartbeat.
                    lock (AdminClientStatic.HeartbeatList) return AdminClientStatic.HeartbeatList.Cast<Heartbeat>().Any(h => h.ClientID == _server.AdminId);
                }), "heartbeat broadcast");
                Assert.True(AdminServerFixture.WaitFor(() => serverMessages > 0 && secondHandler > 0 && statsUpdates > 0), "proxy events");
                // Stopped once heartbeats are seen. The finally stops it again in case an
                // assertion fails before this line.
                _server.Broadcaster.Stop();

                // One hourly item for group 0 at 05:00 of the earlier day with 1.5 kWh, sent to
                // all admin clients. The client must raise OnGraphStatsBroadcast once and end with
                // exactly this one row in IntradayStats.
                ApplicationStatic.SendMessageToAdminClients(new Message(new Header("APP_SERVER", "ADMIN_CLIENTS"), new HourlyStatsCommand
                {
                    HourlyStats = new List<HourlyStatItem> { new HourlyStatItem { CalcTime = day.AddHours(5), GroupID = 0, ParentGroupID = -1, TotalKwh = 1.5m } }
                }));
                Assert.True(AdminServerFixture.WaitFor(() => graphs == 1));
                Assert.Equal(1.5m, AdminClientStatic.IntradayStats.Rows.Cast<DataRow>().Single()["TotalKwh"]);

                // The end-of-day writer's broadcast: today's rows and the monthly group summary.
                DAL.Instance().StatsEOD_Insert(today.AddHours(23), 0, -1, 1, 1, 1, 100, 250m, 50m, 7m, 1m, 3);
                // Reflection calls the non-public instance method BroadcastStats directly, so only
                // the broadcast step of EODWriter runs.
                typeof(EODWriter).GetMethod("BroadcastStats", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new EODWriter(new DateTime(2001, 1, 1), new StatisticsCache()), null);
                Assert.True(AdminServerFixture.WaitFor(() => graphs == 2));
                Assert.Equal(7m, AdminClientStatic.EodStats.Rows.Cast<DataRow>().Single()["TotalKwh"]); // the day's old row replaced
                // Year and Month come from today, the month the inserted row belongs to.
                DataRow saving = AdminClientStatic.SavingCache.SavingsTable.Select("GroupID=0 AND Year=" + today.Year + " AND Month=" + today.Month).Single();
                // Benchmark days times 10 kWh minus the 250 kWh used; in a 30-day month that is
                // 300 − 250 = 50.
                Assert.Equal(DateTime.DaysInMonth(today.Year, today.Month) * 10m - 250m, saving["kWhSaved"]);
            }
            finally
            {
                // Cleanup runs even after a failed assertion: stops broadcasts, drops the
                // subscription, and deletes today's end-of-day rows, including the one inserted
                // above.
                _server.Broadcaster.Stop();
                proxy.UnsubscribeHeartbeatBroadcast();
                DAL.Instance().StatsEOD_Delete(today, today.AddDays(1));
            }
        }

        /// <summary>
        /// CollectionHelper.ConvertTo makes a one-row table from the item. The caller's ImportRow
        /// then copies that row into EodStats, whose columns it must match by name.
        /// </summary>
        private static DataRow ToRow(EODStatItem item)
        {
            DataTable table = SelriRix.Share.CollectionHelper.ConvertTo<EODStatItem>(new List<EODStatItem> { item });
            return table.Rows[0];
        }

        [Fact]
        public void ControllerSavesGroupsAndSchedulesToServerAndDatabase()
        {
            const int groupId = 7701, scheduleId = 7702;
            IApplicationServer server = _server.Proxy.GetApplicationServer();
            AdminClientController controller = new AdminClientController("test");
            AdminClientStatic.Clients = _server.Proxy.GetClients();

            ScheduleDataList schedules = _server.Proxy.GetAllSchedules();
            // Modified marks the new schedule for saving. After SaveScheduleData every schedule is
            // expected to have its flag cleared.
            schedules.Add(new ScheduleData("AC3") { ScheduleID = scheduleId, Description = "AC3", Modified = true });
            controller.SaveScheduleData(schedules);
            Assert.All(schedules, s => Assert.False(s.Modified));
            // The database write is awaited, since it may land after SaveScheduleData returns.
            Assert.True(AdminServerFixture.WaitFor(() => ApplicationStatic.DbAccess.ScheduleData_Select().ContainsKey(scheduleId)), "schedule in the database");

            // The lists are taken from the server and changed locally; setting Modified on each
            // marks it for SaveChanges to send.
            GroupList groups = server.GroupList;
            groups.Add(new Group { GroupID = groupId, GroupName = "AC3", ParentGroupID = 0, Description = "AC3" });
            groups.Modified = true;
            GroupClients groupClients = server.GroupClients;
            groupClients.Add(groupId, _server.AdminId);
            groupClients.Modified = true;
            GroupSchedules groupSchedules = server.GroupSchedules;
            groupSchedules.Add(groupId, scheduleId);
            groupSchedules.Modified = true;
            try
            {
                // An empty Clients and an empty id list are passed, so the save carries only the
                // group, membership and schedule changes.
                controller.SaveChanges(groups, groupClients, groupSchedules, new Clients(), new List<string>());
                Assert.False(groups.Modified || groupClients.Modified || groupSchedules.Modified);
                // The controller keeps the very GroupList instance it was given as the client's
                // copy.
                Assert.Same(groups, AdminClientStatic.GroupList);
                Assert.True(AdminServerFixture.WaitFor(() => ApplicationStatic.GroupList[groupId] != null), "group on the server");
                Assert.True(AdminServerFixture.WaitFor(() => ApplicationStatic.DbAccess.GroupList_Select()[groupId]?.GroupName == "AC3"), "group in the database");
                Assert.True(AdminServerFixture.WaitFor(() => ApplicationStatic.GroupsClients.GetClients(groupId).Contains(_server.AdminId)), "group member on the server");
                Assert.True(AdminServerFixture.WaitFor(() => ApplicationStatic.GroupSchedules.GetSchedules(groupId).Contains(scheduleId)), "group schedule on the server");
            }
            finally
            {
                // Fresh copies are read from the server so that only the test's group, its member
                // and its schedule link are removed, each flagged Modified before saving.
                groups = server.GroupList;
                groups.Remove(groups.GetGroups(new List<int> { groupId }));
                groups.Modified = true;
                groupClients = server.GroupClients;
                groupClients.Remove(groupId);
                groupClients.Modified = true;
                groupSchedules = server.GroupSchedules;
                groupSchedules.Remove(groupId, scheduleId);
                groupSchedules.Modified = true;
                controller.SaveChanges(groups, groupClients, groupSchedules, new Clients(), new List<string>());
                // The schedule is removed last, after the group no longer links to it, by saving
                // the server's list without it.
                schedules = _server.Proxy.GetAllSchedules();
                schedules.RemoveAll(s => s.ScheduleID == scheduleId);
                controller.SaveScheduleData(schedules);
            }
        }
    }
}
