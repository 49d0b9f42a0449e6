/*
 * Holds the admin client's shared state in static properties, so every caller in the process reads
 * and writes the same clients, groups, schedules, statistics and lists. Most properties are plain
 * holders with no locking or change notification. The benchmark dates, benchmark group and savings
 * plot year are backed by the application's user settings instead. For those, a sentinel field
 * value means not yet loaded, the first read pulls the stored setting, and every write saves the
 * setting at once.
 */
using System;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.WpfControls;
using SelriRix.Share.Scripts;
using SelriRix.ApplicationService.Share;
using SelriRix.Scheduler;
using SelriRix.ApplicationService.Share.Utils;
using System.Data;

namespace AdminClient
{
    public class AdminClientStatic
    {
        /// <summary>
        /// Null until assigned. AdminClientController reaches into this without a null check when
        /// it removes and updates clients.
        /// </summary>
        private static Clients _clients; 
        private static GroupList _groupList;
        private static GroupClients _groupClients;
        private static GroupSchedules _groupSchedules;
        private static ScheduleDataList _scheduleData;
        private static SettingManager _settingManager;
        /// <summary>
        /// The statistics tables start empty rather than null, while the other reference fields
        /// stay null until assigned (except the heartbeat list, which broadcasts lock and add to).
        /// </summary>
        private static DataTable _intradayStats = new DataTable();
        private static DataTable _eodStats = new DataTable();
        private static DataTable _groupSummary = new DataTable();
        private static DateTime _benchmarkFrom = DateTime.MinValue;
        private static DateTime _benchmarkTo = DateTime.MinValue;
        /// <summary>
        /// -1 marks the benchmark group id as not yet read from settings.
        /// </summary>
        private static Int32 _benchmarkGroupID = -1;
        /// <summary>
        /// 0 marks the plot year as not yet read from settings.
        /// </summary>
        private static Int32 _plotYearSavings = 0;
        private static SavingCache _savingCache;
        private static ComputerList _computerList;
        private static ScriptList _scriptList;
        private static HeartbeatList _heartbeatList = new HeartbeatList();

        public static Clients Clients
        {
            get { return _clients; }
            set { _clients = value; }
        }


        public static GroupList GroupList
        {
            get { return _groupList; }
            set { _groupList = value; }
        }


        public static GroupClients GroupClients
        {
            get { return _groupClients; }
            set { _groupClients = value; }
        }

        public static GroupSchedules GroupSchedules
        {
            get { return _groupSchedules; }
            set { _groupSchedules = value; }
        }


        public static ScheduleDataList ScheduleData
        {
            get { return _scheduleData; }
            set { _scheduleData = value; }
        }

        public static SettingManager SettingManager
        {
            get { return _settingManager; }
            set { _settingManager = value; }
        }

        /// <summary>
        /// These auto-properties start at DateTime.MinValue and are neither loaded from nor saved
        /// to settings, unlike the benchmark dates.
        /// </summary>
        public static DateTime IntradayDate { get; set; }

        public static DateTime HistoricFrom { get; set; }

        public static DateTime HistoricTo { get; set; }

        /// <summary>
        /// The first read loads the stored setting. If that is also DateTime.MinValue, today's date
        /// becomes the value and is saved. Assigning DateTime.MinValue does not stick: it is saved,
        /// but the next read sees the sentinel and replaces it with today.
        /// </summary>
        public static DateTime BenchmarkFrom
        {
            get 
            {
                if (_benchmarkFrom == DateTime.MinValue)
                {
                    _benchmarkFrom = Properties.Settings.Default.BenchmarkFrom;
                    if (_benchmarkFrom == DateTime.MinValue)
                    {
                        _benchmarkFrom = DateTime.Today;
                        Properties.Settings.Default.BenchmarkFrom = _benchmarkFrom;
                        Properties.Settings.Default.Save();
                    }
                } 
                return _benchmarkFrom; 
            }
            set 
            { 
                _benchmarkFrom = value;
                Properties.Settings.Default.BenchmarkFrom = _benchmarkFrom;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Uses the same lazy load as BenchmarkFrom, through the BechmarkTo setting, but defaults
        /// to tomorrow. On a first run with neither date stored, the range spans exactly one day,
        /// from today at midnight to tomorrow at midnight.
        /// </summary>
        public static DateTime BenchmarkTo
        {
            get 
            {
                if (_benchmarkTo == DateTime.MinValue)
                {
                    _benchmarkTo = Properties.Settings.Default.BechmarkTo;
                    if (_benchmarkTo == DateTime.MinValue)
                    {
                        _benchmarkTo = DateTime.Today.AddDays(1);
                        Properties.Settings.Default.BechmarkTo = _benchmarkTo;
                        Properties.Settings.Default.Save();
                    }
                } 
                return _benchmarkTo; 
            }
            set 
            { 
                _benchmarkTo = value;
                Properties.Settings.Default.BechmarkTo = _benchmarkTo;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// When both the field and the stored setting are 0, the first read takes DateTime.Now.Year
        /// and saves it. Assigning 0 therefore falls back to the current year on the next read.
        /// </summary>
        public static Int32 PlotYearSavings
        {
            get
            {
                if (_plotYearSavings == 0)
                {
                    _plotYearSavings = Properties.Settings.Default.PlotYearSavings;
                    if (_plotYearSavings == 0)
                    {
                        _plotYearSavings = DateTime.Now.Year;
                        Properties.Settings.Default.PlotYearSavings = _plotYearSavings;
                        Properties.Settings.Default.Save();
                    }
                }
                return _plotYearSavings;
            }
            set
            {
                _plotYearSavings = value;
                Properties.Settings.Default.PlotYearSavings = _plotYearSavings;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Unlike the other settings-backed values, this has no default. If the stored id is -1,
        /// the getter returns -1 and reads the setting again on every call until a real id is
        /// assigned.
        /// </summary>
        public static Int32 BenchmarkGroupID
        {
            get
            {
                if (_benchmarkGroupID == -1)
                {
                    _benchmarkGroupID = Properties.Settings.Default.BenchmarkGroupId;
                }
                return _benchmarkGroupID;
            }
            set
            {
                _benchmarkGroupID = value;
                Properties.Settings.Default.BenchmarkGroupId = _benchmarkGroupID;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// BenchmarkCost and BenchmarkkWh are plain values that are not persisted; they start at
        /// zero.
        /// </summary>
        public static Decimal BenchmarkCost { get; set; }

        public static Decimal BenchmarkkWh { get; set; }

        /// <summary>
        /// The setter accepts null, which would undo the empty-table start described above.
        /// </summary>
        public static DataTable IntradayStats
        {
            get { return _intradayStats; }
            set { _intradayStats = value; }
        }

        public static DataTable EodStats
        {
            get { return _eodStats; }
            set { _eodStats = value; }
        }

        /// <summary>
        /// SavingCache, ComputerList and ScriptList hold whatever was last assigned and are null
        /// before that.
        /// </summary>
        public static SavingCache SavingCache
        {
            get { return _savingCache; }
            set { _savingCache = value; }
        }
        
        public static ComputerList ComputerList
        {
            get { return _computerList; }
            set { _computerList = value; }
        }

        public static ScriptList ScriptList
        {
            get { return _scriptList; }
            set { _scriptList = value; }
        }

        public static HeartbeatList HeartbeatList
        {
            get { return _heartbeatList; }
            set { _heartbeatList = value; }
        }


        /// <summary>
        /// Null until assigned; it has no backing field and no settings persistence.
        /// </summary>
        public static EnergyConversion EnergyConversion { get; set; }
    }
}
