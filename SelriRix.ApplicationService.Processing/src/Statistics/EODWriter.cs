/*
 * Computes end-of-day statistics per group from the StatisticsCache, replaces that day's rows in
 * the database and, on the timed path, broadcasts them to admin clients. With the schedule
 * constructor, Start arms a one-shot timer for the next scheduled time, and each firing
 * calculates, broadcasts and then re-arms while Active is true. The date constructor calculates
 * once for 23:00 of the given day. _nextRunTime is both the timestamp of inserted rows and the day
 * whose rows are deleted first.
 */
using System;
using System.Data;
using System.Reflection;
using log4net;

namespace SelriRix.ApplicationService.Processing.Statistics
{
    public class EODWriter
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Variables
        private StatisticsCache _statisticsCache;
        private System.Timers.Timer _statWriter;
        #endregion

        #region Constructors
        public EODWriter(string schedule, StatisticsCache statisticsCache)
        {
            _statisticsCache = statisticsCache;
            SetUp();
            _EODScheduleHelper = new EODScheduleHelper(schedule);
            _active = false;
        }

        public EODWriter(DateTime date, StatisticsCache statisticsCache)
        {
            _statisticsCache = statisticsCache;
            // For 5 March this gives 5 March 23:00, which then drives both the delete and the
            // inserts.
            _nextRunTime = date.Date.AddHours(23);
            CalcEODStats();
            _active = false;
        }
        #endregion

        #region Private Variables
        private EODScheduleHelper _EODScheduleHelper;
        private DateTime _nextRunTime;
        private bool _active;
        #endregion

        #region Public methods
        public void Start()
        {
            double time = NextRunTime();
            // A past or missing time (MinValue minus now is hugely negative) leaves the timer
            // stopped and Active unchanged.
            if (time > 0)
            {
                _statWriter.Interval = time;
                _statWriter.Start();
                _active = true;
            }
        }

        public void Stop()
        {
            // Cleared before stopping, so a run already in progress does not re-arm the timer when
            // it finishes.
            _active = false;
            _statWriter.Stop();
            log.DebugFormat("EOD Statistics Writer Stopped");
        }

        public void UpdateSchedule(string schedule)
        {
            Stop();
            _EODScheduleHelper = new EODScheduleHelper(schedule);
            Start();
        }

        public bool Active
        {
            // The setter does not touch the timer; a pending run still fires and only skips
            // re-arming.
            get { return _active; }
            set { _active = value; }
        }
        #endregion
      
        #region Private methods
        /// <summary>
        /// Setup the timer and associated events
        /// </summary>
        private void SetUp()
        {
            _statWriter = new System.Timers.Timer();
            _statWriter.Elapsed += StatWriterEvent;
            // Each firing happens once, and StatWriterEvent calls Start again, so every interval
            // is taken from the current schedule.
            _statWriter.AutoReset = false;
            GC.KeepAlive(_statWriter);
        }

        private double NextRunTime()
        {
            // Falls back in three steps: today's remaining times, the list rebuilt against the
            // current time, then the list moved to tomorrow. For a schedule of 23:00, just after
            // it fires the first two are empty and the third gives tomorrow 23:00, about
            // 86,400,000 ms away.
            _nextRunTime = _EODScheduleHelper.GetNextTime();
            if (_nextRunTime == DateTime.MinValue)
            {
                _EODScheduleHelper.Reset();
                _nextRunTime = _EODScheduleHelper.GetNextTime();
                if(_nextRunTime == DateTime.MinValue)
                {
                    _EODScheduleHelper.ResetForTomorrow();
                    _nextRunTime = _EODScheduleHelper.GetNextTime();  
                }
            }
            // Reached when no parsed entry is in the future even after the one-day shift, such as
            // with an empty or unparsable schedule.
            if(_nextRunTime == DateTime.MinValue)
            {
                log.InfoFormat("No valid EOD Statistics write time");
                Console.WriteLine("No valid EOD Statistics write time");
            }
            else
            {
                log.InfoFormat("Next EOD Statistics write time: {0}", _nextRunTime.ToString());
                Console.WriteLine("Next EOD Statistics write time: {0}", _nextRunTime.ToString());
            }

            // Not clamped, so on MinValue the result is a large negative number.
            return _nextRunTime.Subtract(DateTime.Now).TotalMilliseconds;
        }

        private void StatWriterEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // If the calculation throws, broadcasting is skipped. BroadcastStats catches its
                // own errors, so failures logged here come from CalcEODStats.
                CalcEODStats();
                BroadcastStats();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error writing EOD stats: {0}", ex.ToString());
            }
            if (_active) Start();
        }

        private void CalcEODStats()
        {
            log.DebugFormat("Write EOD stats");

            DataView groupView;
            var groupIds = _statisticsCache.GetGroupIds();
            var pgid = 0;
            int clientCount, groupClients, totalClientCount;
            decimal active = 0.0m;
            decimal groupKwh, groupCost, totalKwh, totalCost;
            decimal avgClientCount, avgTotalClientCount;

            // Deleting the run day's rows first means a repeated run replaces those rows instead
            // of duplicating them. A failed delete is only logged, and the inserts still go ahead.
            ClearPreviousEODStats();
            //WriteStats
            foreach (var gid in groupIds)
            {
                // Accumulators restart for each group, so a group with no cache rows still gets a
                // row of zeros.
                clientCount = totalClientCount = 0;
                active = 0.0m;
                groupKwh = groupCost = totalKwh = totalCost = 0.0m;
                avgClientCount = avgTotalClientCount = 0.0m;
                var currentGroup = ApplicationStatic.GroupList[gid];
                groupView = _statisticsCache.GetGroupIdView(gid);

                for (var row = 0; row < groupView.Count; row++)
                {
                    // The last row's ParentGroupID is used only when the group's GroupList entry
                    // is null.
                    pgid = Convert.ToInt32(groupView[row]["ParentGroupID"]);
                    clientCount += Convert.ToInt32(groupView[row]["ClientCount"]);
                    totalClientCount += Convert.ToInt32(groupView[row]["TotalClientCount"]);
                    groupKwh += Convert.ToDecimal(groupView[row]["GroupKwh"]);
                    groupCost += Convert.ToDecimal(groupView[row]["GroupCost"]);
                    totalKwh += Convert.ToDecimal(groupView[row]["TotalKwh"]);
                    totalCost += Convert.ToDecimal(groupView[row]["TotalCost"]);
                }
                // A positive sum implies at least one row, so the divisor is never zero. For rows
                // of 4, 6 and 8 clients the average is 18 / 3 = 6.
                if (clientCount > 0)
                    avgClientCount = ((decimal)clientCount / (decimal)groupView.Count);

                groupClients = ApplicationStatic.GroupsClients.Count(gid);

                // Percentage active: an average of 6 against 12 group clients gives 50.
                if (avgClientCount > 0 && groupClients > 0)
                    active = avgClientCount / groupClients * 100;
                
                // The raw sum is also passed as the last value, which is logged as TotalHours.
                if(totalClientCount > 0)
                    avgTotalClientCount = ((decimal)totalClientCount / (decimal)groupView.Count);

                log.DebugFormat("GroupID: {0}, ParentGroupID: {1}, EOD CalcTime: {2}, AvgClientCount: {3}, AvgTotalClientCount: {4}, groupPCCount: {5}, percentActive: {6}, GroupKwh: {7},  GroupCost: {8}, TotalKwh: {9}, TotalCost: {10}, TotalHours:{11}",
                                gid, pgid, _nextRunTime, avgClientCount, avgTotalClientCount, groupClients, active, groupKwh, groupCost, totalKwh, totalCost, totalClientCount);

                //Each EOD stat value is the avgClients[hourlyStats]
                ApplicationStatic.DbAccess.StatsEOD_Insert(_nextRunTime, gid, currentGroup != null ? currentGroup.ParentGroupID : pgid, avgClientCount, avgTotalClientCount, groupClients, active, groupKwh, groupCost, totalKwh, totalCost, totalClientCount);
            }
        }

        private void BroadcastStats()
        {
            // Nothing is sent when there are no admin clients or no rows dated today by the clock
            // (not by _nextRunTime). Errors are logged and not rethrown.
            try
            {                
                //make sure admin clients exist
                if(ApplicationStatic.AdminClients.Count > 0)
                {
                    //Send EOD stats - last day
                    var dataTable = DAL.Instance().StatsEOD_Select(DateTime.Today, DateTime.Today.AddDays(1));
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        //Double check - send the summary
                        var gsdt = DAL.Instance().GroupSummary_Select();

                        // The EOD rows and the group summary are sent together in one
                        // EODStatsCommand.
                        var eodList = SelriRix.Share.CollectionHelper.ConvertTo<SelriRix.ApplicationService.Share.EODStatItem>(dataTable);
                        var gsList = SelriRix.Share.CollectionHelper.ConvertTo<SelriRix.ApplicationService.Share.SummaryStatItem>(gsdt);

                        log.DebugFormat("About to broadcast EOD stats calculated for: {0}. GroupSummary will be sent.", DateTime.Today.ToString());

                        var cmd = new SelriRix.Messaging.Commands.EODStatsCommand();
                        cmd.EODStats = eodList;
                        cmd.GroupSummary = gsList;

                        ApplicationStatic.SendMessageToAdminClients(new SelriRix.Messaging.Message()
                        {
                            Header = new SelriRix.Messaging.Header("APP_SERVER", "ADMIN_CLIENTS"),
                            Command = cmd
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error returning EODStatItem list: {0}", ex.ToString());
            }
        }


                //Before the processing loop - delete the previous stats
        private void ClearPreviousEODStats()
        {
            try
            {
                //EOD StartFrom
                var fromDate = _nextRunTime.Date;
                //EOD EndFrom
                var toDate = fromDate.AddDays(1);
                log.DebugFormat("Clearing previous EOD Stats From: {0}, To: {1}", fromDate.Date, toDate.Date);

                // For a 23:00 run on 5 March this deletes from 5 March 00:00 up to 6 March 00:00.
                ApplicationStatic.DbAccess.StatsEOD_Delete(fromDate, toDate);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error clearing EOD stats: {0}", ex.ToString());
            }

        }
        #endregion
    }
}
