using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using SelriRix.ApplicationService.Share;
using System.Reflection;
using log4net;


namespace SelriRix.WpfControls
{
    /// <summary>
    /// This class keeps a cache of group indexed results
    /// </summary>
    public class StatCache
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StatCache"/> class.
        /// </summary>
        public StatCache()
        {
            // Builds the untyped cache table once; later calls to InitalizeCache only clear its
            // rows.
            CreateGroupStatCache();
            _calculatedParentGroupIds = new List<int>();    
        }

        public void InitalizeCache(GroupList groupList, DataTable stats, decimal co2PerkW)
        {
            // Rows of the previous stats table are cleared only when a different table is passed,
            // so passing the same table again keeps its data.
            if (_stats != null && _stats != stats)
            {
                _stats.Rows.Clear();
            }
            if (_cache != null)
            {
                _cache.Rows.Clear();
            }
            // Forgetting calculated parents forces every rollup to be rebuilt from the new stats.
            _calculatedParentGroupIds.Clear();

            _groupList = groupList;
            _stats = stats;
            _co2PerkW = co2PerkW;
        }

        /// <summary>
        /// Determines whether the parentgroupID has already been calculated.
        /// </summary>
        /// <param name="parentGroupId">The parent group id.</param>
        /// <returns>
        /// 	<c>true</c> if the specified group id is calculated; otherwise, <c>false</c>.
        /// </returns>
        public bool IsParentGroupIdCalculated(int parentGroupId)
        {
            return _calculatedParentGroupIds.Contains(parentGroupId);
        }

        /// <summary>
        /// Calculates the rollup of the child groups of the given parent group.
        /// </summary>
        /// <param name="parentGroupId">The parent group id.</param>
        public void CalculateParent(int parentGroupId)
        {
            DataView dv = GetParentGroupIdView(parentGroupId);
            List<int> groupIds = GetGroupIds(dv);

            // Rows left by a rollup of this parent that failed midway are dropped first.
            foreach (DataRow stale in _cache.Select(string.Format("ParentGroupId={0}", parentGroupId)))
            {
                _cache.Rows.Remove(stale);
            }

            string columnName = "TotalHours";
            // Where the stats carry a client count, that count is summed into TotalHours in its
            // place.
            if (_stats.Columns["TotalClientCount"] != null)
            {
                columnName = "TotalClientCount";
            }

            foreach (int groupId in groupIds)
            {
                int totalHours = 0;
                decimal totalKwh = 0;
                decimal totalCost = 0;

                // Each child's totals span all of its stats rows, not only those under this
                // parent.
                DataView groupView = GetGroupIdView(groupId);
                for (int i = 0; i < groupView.Count; i++)
                {
                    totalHours += Convert.ToInt32(groupView[i][columnName]);
                    totalKwh += Convert.ToDecimal(groupView[i]["TotalKwh"]);
                    totalCost += Convert.ToDecimal(groupView[i]["TotalCost"]);
                }

                DataRow row = _cache.NewRow();
                row["GroupId"] = groupId;
                row["ParentGroupId"] = parentGroupId;
                row["GroupName"] = _groupList[groupId].GroupName;
                row["TotalHours"] = totalHours;
                row["TotalkWh"] = totalKwh;
                row["TotalCost"] = totalCost;
                row["CO2"] = totalKwh * _co2PerkW;
                _cache.Rows.Add(row);
            }

            // Marked only once every child is rolled up, so a rollup that fails midway is rebuilt
            // on the next lookup. A parent with no child rows is never marked calculated, so it is
            // retried on every lookup.
            if (groupIds.Count > 0 && !_calculatedParentGroupIds.Contains(parentGroupId))
            {
                _calculatedParentGroupIds.Add(parentGroupId);
            }
        }

        /// <summary>
        /// Gets the group stats for the specific group.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        public DataRow GetGroupStats(int groupId)
        {
            string filter = string.Format("GroupId='{0}'", groupId);
            DataRow[] row = _cache.Select(filter);
            // Throws IndexOutOfRangeException when the group has no cached row.
            return row[0];
        }
        /// <summary>
        /// Gets the parent group id stats.
        /// </summary>
        /// <param name="parentGroupId">The parent group id.</param>
        public DataView GetParentGroupStats(int parentGroupId)
        {
            string filter = string.Format("ParentGroupId={0}", parentGroupId);
            DataView dv = new DataView(_cache, filter, "", DataViewRowState.CurrentRows);
            return dv;
        }

        /// <summary>
        /// Gets the parent group id overview stats.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        public DataView GetParentGroupStatsOverview(int groupId)
        {
            DataView parentGroupStats = null;
            try
            {
                // Works lazily: a parent is rolled up only the first time its overview is asked
                // for.
                if (!IsParentGroupIdCalculated(groupId))
                {
                    CalculateParent(groupId);
                }
                parentGroupStats = GetParentGroupStats(groupId);
                // A group with no children falls back to its parent, climbing until a level has
                // rows; -1 ends the climb with null.
                if (groupId != -1 && (parentGroupStats == null || parentGroupStats.Count == 0))
                {
                    int parentGroupId = _groupList[groupId].ParentGroupID;
                    return GetParentGroupStatsOverview(parentGroupId);
                }
                else if(groupId == -1)
                {
                    return null;
                }
            }
            catch (Exception)
            {
                // Group has no parent
                log.ErrorFormat("Returning Overview group stats for groupId: {0}", groupId);
                
            }
            return parentGroupStats;
        }

        /// <summary>
        /// Gets the group id view.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        public DataView GetGroupIdView(int groupId)
        {
            string filter = string.Format("GroupId={0}", groupId);
            DataView dv = new DataView(_stats, filter, "CalcTime ASC", DataViewRowState.CurrentRows);
            return dv;
        }

        /// <summary>
        /// Creates the cache table.
        /// </summary>
        private void CreateGroupStatCache()
        {
            // Group stats
            _cache = new DataTable("Cache");
            // Columns are untyped strings, so readers must convert the values back to numbers.
            _cache.Columns.Add("GroupId");
            _cache.Columns.Add("ParentGroupId");
            _cache.Columns.Add("GroupName");
            _cache.Columns.Add("TotalHours");
            _cache.Columns.Add("TotalkWh");
            _cache.Columns.Add("TotalCost");
            _cache.Columns.Add("CO2");
        }

        /// <summary>
        /// Gets the distinct Group Ids from the given view
        /// </summary>
        /// <param name="dvGroup">The parent group view.</param>
        private List<int> GetGroupIds(DataView dvGroup)
        {
            List<int> groupIds = new List<int>();
            // Distinct GroupID values, so each child appears once however many stats rows it has.
            DataTable dt = dvGroup.ToTable(true, "GroupID");
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    groupIds.Add(Convert.ToInt32(row["GroupID"]));
                }
            }
            return groupIds;
        }
        /// <summary>
        /// Gets the parent group view.
        /// </summary>
        /// <param name="parentGroupId">The parent group id.</param>
        private DataView GetParentGroupIdView(int parentGroupId)
        {
            string filter = string.Format("ParentGroupId={0}", parentGroupId);
            DataView dv = new DataView(_stats, filter, "CalcTime ASC", DataViewRowState.CurrentRows);
            return dv;
        }

        private List<int> _calculatedParentGroupIds;

        private DataTable _cache = null;
        private GroupList _groupList = null;
        private DataTable _stats;
        private decimal _co2PerkW;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    }
}
