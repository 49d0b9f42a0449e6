/*
 * Tests the hourly and end-of-day statistics writers, and the server operations that read,
 * aggregate and delete statistics. The writer tests set the private next run time by reflection
 * and call the private timer handler directly, so a run happens at once and at a known time. The
 * hourly test follows one active client in a new group from heartbeat, through the hourly database
 * row, to the broadcast an admin receives. The end-of-day tests use fixed past days whose rows are
 * cleared before or after the test.
 */
using System;
using System.Linq;
using System.Reflection;
using SelriRix.ApplicationService.Processing;
using SelriRix.ApplicationService.Processing.Statistics;
using SelriRix.ApplicationService.Share;
using SelriRix.Messaging.Commands;
using Xunit;

namespace ApplicationService.Tests
{
    /// <summary>AS10: the hourly and end-of-day writers, and the statistics operations.</summary>
    [Collection("ApplicationStatic")]
    public class StatisticsTests
    {
        [Fact]
        public void HourlyWriterWritesAndBroadcastsActiveGroupUsage()
        {
            // One callback stands for the desktop client and the other for the admin client that
            // gets the broadcast.
            var desk = new TestCallback();
            var admin = new TestCallback();
            AppServerHost.Open();
            var deskServer = AppServerHost.Connect(desk);
            var adminServer = AppServerHost.Connect(admin);
            var writer = new HourlyWriter(new StatisticsCache());
            try
            {
                Assert.True(deskServer.ConnectDesktopService("AST-PC10", new NICList { new NIC { IPAddress = System.Net.IPAddress.Loopback, SubnetMask = System.Net.IPAddress.Loopback, MAC = "AA" } },
                    PlatformID.Unix, new Version(6, 1), "Contoso", "Box"));
                Assert.True(adminServer.ConnectDesktopService("Admin_AST10", new NICList { new NIC { IPAddress = System.Net.IPAddress.Loopback, SubnetMask = System.Net.IPAddress.Loopback, MAC = "AB" } },
                    PlatformID.Unix, new Version(6, 1), "Contoso", "Box"));
                // A heartbeat marks AST-PC10 as active, which the writer counts toward its group's
                // percent active.
                deskServer.HeartBeat("WG", "AST-PC10", "bob", DateTimeOffset.Now, 1f, 1f, false, false, DateTime.MinValue);
                adminServer.SubscribeHeartbeatBroadcast("Admin_AST10");
                // Group 910 exists only in memory and holds this one client.
                ApplicationStatic.GroupList.Add(new Group { GroupID = 910, GroupName = "Stats", ParentGroupID = 0 });
                ApplicationStatic.GroupsClients.Add(910, "AST-PC10");
                // Waits until the admin is registered and the client counts as active within 30000
                // ms, so the writer sees both.
                AppServerHost.WaitUntil(() => ApplicationStatic.AdminClients.Contains("Admin_AST10") && ApplicationStatic.Clients["AST-PC10"].IsActive(30000));

                // The writer's own timer handler, fired at the (whole-second) time it was due.
                DateTime now = DateTime.Now;
                // Whole-second time two seconds from now, because the test reads the row back
                // within one second either side of it.
                DateTime hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second).AddSeconds(2);
                typeof(HourlyWriter).GetField("_nextRunTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(writer, hour);
                // Both arguments are null, because the handler is called here rather than fired by
                // the timer.
                typeof(HourlyWriter).GetMethod("StatWriterEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(writer, new object[] { null, null });

                var stats = (HourlyStatsCommand)admin.Next(m => m.Command is HourlyStatsCommand).Command;
                // One client in group 910, so the broadcast row for 910 has ClientCount 1.
                Assert.Contains(stats.HourlyStats, s => s.GroupID == 910 && s.ClientCount == 1);
                decimal kWh = ApplicationStatic.ComputerList[ApplicationStatic.Clients["AST-PC10"].ComputerId].kWh;
                var row = DAL.Instance().StatsHourly_Select(hour.AddSeconds(-1), hour.AddSeconds(1)).StatCacheDataTable.Select("GroupID=910").Single();
                // One active client out of one gives 100 percent.
                Assert.Equal(100m, (decimal)row["PercentActive"]);
                Assert.Equal(kWh, (decimal)row["GroupKwh"]);
                // The cost is the client's kWh times 0.15; for example, a kWh of 0.2 gives a cost
                // of 0.03.
                Assert.Equal(kWh * 0.15m, (decimal)row["GroupCost"]);
                // Removes the hourly rows in that two-second window so later runs start without
                // them.
                DAL.Instance().StatsHourly_Delete(hour.AddSeconds(-1), hour.AddSeconds(1));
            }
            finally { writer.Stop(); AppServerHost.Abort(deskServer); AppServerHost.Abort(adminServer); }
        }

        [Fact]
        public void EndOfDayWriterKeepsADeletedGroupsRowsAndRunsAgain()
        {
            AppServerHost.Fill();
            DateTime day = new DateTime(2001, 3, 5);
            var cache = new StatisticsCache();
            // Group 932 is not in the group list that Fill loads, so this row belongs to a group
            // that no longer exists.
            cache.LoadStatRow(day.AddHours(9), 932, 0, 1, 1, 100m, 1, 0.3m, 0.045m, 0.3m, 0.045m); // group 932 deleted since
            cache.LoadStatRow(day.AddHours(9), 0, -1, 1, 1, 100m, 1, 0.3m, 0.045m, 0.3m, 0.045m);
            // Active is set so that the handler runs and re-arms its timer.
            var writer = new EODWriter("23:55", cache) { Active = true };
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // Puts the due time at hour 23 of the test day, so the run writes that day.
            typeof(EODWriter).GetField("_nextRunTime", flags).SetValue(writer, day.AddHours(23));
            try
            {
                // The writer's own timer handler, as the timer fires it.
                typeof(EODWriter).GetMethod("StatWriterEvent", flags).Invoke(writer, new object[] { null, null });

                // The timer is enabled again after the run, so the writer will run on the next day
                // too.
                Assert.True(((System.Timers.Timer)typeof(EODWriter).GetField("_statWriter", flags).GetValue(writer)).Enabled);
                // Two rows are written, one for each group in the cache, including the deleted
                // group 932.
                Assert.Equal(2, DAL.Instance().StatsEOD_Select(day, day.AddDays(1)).Rows.Count);
            }
            finally { writer.Stop(); DAL.Instance().StatsEOD_Delete(day, day.AddDays(1)); }
        }

        [Fact]
        public void EndOfDayStatsAreWrittenFromHourlyRowsQueriedAndDeleted()
        {
            DateTime day = new DateTime(2001, 3, 4);
            var dal = DAL.Instance();
            // Clears both tables for this day first, so only the two rows below are summed.
            dal.StatsHourly_Delete(day, day.AddDays(1));
            dal.StatsEOD_Delete(day, day.AddDays(1));
            // Two hourly rows for group 0, with 2 and 1 clients.
            dal.StatsHourly_Insert(day.AddHours(10), 0, -1, 2, 4, 50m, 2, 0.66m, 0.099m, 0.66m, 0.099m);
            dal.StatsHourly_Insert(day.AddHours(11), 0, -1, 1, 4, 25m, 1, 0.33m, 0.0495m, 0.33m, 0.0495m);
            AppServerHost.Open();
            var server = AppServerHost.Connect(new TestCallback());
            try
            {
                // Both hourly rows are read back before the end-of-day write.
                Assert.Equal(2, server.GetIntradayStats(day, day.AddDays(1)).Count(s => s.GroupID == 0));
                Assert.True(server.WriteEndOfDayStats(day));

                var eod = server.GetEODStats(day, day.AddDays(1)).Single(s => s.GroupID == 0);
                // The end-of-day row is stamped at hour 23 of the day.
                Assert.Equal(day.AddHours(23), eod.CalcTime);
                // (2 + 1) / 2 = 1.5 clients on average.
                Assert.Equal(1.5m, eod.AvgClientCount);
                // 0.66 + 0.33 = 0.99 kWh.
                Assert.Equal(0.99m, eod.GroupKwh);
                // 0.099 + 0.0495 = 0.1485.
                Assert.Equal(0.1485m, eod.GroupCost);
                // Three hours in total across the two hourly rows.
                Assert.Equal(3, eod.TotalHours);
                Assert.Equal(new[] { 1m, 0.99m, 0.1485m }, server.Benchmark_Select(day, day.AddDays(1), 0));
                // The monthly summary for group 0 carries the same kWh and cost totals.
                Assert.Contains(server.GroupSummary(), g => g.GroupID == 0 && g.Year == 2001 && g.Month == 3 && g.TotalkWh == 0.99m && g.TotalCost == 0.1485m);

                server.DeleteIntraDayStats(day, day.AddDays(1));
                server.DeleteEndOfDayStats(day, day.AddDays(1));
                // Polls until both queries return nothing, and fails the test if that does not
                // happen within the wait.
                AppServerHost.WaitUntil(() => server.GetEODStats(day, day.AddDays(1)).Count == 0 && server.GetIntradayStats(day, day.AddDays(1)).Count == 0);
            }
            finally { AppServerHost.Abort(server); }
        }
    }
}
