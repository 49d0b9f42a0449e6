/*
 * Computes hourly activity, energy and cost figures for each group and writes them once an hour. A
 * one-shot timer is aimed at a whole hour. When it fires inside a tolerance window around that
 * hour, the group tree is walked children first, so each group's row lands in the shared
 * StatisticsCache before its parent's. The hour's rows are then stored through WriteStats and
 * broadcast to connected admin clients. _nextRunTime is the key all these steps share, and only
 * Start moves it forward; Start re-arms the timer after every firing while the writer is active.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.ApplicationService.Share.Utils;
using log4net;
using System.Reflection;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;

namespace SelriRix.ApplicationService.Processing.Statistics
{
    public class HourlyWriter
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private StatisticsCache _statisticsCache;
        /// <summary>
        /// Price per kWh, read from the CostPerkWh setting once when the writer is built, so a
        /// later change to the setting does not reach this instance.
        /// </summary>
        private decimal _costPerkWh;
        private bool _active;
        Timer _statWriter;
        /// <summary>
        /// The whole hour the timer is aimed at; NextRunTime sets it, and it is the CalcTime of
        /// every row computed, written and broadcast in that firing.
        /// </summary>
        private DateTime _nextRunTime;

        public HourlyWriter(StatisticsCache statisticsCache)
        {
            this._statisticsCache = statisticsCache;
            _active = false;
            // If Convert.ToDecimal cannot read the setting's value, the constructor throws.
            var costPerkWh = ApplicationStatic.SettingManager["CostPerkWh"];
            _costPerkWh = Convert.ToDecimal(costPerkWh.Value);
            SetUp();
        }

        /// <summary>
        /// Setting this only changes the flag and neither starts nor stops the timer;
        /// StatisticsManager reads it so it does not start the writer twice.
        /// </summary>
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        /// <summary>
        /// Recomputes _nextRunTime and aims the one-shot timer at it; StatWriterEvent also calls
        /// this to re-arm itself.
        /// </summary>
        public void Start()
        {
            _active = true;
            _statWriter.Interval = NextRunTime();
            _statWriter.Start();
        }

        public void Stop()
        {
            // The flag is cleared first so that a firing already under way sees it false and does
            // not re-arm the timer when it finishes.
            _active = false;
            _statWriter.Stop();
            log.DebugFormat("Statistics Manager Stopped");
        }

        /// <summary>
        /// AutoReset is false, so the timer fires once per Start; each interval is measured afresh
        /// to a whole hour, so it differs from run to run.
        /// </summary>
        private void SetUp()
        {
            _statWriter = new Timer();
            _statWriter.Elapsed += new ElapsedEventHandler(StatWriterEvent);
            _statWriter.AutoReset = false;
            GC.KeepAlive(_statWriter);
        }
        /// <summary>
        /// Runs on a timer thread. Statistics are computed only when the firing lands in the
        /// tolerance window and groups are loaded. Calculation, database write and broadcast all
        /// use the same _nextRunTime, which Start replaces only after they finish.
        /// </summary>
        private void StatWriterEvent(object source, ElapsedEventArgs e)
        {
            if (IsStatisticsTimeValid() == true)
            {
                if (ApplicationStatic.GroupList != null && ApplicationStatic.GroupList.Count > 0)
                {
                    // Must run before WriteStats, which inserts only the rows this step added
                    // under _nextRunTime.
                    CalculateStats();
                    _statisticsCache.WriteStats(_nextRunTime);
                    BroadcastStats();
                }
            }
            else
            {
                _statWriter.Stop();
            }
            // While the writer is active this always reschedules, whether or not the window
            // matched. A late or early firing skips that hour instead of stopping the writer.
            if (_active) this.Start();
        }

        /// <summary>
        /// Sends the rows just written for _nextRunTime to admin clients. Sends nothing when no
        /// admin is connected, or when GetStatsForBroadcast returns null or an empty list.
        /// </summary>
        private void BroadcastStats()
        {
            log.Debug("BroadcastStats");
            if (ApplicationStatic.AdminClients.Count > 0)
            {
                IList<HourlyStatItem> hourlyStats = _statisticsCache.GetStatsForBroadcast(_nextRunTime);
                if (hourlyStats != null && hourlyStats.Count > 0)
                {
                    log.DebugFormat("About to broadcast hourly stats calculated for: {0}", _nextRunTime);

                    HourlyStatsCommand hourlyStatsCommand = new HourlyStatsCommand();
                    hourlyStatsCommand.HourlyStats = hourlyStats;
                    ApplicationStatic.SendMessageToAdminClients(
                        new Message { Header = new Header("APP_SERVER", "ADMIN_CLIENTS"), Command = hourlyStatsCommand });
                }
            }
        }

        /// <summary>
        /// True when the local time lies inclusively between _nextRunTime shifted by
        /// TIME_TOLERANCE_FROM seconds and _nextRunTime shifted by TIME_TOLERANCE_TO seconds.
        /// </summary>
        private bool IsStatisticsTimeValid()
        {
            // create a min and max window around _nextRunTime (-5secs, +2.5)
            DateTime minTime = _nextRunTime;
            DateTime maxTime = _nextRunTime;
            minTime = minTime.AddSeconds(SelriRix.Share.Share.TIME_TOLERANCE_FROM);
            maxTime = maxTime.AddSeconds(SelriRix.Share.Share.TIME_TOLERANCE_TO);
            DateTime now = DateTime.Now;
            if (now >= minTime && now <= maxTime)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the hour of now plus one hour and two minutes and returns the milliseconds until
        /// that whole hour today. Example: at 13:30 the start time is 14:32, so the run is 14:00,
        /// 30 minutes away. At 13:59 it is 15:01, so the run is 15:00. A call made just after the
        /// 14:00 firing gives 15:02, so the next run is 15:00.
        /// </summary>
        private double NextRunTime()
        {
            int nextHour;
            // add 2 mins to the start time due to lots of small tasks likely to run this hour.
            // also add an hour - we have to allow for the next run to be during the same hour as the start
            DateTime startTime = DateTime.Now.AddMinutes(2).AddHours(1); 
            nextHour = startTime.Hour;
            // Hour 0 means the start time has crossed midnight. For example, 23:30 gives 00:32, so
            // the run goes to the coming midnight instead of today's 00:00.
            if (nextHour != 0)
            {
                _nextRunTime = DateTime.Today.AddHours(nextHour);
            }
            else
            {
                // next run should be midnight next day
                _nextRunTime = DateTime.Today.AddDays(1);
            }
            log.InfoFormat("Next Statistics write time: {0}", _nextRunTime);
            Console.WriteLine("Next Statistics write time: {0}", _nextRunTime);
            return _nextRunTime.Subtract(DateTime.Now).TotalMilliseconds;
        }

        /// <summary>
        /// An exception while reading settings or clients, or in the walk, is logged and ends the
        /// calculation early. Errors inside a single group are caught in CalculateGroupStats, so
        /// the other groups still get rows.
        /// </summary>
        private void CalculateStats()
        {
            log.InfoFormat("Calculate Statistics started");
            Console.WriteLine("Calculate Statistics started");
            try
            {
                // Get last report generation time
                Setting heartbeatInterval = ApplicationStatic.SettingManager["HeartbeatInterval"];
                // The heartbeat interval is passed to GetActiveClientNames to decide which clients
                // count as active.
                var hbInterval = Convert.ToInt32(heartbeatInterval.Value);
                var activeClients = ApplicationStatic.Clients.GetActiveClientNames(hbInterval);

                // Groups calculate
                var topGroup = ApplicationStatic.GroupList[0];
                // The first GroupList entry is taken as the root. Its subtree is computed here and
                // the root itself last, so its totals include every descendant's row.
                RecursiveGroupWalk(topGroup.GroupID, ApplicationStatic.GroupList, activeClients);
                CalculateGroupStats(topGroup, activeClients);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception calculating statistics: {0}", ex);
            }
            log.InfoFormat("Calculate Statistics completed");
            Console.WriteLine("Calculate Statistics completed");
        }

        /// <summary>
        /// Post-order walk: for each child, the child's own subtree is finished before the child is
        /// computed. This is why AddGroupStats can find rows for the child's children.
        /// </summary>
        private void RecursiveGroupWalk(int groupId, GroupList groupList, List<string> activeClients)
        {
            GroupList children = ApplicationStatic.GroupList.GetChildren(groupId);
            foreach (Group group in children)
            {
                RecursiveGroupWalk(group.GroupID, groupList, activeClients);
                CalculateGroupStats(group, activeClients);
            }
        }

        /// <summary>
        /// Computes a group's own figures from its directly assigned active clients only;
        /// AddGroupStats adds the descendant totals later. Example: 3 active clients out of 12
        /// assigned gives PercentActive 25, and clients using 2 and 3 kWh at 0.20 per kWh give 5
        /// kWh costing 1.00.
        /// </summary>
        private void CalculateGroupStats(Group group, List<string> activeClients)
        {
            var activeClientCount = 0;
            var groupClientCount = 0;
            decimal percentActive = 0.0M;
            decimal totalKwh = 0.0M;
            decimal totalCost= 0.0M;
            decimal clientKwh = 0.0M;
            decimal clientCost = 0.0M;

            try
            {
                var groupClients = ApplicationStatic.GroupsClients.GetClients(group.GroupID);
                // Only the group's clients that also appear in the active list count towards
                // usage.
                var activeGroupClients = Utils.ListIntersect(activeClients, groupClients);
                if (activeGroupClients != null && activeGroupClients.Count > 0)
                {
                    // Get Clients
                    var clients = ApplicationStatic.Clients.GetClients(activeGroupClients);
                    activeClientCount = clients.Count;
                    // Guards the division: when the group has no assigned clients,
                    // groupClientCount and percentActive stay 0.
                    if (activeClientCount > 0 && ApplicationStatic.GroupsClients.Count(group.GroupID) > 0)
                    {
                        // Total clients assigned to group
                        groupClientCount = ApplicationStatic.GroupsClients.Count(group.GroupID);
                        percentActive = ((decimal)activeClientCount / (decimal)groupClientCount) * 100;
                    }

                    foreach (var client in clients)
                    {
                        clientKwh = GetClientkWh(client);
                        clientCost = clientKwh * _costPerkWh;
                        // accumulate total kWh and cost
                        totalKwh += clientKwh;
                        totalCost += clientCost;
                    }
                    _statisticsCache.AddGroupStats(this._nextRunTime, group.GroupID, group.ParentGroupID, 
                        activeClientCount, groupClientCount, percentActive, totalKwh, totalCost);
                    log.DebugFormat("GroupId: {0}, GroupName: {1}, Total Kwh: {2}, Total cost: {3}",
                        group.GroupID, group.GroupName, totalKwh, totalCost);
                }
                else
                {
                    // A group with no active clients is still reported with zero usage.
                    // AddGroupStats may still keep it if its children carry clients or usage.
                    _statisticsCache.AddGroupStats(this._nextRunTime, group.GroupID, group.ParentGroupID,
                        0, ApplicationStatic.GroupsClients.Count(group.GroupID), 0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // An error here drops only this group's row, so its parent's totals will not
                // include it.
                log.ErrorFormat("Exception calculating group statistics for GroupID: {0}, {1}: {2}", group.GroupID, group.GroupName, ex);
            }
        }

        /// <summary>
        /// Reads the kWh held for the client's computer, looked up by ComputerId.
        /// </summary>
        private decimal GetClientkWh(Client client)
        {
            return ApplicationStatic.ComputerList[client.ComputerId].kWh;
        }
    }
}
