using System;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Timers;
using SelriRix.Commands.Management;
using SelriRix.Share;
using log4net;
using Timer = System.Timers.Timer;

namespace SelriRix.DesktopService.Processing
{
    /// <summary>
    /// Timer class that will invoke default Warning handler in TaskTimerManager when Warning elaspse
    /// </summary>
    public class WarningTaskTimer
    {
        /// <summary>
        /// Delegate to define delegate method to be called when time elaspsed
        /// </summary>
        /// <param name="taskId"></param>
        public delegate void WarnElaspedDelegate(string taskId);

        // Timer to control timer firing process
        private Timer _timer;

        // Unique task id will managed by TaskTimerManager class
        private string _taskId;

        // A period of time
        private TimeSpan _warnPeriod;

        // The actual timeout need to add small offset to prevent overlap stop/start events
        private double _warnOffset = 2000d;

        /// <summary>
        /// Event to be notified by TaskTimerManager
        /// </summary>
        public event WarnElaspedDelegate OnWarnElasped;

        // Constructor
        public WarningTaskTimer(string taskId, TimeSpan warnPeriod)
        {
            _taskId = taskId;
            _warnPeriod = warnPeriod;

            // Initialise Timer object
            _timer = new Timer();
            _timer.Elapsed += OnWarnElapsed;
            // One-shot: the timer fires once per start and stays stopped until StartTimer or
            // Restart runs again.
            _timer.AutoReset = false;
        }

        /// <summary>
        /// Task id
        /// </summary>
        public string TaskId
        {
            get { return _taskId; }
        }

        /// <summary>
        /// Warning period
        /// </summary>
        public TimeSpan WarnPeriod
        {
            get { return _warnPeriod; }
        }

        /// <summary>
        /// Default timer start function
        /// </summary>
        public void StartTimer()
        {
            // Interval is in milliseconds, so a 30-second period gives 30000 + 2000 = 32000 ms. A
            // zero or negative total makes the Interval setter throw.
            var interval = _warnPeriod.TotalMilliseconds + _warnOffset;
            _timer.Interval = interval;
            _timer.Start();
        }

        /// <summary>
        /// Timer stop function
        /// </summary>
        public void StopTimer()
        {
            _timer.Stop();
        }

        public void Restart(TimeSpan warnPeriod)
        {
            _warnPeriod = warnPeriod;
            // Stopping first drops any countdown in progress, so the new period always counts from
            // now.
            StopTimer();
            StartTimer();
        }

        /// <summary>
        /// Default work to do when timer fired
        /// </summary>
        private void OnWarnElapsed(object source, ElapsedEventArgs e)
        {
            // With AutoReset off the timer is already stopped here; this keeps it stopped even if
            // Interval or AutoReset change later.
            StopTimer();

            // Broadcast event to TaskTimerManager
            if (OnWarnElasped != null)
            {
                // Runs on a thread-pool thread, so handlers must not assume the caller's thread.
                OnWarnElasped(_taskId);
            }
        }
    }
}
