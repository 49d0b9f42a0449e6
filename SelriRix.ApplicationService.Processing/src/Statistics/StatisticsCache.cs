/*
 * Holds hourly statistics rows, each stamped with a CalcTime, for each group in an in-memory
 * DataTable. Real-time rows arrive through AddGroupStats, which folds the totals of a group's
 * children into its own, so for a given hour children must be added before parents. Rows read back
 * from the database arrive through LoadStatRow with their totals already set. WriteStats inserts
 * one hour's rows through DbAccess and then trims the earliest day once the cache spans more than
 * one date. Adding rows, clearing and trimming lock on the table itself.
 */
using System;
using System.Data;
using log4net;
using System.Reflection;
using System.Collections.Generic;
using SelriRix.Share;
using SelriRix.ApplicationService.Share;

namespace SelriRix.ApplicationService.Processing.Statistics
{
    public class StatisticsCache
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The single table that the hourly writer and the readers share; CreateCache fixes its
        /// columns.
        /// </summary>
        private DataTable _statCache;
        public StatisticsCache()
        {
            CreateCache();
        }

        /// <summary>
        /// Returns the live table, not a copy, so callers see the cached rows directly and can
        /// alter them.
        /// </summary>
        public DataTable StatCacheDataTable { get { return _statCache; } }

        /// <summary>
        /// Used by historical hourly stat DB read
        /// </summary>
        /// <param name="calcTime"></param>
        /// <param name="groupID"></param>
        /// <param name="parentGroupId"></param>
        /// <param name="clientCount"></param>
        /// <param name="groupPCCount"></param>
        /// <param name="totalClientCount"></param>
        /// <param name="groupKwh"></param>
        /// <param name="groupCost"></param>
        /// <param name="totalKwh"></param>
        /// <param name="totalCost"></param>
        public void LoadStatRow(DateTime calcTime, int groupID,
            int parentGroupId, int clientCount, int groupPCCount, decimal percentActive, int totalClientCount,
            decimal groupKwh, decimal groupCost, decimal totalKwh, decimal totalCost)
        {
            // Values are stored exactly as given: unlike AddGroupStats, no child totals are added
            // and an all-zero row is not skipped.
            lock (_statCache)
            {
                var row = _statCache.NewRow();
                row["CalcTime"] = calcTime;
                row["GroupID"] = groupID;
                row["ParentGroupID"] = parentGroupId;
                row["ClientCount"] = clientCount;
                row["GroupPCCount"] = groupPCCount;
                row["PercentActive"] = percentActive;
                row["TotalClientCount"] = totalClientCount;
                row["GroupKwh"] = groupKwh;
                row["GroupCost"] = groupCost;
                row["TotalKwh"] = totalKwh;
                row["TotalCost"] = totalCost;
                _statCache.Rows.Add(row);
            }
        }

        /// <summary>
        /// Used by real-time hourly stats calculations.
        /// </summary>
        /// <param name="groupID"></param> 
        /// <param name="clientCount"></param>
        public void AddGroupStats(DateTime runTime, int groupID, int parentGroupId, int clientCount, int groupPCCount, decimal percentActive,
            decimal groupKwh, decimal groupCost)
        {
            // Each Total column becomes the group's own figure plus every child row's total for
            // the same runTime. Example: a group with 3 clients and 6 kWh of its own, and children
            // with totals of 4 clients and 10 kWh and 2 clients and 5 kWh, gets TotalClientCount 9
            // and TotalKwh 21.
            lock (_statCache)
            {
                int totalClientCount = clientCount;
                decimal totalGroupKwh = groupKwh;
                decimal totalGroupCost = groupCost;
                DataRow row = _statCache.NewRow();
                // Find any child group rows and add clients/kwh/cost totals to be written generated for them.
                DataRow[] childGroupRows = this.GetChildGroupRows(groupID, runTime);
                if (childGroupRows != null)
                {
                    foreach (DataRow childRow in childGroupRows)
                    {
                        totalClientCount += Convert.ToInt32(childRow["TotalClientCount"]);
                        totalGroupKwh += Convert.ToDecimal(childRow["TotalKwh"]);
                        totalGroupCost += Convert.ToDecimal(childRow["TotalCost"]);
                    }
                }
                // if group is a zero count group and there were no children, this row is likely inactive
                if (totalClientCount == 0 && groupKwh == 0 && groupCost == 0 && totalGroupKwh == 0 && totalGroupCost == 0)
                {
                    // The new row is left unattached. A group with nothing of its own and nothing
                    // below it gets no row, so its parent adds nothing for it.
                    return;
                }
                row["CalcTime"] = runTime;
                row["GroupID"] = groupID;
                row["ParentGroupID"] = parentGroupId;
                row["ClientCount"] = clientCount;
                row["GroupPCCount"] = groupPCCount;
                row["PercentActive"] = percentActive;
                row["TotalClientCount"] = totalClientCount;
                row["GroupKwh"] = groupKwh;
                row["GroupCost"] = groupCost;
                row["TotalKwh"] = totalGroupKwh;
                row["TotalCost"] = totalGroupCost;
                _statCache.Rows.Add(row);
            }
        }

        /// <summary>
        /// Counts rows across all cached hours, not just one.
        /// </summary>
        public int Count { get { return _statCache.Rows.Count; } }

        /// <summary>
        /// Inserts every row stamped with calcTime. An exception from an insert is not caught here,
        /// so the day trim that follows is then skipped.
        /// </summary>
        public void WriteStats(DateTime calcTime)
        {
            log.Debug("WriteStats Start");
            var statsForInsert = GetCalcTimeRows(calcTime);
            foreach (var stat in statsForInsert)
            {
                log.DebugFormat("GroupID: {0}, ParentGroupID: {1}, CalcTime: {2}, ClientCount: {3}, GroupPCCount: {4}, PercentActive: {5}, TotalClientCount: {6}, " +
                    "GroupKwh: {7},  GroupCost: {8}, TotalKwh: {9}, TotalCost: {10}",
                     stat["GroupID"], stat["ParentGroupID"], stat["CalcTime"], stat["ClientCount"], stat["GroupPCCount"], stat["PercentActive"], stat["TotalClientCount"], 
                     stat["GroupKwh"], stat["GroupCost"], stat["TotalKwh"], stat["TotalCost"]);

                ApplicationStatic.DbAccess.StatsHourly_Insert(
                    Convert.ToDateTime(stat["CalcTime"]),
                    Convert.ToInt32(stat["GroupID"]),
                    Convert.ToInt32(stat["ParentGroupID"]),
                    Convert.ToInt32(stat["ClientCount"]),
                    Convert.ToInt32(stat["GroupPCCount"]),
                    Convert.ToDecimal(stat["PercentActive"]),
                    Convert.ToInt32(stat["TotalClientCount"]),
                    Convert.ToDecimal(stat["GroupKwh"]),
                    Convert.ToDecimal(stat["GroupCost"]),
                    Convert.ToDecimal(stat["TotalKwh"]),
                    Convert.ToDecimal(stat["TotalCost"])
                );
            }
            //Cleanup hourly stats from cache for previous days
            ClearPreviousDayStats();
            log.Debug("WriteStats Complete");
        }

        /// <summary>
        /// Returns null rather than an empty list when reading or converting the rows throws;
        /// BroadcastStats checks for null.
        /// </summary>
        public IList<HourlyStatItem> GetStatsForBroadcast(DateTime calcTime)
        {
            IList<HourlyStatItem> hourlyStats = null;
            try
            {
                DataRow[] groupsForBroadCast = GetCalcTimeRows(calcTime);
                hourlyStats = CollectionHelper.ConvertTo<HourlyStatItem>(groupsForBroadCast);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error getting stats for hourly broadcast: {0}", ex);
            }
            return hourlyStats;
        }

        public List<int> GetGroupIds()
        {
            List<int> result = new List<int>();
            // ToTable with distinct set to true gives one row for each GroupID value across all
            // hours.
            DataTable groupIds = _statCache.DefaultView.ToTable(true, "GroupID");
            if (groupIds != null)
            {
                foreach (DataRow groupRow in groupIds.Rows)
                {
                    result.Add(Convert.ToInt32(groupRow["GroupID"]));
                }
            }
            return result;
        }

        /// <summary>
        /// The view stays bound to the live table, so rows added or removed later show through it.
        /// </summary>
        public DataView GetGroupIdView(int groupId)
        {
            string expression = string.Format("GroupID={0}", groupId);
            DataView statsView = new DataView(_statCache, expression, "GroupID ASC", DataViewRowState.CurrentRows);
            return statsView;
        }

        public void Clear()
        {
            if (_statCache == null) { return; }
            lock (_statCache)
            {
                _statCache.Clear();
            }
        }

        /// <summary>
        /// Runs after every WriteStats. Example: with rows at 23:00 Monday and, after the midnight
        /// run, 00:00 Tuesday, the earliest and latest dates differ. All Monday rows are removed
        /// and the rows just written stay. Each call removes only the earliest date.
        /// </summary>
        private void ClearPreviousDayStats()
        {
            log.Debug("ClearPreviousDayStats Start");
            var minCalcTime = GetMinCalcTime();
            var maxCalcTime = GetMaxCalcTime();

            lock (_statCache)
            {
                // If the min and max dates are defined and different, we have two sets of  
                // hourly stats and will clear the already written stats of the earliest date.
                if (minCalcTime > DateTime.MinValue && maxCalcTime > DateTime.MinValue
                    && minCalcTime.Date != maxCalcTime.Date)
                {
                    ClearRows(minCalcTime.Date);
                }
            }
            log.Debug("ClearPreviousDayStats Complete");
        }

        /// <summary>
        /// Removes every row whose CalcTime falls on removeDate's date.
        /// </summary>
        private void ClearRows(DateTime removeDate)
        {
            log.DebugFormat("Clearing hourly stats from cache for: {0}", removeDate.Date);
            try
            {
                DateTime calcTime;
                // Loop backwards removing the rows of the given date
                for (int x = _statCache.Rows.Count; x > 0; x--)
                {
                    DataRow statRow = _statCache.Rows[x - 1];
                    // CalcTime is read through its string form. If that form does not parse,
                    // calcTime stays at MinValue and the row is kept.
                    DateTime.TryParse(statRow["CalcTime"].ToString(), out calcTime);
                    if (calcTime > DateTime.MinValue && calcTime.Date == removeDate.Date)
                    {
                        _statCache.Rows.Remove(statRow);
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error: Clearing hourly stats: {0}", ex);
            }
            log.DebugFormat("Completed clearing hourly stats from cache for: {0}", removeDate.Date);
        }

        /// <summary>
        /// The column types set here are what the Convert calls in AddGroupStats and WriteStats
        /// read back.
        /// </summary>
        private void CreateCache()
        {
            _statCache = new DataTable("StatisticsCache");

            _statCache.Columns.Add("GroupID", typeof(int));
            _statCache.Columns.Add("ParentGroupID", typeof(int));
            _statCache.Columns.Add("CalcTime", typeof(DateTime));
            _statCache.Columns.Add("ClientCount", typeof(int));
            _statCache.Columns.Add("GroupPCCount", typeof(int));
            _statCache.Columns.Add("PercentActive", typeof(decimal));
            _statCache.Columns.Add("TotalClientCount", typeof(int));
            _statCache.Columns.Add("GroupKwh", typeof(decimal));
            _statCache.Columns.Add("GroupCost", typeof(decimal));
            _statCache.Columns.Add("TotalKwh", typeof(decimal));
            _statCache.Columns.Add("TotalCost", typeof(decimal));
        }

        private DataRow[] GetChildGroupRows(int parentGroupId, DateTime calcTime)
        {
            // Matches, in DataTable filter syntax, the rows whose ParentGroupID is the given group
            // and whose CalcTime equals calcTime.
            string expression = string.Format("ParentGroupID='{0}' AND CalcTime='{1}'", parentGroupId, calcTime);
            DataRow[] rows = _statCache.Select(expression);
            return rows;
        }

        private DataRow[] GetCalcTimeRows(DateTime runTime)
        {
            // Every group's row for one hour; used both for the database insert and for the
            // broadcast.
            string expression = string.Format("CalcTime='{0}'", runTime);
            DataRow[] rows = _statCache.Select(expression);
            return rows;
        }

        /// <summary>
        /// Returns MinValue on an empty table: MIN over no rows gives DBNull, whose empty string
        /// form does not parse. ClearPreviousDayStats treats MinValue as undefined.
        /// </summary>
        private DateTime GetMinCalcTime()
        {
            DateTime minValue = DateTime.MinValue;
            string expression = string.Format("MIN(CalcTime)");
            try
            {
                var minVal = _statCache.Compute(expression, "");
                if (minVal != null)
                {
                    DateTime.TryParse(minVal.ToString(), out minValue);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception determining min CalcTime: {0}", ex);
            }
            return minValue;
        }

        /// <summary>
        /// Works like GetMinCalcTime but for the latest CalcTime, giving MinValue when the table is
        /// empty or on error.
        /// </summary>
        private DateTime GetMaxCalcTime()
        {
            DateTime maxValue = DateTime.MinValue;
            string expression = string.Format("MAX(CalcTime)");
            try
            {
                var maxVal = _statCache.Compute(expression, "");
                if (maxVal != null)
                {
                    DateTime.TryParse(maxVal.ToString(), out maxValue);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception determining max CalcTime: {0}", ex);
            }
            return maxValue;
        }
    }
}
