/*
 * Owns one StatisticsCache and the two writers that use it. Start builds the hourly writer around
 * that cache and starts it unless it is already active. It then does the same for the end-of-day
 * writer with the EODStatisticsSchedule setting, skipping that writer when the setting is absent.
 * Stop stops whichever writers exist. WriteEndOfDayStats handles a single date on demand with a
 * separate cache loaded from the database, and EODScheduleUpdated passes a changed schedule to the
 * existing end-of-day writer.
 */
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using log4net;
using System;
using System.Reflection;
using System.Timers;

namespace SelriRix.ApplicationService.Processing.Statistics
{
    public class StatisticsManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _active;
        private StatisticsCache _statisticsCache;
        /// <summary>
        /// Cache for hourly statistics that are averages of total clients, kwh and costs
        /// </summary>
        public StatisticsCache StatisticsCache
        {
            get { return _statisticsCache; }
            // Replacing the cache after Start does not reach writers already built; they keep the
            // instance they were given.
            set { this._statisticsCache = value; }
        }

        /// <summary>
        /// Creation of and start of Hourly statistics cache writer.
        /// </summary>
        private HourlyWriter _hourlyWriter;
        /// <summary>
        /// End Of Day(EOD) statistics writer, run on a configurable schedule.
        /// </summary>
        private EODWriter _EODWriter;

        public StatisticsManager()
        {
            _statisticsCache = new StatisticsCache();
        }

        public void Start()
        {
            _active = true;
            StartHourlyWriter();
            StartEndOfDayWriter();
            log.DebugFormat("Statistics Manager Started");
        }

        public void Stop()
        {
            _active = false;
            StopHourlyWriter();
            StopEndOfDayWriter();
            log.DebugFormat("Statistics Manager Stopped");
        }

        /// <summary>
        /// Does nothing until StartEndOfDayWriter has created a writer, or when the setting is
        /// absent.
        /// </summary>
        public void EODScheduleUpdated()
        {
            if (_EODWriter == null) { return; }
            Setting eodScheduleSetting = ApplicationStatic.SettingManager["EODStatisticsSchedule"];
            if (eodScheduleSetting == null) { return; }
            String endOfDaySchedule = eodScheduleSetting.Value.ToString();
            _EODWriter.UpdateSchedule(endOfDaySchedule);
        }

        /// <summary>
        /// Loads the hourly rows for the range from the date's midnight to the next midnight into a
        /// new cache. It passes that cache and the date to a new EODWriter, then empties the cache.
        /// Returns false on any exception and true otherwise.
        /// </summary>
        public bool WriteEndOfDayStats(DateTime date)
        {
            try
            {
                log.InfoFormat("Writing EOD Statistics for: {0}", date.ToLongDateString());
                DateTime minDateTime = date.Date;
                DateTime maxDateTime = minDateTime.AddDays(1);
                StatisticsCache stats = ApplicationStatic.DbAccess.StatsHourly_Select(minDateTime, maxDateTime);
                new EODWriter(minDateTime, stats);
                stats.Clear();
                log.InfoFormat("Completed EOD Statistics for: {0}", date.ToLongDateString());
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception writing stats: {0}", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The writer is built once and reused; the Active check means a second Start does not
        /// re-arm an already running writer.
        /// </summary>
        private void StartHourlyWriter()
        {
            if (_hourlyWriter == null)
            {
                _hourlyWriter = new HourlyWriter(this._statisticsCache);
            }
            if (_hourlyWriter.Active == false)
            {
                _hourlyWriter.Start();
            }
        }

        private void StopHourlyWriter()
        {
            if (_hourlyWriter != null)
            {
                _hourlyWriter.Stop();
            }
        }

        /// <summary>
        /// The schedule is read on every start, but an existing writer keeps the schedule it was
        /// built with; changes reach it only through EODScheduleUpdated.
        /// </summary>
        private void StartEndOfDayWriter()
        {
            Setting eodScheduleSetting = ApplicationStatic.SettingManager["EODStatisticsSchedule"];
            if (eodScheduleSetting == null) { return; }
            String endOfDaySchedule = eodScheduleSetting.Value.ToString();
            if (_EODWriter == null)
            {
                _EODWriter = new EODWriter(endOfDaySchedule, this._statisticsCache);
            }
            if (_EODWriter.Active == false)
            {
                _EODWriter.Start();
            }
        }

        private void StopEndOfDayWriter()
        {
            if (_EODWriter != null)
            {
                _EODWriter.Stop();
            }
        }
    }
}
