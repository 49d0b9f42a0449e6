/*
 * Exercises StatCache and SavingCache directly on hand-built DataTables, with no server or
 * fixture, so every expected number can be traced by hand. Groups builds a four-group tree: 0 at
 * the top, 1 and 2 under it, and 3 under 2. Stats builds a statistics table in the column layout
 * InitalizeCache reads. In both tests the 0.5 argument acts as the CO2 factor per kWh: 4 kWh gives
 * CO2 2, and 30 kWh saved gives 15.
 */
using System;
using System.Data;
using SelriRix.ApplicationService.Share;
using SelriRix.WpfControls;
using Xunit;

namespace AdminClient.Tests
{
    /// <summary>
    /// AC5: the Dashboard's caches on tables given to them (no WPF type is loaded).
    /// </summary>
    public class CacheTests
    {
        /// <summary>
        /// Group 3 has no statistics row in the test below, so only groups 1 and 2 appear at the
        /// level under group 0.
        /// </summary>
        private static GroupList Groups()
        {
            GroupList groups = new GroupList();
            groups.Add(new Group { GroupID = 0, GroupName = "Root", ParentGroupID = -1 });
            groups.Add(new Group { GroupID = 1, GroupName = "Office", ParentGroupID = 0 });
            groups.Add(new Group { GroupID = 2, GroupName = "Lab", ParentGroupID = 0 });
            groups.Add(new Group { GroupID = 3, GroupName = "Lab A", ParentGroupID = 2 });
            return groups;
        }

        /// <summary>
        /// Each row array must follow the column order added here: GroupID, ParentGroupID,
        /// CalcTime, clients, kWh, cost.
        /// </summary>
        private static DataTable Stats(params object[][] rows)
        {
            DataTable stats = new DataTable();
            stats.Columns.Add("GroupID", typeof(int));
            stats.Columns.Add("ParentGroupID", typeof(int));
            stats.Columns.Add("CalcTime", typeof(DateTime));
            stats.Columns.Add("TotalClientCount", typeof(int));
            stats.Columns.Add("TotalKwh", typeof(decimal));
            stats.Columns.Add("TotalCost", typeof(decimal));
            foreach (object[] row in rows) stats.Rows.Add(row);
            return stats;
        }

        [Fact]
        public void StatCacheRollsUpChildGroupsAndFallsBackToTheParentLevel()
        {
            DateTime t = new DateTime(2024, 1, 1, 9, 0, 0);
            DataTable stats = Stats(
                new object[] { 1, 0, t, 2, 1.5m, 0.3m },
                new object[] { 1, 0, t.AddHours(1), 3, 2.5m, 0.5m },
                new object[] { 2, 0, t, 4, 4m, 1m });
            StatCache cache = new StatCache();
            // The two Office rows at 9:00 and 10:00 roll up into one row: kWh 1.5 + 2.5 = 4, cost
            // 0.3 + 0.5 = 0.8, CO2 4 × 0.5 = 2.
            cache.InitalizeCache(Groups(), stats, 0.5m);

            // The overview for group 0 lists its children, Office and Lab, so it has 2 rows.
            DataView overview = cache.GetParentGroupStatsOverview(0);
            Assert.Equal(2, overview.Count);
            DataRow office = cache.GetGroupStats(1);
            Assert.Equal("Office", office["GroupName"]);
            Assert.Equal(5, Convert.ToInt32(office["TotalHours"])); // client counts summed
            Assert.Equal(4m, Convert.ToDecimal(office["TotalkWh"]));
            Assert.Equal(0.8m, Convert.ToDecimal(office["TotalCost"]));
            Assert.Equal(2m, Convert.ToDecimal(office["CO2"]));
            Assert.True(cache.IsParentGroupIdCalculated(0));

            // Group 1 has no children: its overview is its parent's level.
            Assert.Equal(2, cache.GetParentGroupStatsOverview(1).Count);
            // Group -1 does not exist, so there is no level to show and the result is null.
            Assert.Null(cache.GetParentGroupStatsOverview(-1));
        }

        [Fact]
        public void SavingCacheSavesAgainstTheDailyBenchmarkPerMonthLength()
        {
            DataTable summary = new DataTable();
            summary.Columns.Add("GroupID", typeof(int));
            summary.Columns.Add("Year", typeof(int));
            summary.Columns.Add("Month", typeof(int));
            summary.Columns.Add("TotalkWh", typeof(decimal));
            summary.Columns.Add("TotalCost", typeof(decimal));
            summary.Rows.Add(0, 2024, 2, 250m, 50m);   // 29 days
            summary.Rows.Add(0, 2024, 1, 320m, 70m);   // 31 days: used more than the benchmark
            summary.Rows.Add(1, 2024, 1, 100m, 10m);

            // Arguments traced below: daily benchmark 10 kWh and 2 in cost, CO2 factor 0.5.
            // February 2024 gives 29 × 10 − 250 = 40 kWh and 29 × 2 − 50 = 8 money. January gives
            // 310 − 320 = −10 kWh and 62 − 70 = −8 money.
            SavingCache cache = new SavingCache(summary, 10m, 2m, 0.5m);
            // Only group 0's rows for 2024 are returned. Group 1's January row is left out, and
            // the rows are ordered by month even though February was added first.
            DataView savings = cache.GetSavings(2024, 0);
            Assert.Equal(2, savings.Count);
            Assert.Equal(-10m, savings[0]["kWhSaved"]); // January first
            Assert.Equal(8m, savings[1]["MoneySaved"]);

            // Summed over group 0's months: money 8 − 8 = 0, kWh 40 − 10 = 30, CO2 30 × 0.5 = 15.
            cache.CalculateSavingsTotals(0, out decimal money, out decimal kWh, out decimal co2);
            Assert.Equal(0m, money);
            Assert.Equal(30m, kWh);
            Assert.Equal(15m, co2);

            // With a 20 kWh daily benchmark, February becomes 29 × 20 − 250 = 330 kWh saved.
            cache.BenchmarkkWh = 20m;
            cache.CalculateSavings(); // recalculated on the same table
            Assert.Equal(330m, cache.GetSavings(2024, 0)[1]["kWhSaved"]);
        }
    }
}
