/*
 * Drives a daily task schedule from a master task list using two one-shot timers. Start or Reset
 * splits the enabled tasks into three working lists (tasks due today, power-on tasks,
 * performance-counter tasks). They then pick the next group of tasks due at the same time and arm
 * the task timer for that moment. When the task timer fires, that group is marked as run and
 * passed to OnScheduledTaskListHandler, or OnExpiredTask is raised if the firing falls outside the
 * tolerance window. A second timer fires just after midnight and triggers a full refresh through
 * ResetIfRequired: it stops everything, clears the HasRun flags, rebuilds the lists for the new
 * day and raises OnMidNightRefreshHandler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Timers;

using SelriRix.Messaging.Commands;
using SelriRix.ApplicationService.Share.Scheduler.PerfCounters;
using SelriRix.Scheduler.Interfaces;

namespace SelriRix.Scheduler
{
    /// <summary>
    /// Owns the master task list and the derived per-day lists, and raises events rather than
    /// executing commands itself.
    /// </summary>
    public class ScheduleController
    {
        /// <summary>
        /// Day the working lists were last built for; ResetIfRequired compares it with today to
        /// decide whether a midnight refresh is due.
        /// </summary>
        private DateTime _currentDate;
        /// <summary>
        /// Master list of every added task; AddTask, RemoveTask, Clear and CreateActiveTaskList
        /// take its lock.
        /// </summary>
        private List<Task> _tasks;
        /// <summary>
        /// Enabled, non-power-on, non-performance tasks whose next active date is today, sorted;
        /// rebuilt by CreateActiveTaskList after Reset clears it.
        /// </summary>
        private List<Task> _tasksActiveToday;
        /// <summary>
        /// Enabled power-on tasks with a next active time, sorted; StartPowerOnTask picks the first
        /// one far enough in the future.
        /// </summary>
        private List<Task> _powerOnTasksActiveToday;
        /// <summary>
        /// Enabled tasks with a PerfSchedule, which are handed to PerfCounterManager rather than
        /// driven by the task timer.
        /// </summary>
        private List<Task> _perfCounterTasks;
        private System.Timers.Timer _tasktimer;
        private System.Timers.Timer _midNightRefreshTimer;
        /// <summary>
        /// Every not-yet-run task in _tasksActiveToday that shares _activeTask's ScheduledTime;
        /// this same list instance is passed to OnScheduledTaskListHandler.
        /// </summary>
        private List<Task> _activeTasks;
        /// <summary>
        /// Target time of the midnight timer (00:00:05 of the following day), also read by
        /// EnsureMidNightElapsed.
        /// </summary>
        private DateTime _midNight;
        /// <summary>
        /// Serialises the date check and refresh in ResetIfRequired, so a timer callback and an
        /// external call cannot both refresh for the same day.
        /// </summary>
        private object _midnightSync = new object();
        /// <summary>
        /// First task of the next group to fire; StartTaskTimer derives the timer interval from its
        /// ScheduledTime.
        /// </summary>
        private Task _activeTask = null;
        /// <summary>
        /// Wake-up time last passed to OnPowerOnTaskHandler; DateTime.MinValue means none, which
        /// GetStatus reports as an empty string.
        /// </summary>
        private DateTime _activePowerOnDateTime = DateTime.MinValue;
        private string _taskStatus = "";
        private string _perfStatus = "";

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Receives the whole _activeTasks group when the task timer fires inside the tolerance
        /// window.
        /// </summary>
        public event ScheduledTaskListHandler OnScheduledTaskListHandler;
        /// <summary>
        /// Receives the selected power-on task, or null when there is none to schedule or the
        /// current one is being cancelled.
        /// </summary>
        public event ScheduledTaskHandler OnPowerOnTaskHandler;
        public event EventHandler OnExpiredTask;
        public event EventHandler OnMidNightRefreshHandler;

        /// <summary>
        /// Builds the empty lists and both timers but starts nothing; Start must be called before
        /// any timer runs.
        /// </summary>
        public ScheduleController()
        {
            // initialise the date for calculating state
            _currentDate = DateTime.Today;
            _tasks = new List<Task>(51);
            _tasksActiveToday = new List<Task>(51);
            _activeTasks = new List<Task>(51);
            _powerOnTasksActiveToday = new List<Task>(51);
            _perfCounterTasks = new List<Task>(51);

            // create our scheduler
            this.SetUpTimer();
            this.SetupMidNightRefresh();
         }
                      
        /// <summary>
        /// Add the schedules passed to current Schedule
        /// </summary>
        /// <param name="scheduleData">ScheduleData information of schedules to be added</param>
        public void AddScheduleData (ScheduleDataList scheduleData, bool isPrimary)
        {
            // A null list is ignored rather than treated as an error.
            if (scheduleData == null)
                return;

            foreach (ScheduleData data in scheduleData)
            {
                this.AddTask(data.Tasks, isPrimary);
            }
        }

        /// <summary>
        /// Add the tasks passed to current Schedule
        /// </summary>
        /// <param name="tasks">List of tasks</param>
        public void AddTask(List<Task> tasks, bool isPrimary)
        {
            if (tasks == null)
                return;

            foreach(Task task in tasks)
            {
                // With isPrimary set, only tasks flagged PrimaryRun are kept; otherwise every task
                // is added. For example, three tasks of which one has PrimaryRun add one task when
                // isPrimary is true and three when it is false.
                if (!isPrimary || (isPrimary && task.PrimaryRun))
                    this.AddTask(task);
            }
        }
               
        /// <summary>
        /// Add the tasks passed to current Schedule
        /// </summary>
        /// <param name="tasks">List of tasks</param>
        public void AddTask(List<Task> tasks)
        {
            if (tasks == null)
                return;

            foreach(Task task in tasks)
                this.AddTask(task);
        }

        /// <summary>
        /// Add the tasks passed to current Schedule
        /// </summary>
        /// <param name="task">Task to be added</param>
        public void AddTask(Task task)
        {
            // Null tasks are dropped silently. Duplicates are not checked, so adding the same task
            // twice stores it twice.
            if (task == null)
                return;

            lock (_tasks)
            {
                // Adding only updates the master list; the task takes part in scheduling only
                // after the next Start, Reset or midnight refresh rebuilds the working lists.
                _tasks.Add(task);
            }
        }

        public void RemoveScheduleData (ScheduleDataList scheduleData)
        {
            foreach (ScheduleData data in scheduleData)
            {
                this.RemoveTask(data.Tasks);
            }
        }

        public void RemoveTask(List<Task> tasks)
        {
            foreach (Task task in tasks)
            {
                this.RemoveTask(task);
            }
        }

        public void RemoveTask(Task task)
        {
            lock (_tasks)
            {
                // List.Remove removes only the first matching entry, so a task added twice stays
                // scheduled once.
                _tasks.Remove(task);
            }
        }

        public List<Task> Tasks
        {
            get 
            {
                lock (_tasks)
                {
                    // Returns the internal list itself rather than a copy, so callers see later
                    // changes; the lock is held only while the reference is read.
                    return _tasks;
                }
            }
        }

        /// <summary>
        /// Returns true only when the calendar day has changed since the lists were last built,
        /// after doing the full refresh.
        /// </summary>
        public bool ResetIfRequired()
        {
            // Check to see if a reset is required
            // by comparing the current date against
            // the date of last reset
            lock(_midnightSync)
            {
                // The timer thread and external callers can both reach this point, but the lock
                // lets only one refresh run for a given day.
                if (_currentDate.Date != DateTime.Today.Date)
                {
                    log.Info("About to perform Mid Night Refresh...");
                    this.PerformMidNightRefresh();
                    // Recorded after the refresh, so a second call on the same day finds the dates
                    // equal and returns false.
                    _currentDate = DateTime.Today;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The order matters: CreateActiveTaskList fills the lists that StartPowerOnTask and
        /// FindNextActiveTask read. FindNextActiveTask sets _activeTask, which StartTaskTimer needs
        /// to compute its interval.
        /// </summary>
        public void Start()
        {
            // Calculate the next mid-night refresh
            // and start the timer
            this.StartMidNightRefresh();

            this.CreateActiveTaskList();

            this.DisplayOrderedSchedules();
            this.DisplayActiveSchedules();
            this.DisplayActivePowerOnSchedules();
            this.DisplayPerfCounterSchedules();

            StartPowerOnTask();
            this.FindNextActiveTask();
            this.StartTaskTimer();
            this.StartPerfCounterTasks();
        }

        /// <summary>
        /// Rebuilds the schedule from the master list and restarts every timer. The master list and
        /// HasRun flags are left untouched, so tasks that already ran today are not offered again.
        /// </summary>
        public void Reset()
        {
            log.Debug("Resetting ScheduleController...");

            // Both timers are stopped first so neither fires while the lists are half rebuilt.
            _midNightRefreshTimer.Stop();

            this._tasktimer.Stop();
            StopPerfCounterTasks();

            PerfCounterManager.Instance().Clear();

            // These lists must be emptied because CreateActiveTaskList only appends; skipping this
            // would schedule every task twice.
            _tasksActiveToday.Clear();
            _powerOnTasksActiveToday.Clear();
            _perfCounterTasks.Clear();

            this.CreateActiveTaskList();

            this.DisplayActiveSchedules();
            this.DisplayActivePowerOnSchedules();

            // StartPowerOnTask skips the event when the chosen wake-up time equals
            // _activePowerOnDateTime, so an unchanged power-on schedule is not re-sent.
            StartPowerOnTask();
            this.FindNextActiveTask();
            this.StartTaskTimer();
            this.StartPerfCounterTasks();

            // Calculate the next mid-night refresh
            // and start the timer
            this.StartMidNightRefresh();
        }

        /// <summary>
        /// Stops the timers and performance tasks but keeps all lists, so a later Reset can restart
        /// from the same data.
        /// </summary>
        public void Stop()
        {
            Console.WriteLine("Stopping Task Timer...");
            log.Debug("Stopping Task Timer...");
            this._tasktimer.Stop();

            Console.WriteLine("Stopping Performance counter tasks...");
            log.Debug("Stopping Performance counter tasks...");
            StopPerfCounterTasks();

            Console.WriteLine("Stopping mid-night refresh timer...");
            log.Debug("Stopping mid-night refresh timer...");
            _midNightRefreshTimer.Stop();
        }

        /// <summary>
        /// Empties the master and derived lists without stopping any timer; an already armed task
        /// timer can still fire for the previous _activeTasks group.
        /// </summary>
        public void Clear()
        {
            log.Debug("Clearing all tasks...");

            lock (_tasks)
            {
                _tasks.Clear();
            }

            lock (_tasksActiveToday)
            {
                _tasksActiveToday.Clear();
            }

            lock (_powerOnTasksActiveToday)
            {
                _powerOnTasksActiveToday.Clear();
            }

            lock (_perfCounterTasks)
            {
                _perfCounterTasks.Clear();
                PerfCounterManager.Instance().Clear();
            }
        
        }

        /// <summary>
        /// Returns three entries in fixed order: next-task text, power-on text, performance-counter
        /// text; any entry may be an empty string.
        /// </summary>
        public string[] GetStatus ()
        {
            string[] status = new string[3];
            status[0] = this._taskStatus;
            if (this._activePowerOnDateTime > DateTime.MinValue)
                status[1] = string.Format("PowerOn, {0}", this._activePowerOnDateTime.ToString());
            else
                status[1] = "";
            status[2] = this._perfStatus;
            return status;
        }

        /// <summary>
        /// Replaces only the tasks flagged IsLocal, keeping the others, then rebuilds the schedule.
        /// The order is stop, remove, add, reset so no timer fires against a half-updated list.
        /// </summary>
        public void LoadLocalSchedules(ScheduleData localSchedules)
        {
            try
            {
                log.Debug("Loading local schedules...");

                // Stop the timer to force a reload
                this.Stop();
                // Remove all schedules of command messages/perful counter from the local (client) machine
                this.RemoveLocalSchedules();
                this.AddTask(localSchedules.Tasks);

                // Start the timer
                this.Reset();
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; if a step after Stop throws, the timers stay
                // stopped until Reset or Start runs again.
                log.ErrorFormat("Error loading local schedules: {0}", ex.ToString());
            }
        }

        private void RemoveLocalSchedules()
        {
            try
            {
                // Walks backwards because each removal shifts the later entries down; going from
                // the end means no unvisited index moves. With three tasks, the indices are
                // checked in the order 2, 1, 0.
                int i = _tasks.Count;
                while (i > 0)
                {
                    // if tasks is local then remove it
                    if (_tasks[i - 1].IsLocal) // i.e. local task
                    {
                        this.RemoveTask(_tasks[i - 1]);
                    }
                    i = i - 1;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error removing local schedules: {0}", ex.ToString());
            }

        }

        #region Private Methods

        private void SetUpTimer ()
        {
            // Create the one-shot task timer.
            _tasktimer = new System.Timers.Timer();
            // Hook up the Elapsed event for the timer. 
            _tasktimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            // With AutoReset off the timer fires once per Start, so every new due time needs a
            // fresh Interval and Start call.
            _tasktimer.AutoReset = false;

            GC.KeepAlive(_tasktimer);
        }

        /// <summary>
        /// Tells the power-on handler with null that no wake-up is scheduled. It then clears
        /// _activePowerOnDateTime so the next StartPowerOnTask cannot treat its choice as already
        /// scheduled.
        /// </summary>
        private void StopPowerOnTask()
        {
            if (OnPowerOnTaskHandler != null)
                OnPowerOnTaskHandler(null);

            _activePowerOnDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// Clearing HasRun lets every task be picked again by FindNextActiveTask on the new day.
        /// </summary>
        private void ResetActiveTasks()
        {
            lock (_tasks)
            {
                foreach (Task task in this._tasks)
                {
                    task.HasRun = false;
                }
            }
        }

        private void SetupMidNightRefresh()
        {
            // Create the one-shot mid-night refresh timer.
            _midNightRefreshTimer = new System.Timers.Timer();
            // Hook up the Elapsed event for the timer. 
            _midNightRefreshTimer.Elapsed += new ElapsedEventHandler(OnMidNightRefresh);
            _midNightRefreshTimer.AutoReset = false;

            GC.KeepAlive(_midNightRefreshTimer);
        }

        /// <summary>
        /// Arms the one-shot midnight timer for 00:00:05 tomorrow; DateTime.Parse with only a time
        /// gives that time on the current date.
        /// </summary>
        private void StartMidNightRefresh()
        {
            // Prepare today's date
            this._midNight = DateTime.Parse("00:00:05");
            this._midNight = this._midNight.AddDays(1); // Tomorrow Midnight

            // Calculate due interval in TimeSpan
            TimeSpan dueInterval = this._midNight.Subtract(DateTime.Now);
            // The value is in milliseconds, as Timer.Interval expects. Started
            // at 23:00:00, the interval is 3,605,000 ms (1 h 0 m 5 s).
            double dueTime = dueInterval.TotalMilliseconds;  // Milli-seconds
            _midNightRefreshTimer.Interval = dueTime;
            // Because the timer is one-shot, the next midnight only fires if this method runs
            // again, which Reset does at the end of each refresh.
            this._midNightRefreshTimer.Start();

            Console.WriteLine("MidNightRefresh scheduled for: {0}, event due in: {1:00}:{2:00}:{3:00}", _midNight.ToString(), dueInterval.Hours, dueInterval.Minutes, dueInterval.Seconds);
            log.InfoFormat("MidNightRefresh scheduled for: {0}, event due in: {1:00}:{2:00}:{3:00}", _midNight.ToString(), dueInterval.Hours, dueInterval.Minutes, dueInterval.Seconds);
        }

        private void OnMidNightRefresh(Object source, ElapsedEventArgs e)
        {
            // Goes through ResetIfRequired so the date check and the lock apply; a firing on a day
            // that has not yet changed does nothing.
            this.ResetIfRequired();
            
        }

        /// <summary>
        /// Called from ResetIfRequired while _midnightSync is held. HasRun is cleared before the
        /// one-second guard and Reset, so the rebuilt lists and the power-on recalculation see
        /// every task as not yet run.
        /// </summary>
        private void PerformMidNightRefresh()
        {
            Console.WriteLine("MidNightRefresh started {0}", DateTime.Now.ToString());
            log.InfoFormat("MidNightRefresh started {0}", DateTime.Now.ToString());

            // Stops timers so no task or performance event fires during the rebuild.
            this.Stop();

            // stop the wake-up call
            this.StopPowerOnTask();

            // make all tasks availabe to run again
            this.ResetActiveTasks();

            // Make sure mid-night has passed before rebuilding the schedule
            this.EnsureMidNightElapsed();
            
            // Restart timer and currentdate/last run time
            this.Reset();

            // Raised after Reset, so handlers see the schedule already rebuilt for the new day.
            if (OnMidNightRefreshHandler != null)
                OnMidNightRefreshHandler(this, new EventArgs());

            Console.WriteLine("MidNightRefresh completed {0}", DateTime.Now.ToString());
            log.InfoFormat("MidNightRefresh completed {0}", DateTime.Now.ToString());
        }

        /// <summary>
        /// Sleeps once for one second if the refresh timer fired before _midNight; it does not
        /// loop, so a firing more than a second early is still rebuilt early.
        /// </summary>
        private void EnsureMidNightElapsed()
        {
            // Determine if mid-night has elpased
            // by comparing the current datetime against the
            // midnight datetime
            if (DateTime.Now < this._midNight)
            {
                int milliSeconds = 1000;
                log.WarnFormat("Pausing to compensate for mid-night refresh timer inaccuracy: {0}ms", milliSeconds);
                Thread.Sleep(milliSeconds);
            }
        }

        /// <summary>
        /// Sorts each enabled task into exactly one working list: power-on tasks first, then
        /// performance tasks, then the rest if due today. Disabled tasks are skipped but still get
        /// their next active date calculated. The caller must clear the working lists first.
        /// </summary>
        private void CreateActiveTaskList()
        {
            // Two-minute margin: a power-on time at or before now plus two minutes counts as too
            // close. At 10:00, a wake-up at 10:01 is forced on to its next occurrence.
            DateTime now = DateTime.Now.AddMinutes(2);
            // AddTask and RemoveTask lock _tasks and may run on other threads while this
            // rebuild runs on a timer thread.
            lock (_tasks)
            {
                foreach(Task task in _tasks)
                {
                    // Get the next schedule for today
                    task.Schedule.CalculateNextActiveDate();

                    if (task.Enabled)
                    {
                        // Take care of the Wakeup command
                        if (task.Command is PowerOnCommand)
                        {
                            // A power-on task that already ran, or falls inside the margin, is
                            // moved to its next occurrence by CalculateNextActiveDateForce.
                            if (task.HasRun || task.Schedule.NextActiveDateTime <= now)
                                task.Schedule.CalculateNextActiveDateForce();

                            // DateTime.MaxValue means there is no next occurrence, so such a
                            // power-on task is not scheduled.
                            if (task.Schedule.NextActiveDateTime != DateTime.MaxValue)
                            {
                                _powerOnTasksActiveToday.Add(task);
                                ((PowerOnCommand) task.Command).WakeupTime = task.Schedule.NextActiveDateTime;
                            }
                            // Power-on tasks never enter _tasksActiveToday, so the task timer
                            // never fires them.
                            continue;
                        }

                        if (task.Schedule is PerfSchedule)
                        {
                            _perfCounterTasks.Add(task);
                            continue;
                        }
                        // Only the date is compared, so a task due later today is included even if
                        // its time has already passed; FindNextActiveTask skips past ones.
                        if (task.Schedule.NextActiveDateTime.Date == DateTime.Today.Date)
                        { 
                            _tasksActiveToday.Add(task);
                        }
                    }
                }

                // Sort the tasks in Schedule
                _tasks.Sort();
            }
            // These two lists are sorted outside the _tasks lock; the selection loops rely on this
            // sorted order to take the first suitable task.
            _tasksActiveToday.Sort();
            _powerOnTasksActiveToday.Sort();
        }

        /// <summary>
        /// Takes the first power-on task, in sorted order, whose next time is at least two minutes
        /// ahead. It passes that task, or null when none qualifies, to OnPowerOnTaskHandler.
        /// </summary>
        private void StartPowerOnTask()
        {
            DateTime now = DateTime.Now.AddMinutes(2);
            Task selTask = null;

            if (_powerOnTasksActiveToday != null && _powerOnTasksActiveToday.Count > 0)
            {
                // Check if any PowerOn tasks are already in place or they are older/less than current time
                foreach (Task task in _powerOnTasksActiveToday)
                {
                    if (task.Schedule.NextActiveDateTime >= now)
                    {
                        // An unchanged wake-up time returns early without raising the event, so a
                        // Reset with the same power-on schedule sends nothing.
                        if (DateTime.Compare(task.Schedule.NextActiveDateTime, this._activePowerOnDateTime) == 0)
                        {
                            log.DebugFormat("PowerOn task same as current, no need to re-schedule: {0}", task.Schedule.NextActiveDateTime.ToString());
                            return;     // no need to reschedule it again..
                        }

                        selTask = task;
                        this._activePowerOnDateTime = task.Schedule.NextActiveDateTime;
                        break;
                    }
                    log.DebugFormat("PowerOn task is within {0}mins of current time and will not be run: {1}", 2, task.Schedule.ScheduledDateTime);
                }
            }
            else
                this._activePowerOnDateTime = DateTime.MinValue;

            if (OnPowerOnTaskHandler != null)
                OnPowerOnTaskHandler(selTask);
        }

        /// <summary>
        /// Picks the first task in _tasksActiveToday whose ScheduledTime is still ahead of the
        /// current time of day. It then gathers every not-yet-run task with that same time into
        /// _activeTasks, so tasks due together fire in one timer event.
        /// </summary>
        private void FindNextActiveTask()
        {
            // Cleared first so an earlier group cannot leak into the new selection.
            this._activeTasks.Clear();

            DateTime now = DateTime.Now;
            DateTime moreThan = now.AddSeconds(5);		// if tasks are within next 5 seconds (allow for server/client delay), we should treat them as past task
            Task selTask = null;

            log.Debug("Find the next active task");
            foreach(Task task in _tasksActiveToday)
            {
                // Only the current _activeTask is skipped here once it has run; other run tasks at
                // the same time are filtered out by the HasRun check in the gathering loop.
                if (this._activeTask == task && task.HasRun == true)
                {
                    // This task has already run, skip it..
                    continue; 
                }
                // Gives the task today's date plus its time of day, which IsActiveTaskValid later
                // checks against. Only tasks visited before the loop breaks get this update.
                task.Schedule.ScheduledDateTime = DateTime.Today.AddTicks(task.ScheduledTime.Ticks);
                // A task due at exactly the current time of day counts as expired, not upcoming.
                if (task.ScheduledTime.CompareTo(DateTime.Now.TimeOfDay) > 0)
                {
                    selTask = task;
                    break;
                }
                else
                {
                    log.DebugFormat("Expired task: {0} Action: {1}", task.ScheduledTime, task.Command.Request);
                }
            }

            // Null when no task remains today; StartTaskTimer then arms nothing until the next
            // refresh.
            _activeTask = selTask;
            if (selTask != null)
            {
                foreach(Task task in _tasksActiveToday)
                {
                    // Gathers the whole group due at the selected time. With two unrun tasks at
                    // 14:30, both go into _activeTasks.
                    if (selTask.ScheduledTime == task.ScheduledTime && task.HasRun == false)
		            {
                        this._activeTasks.Add(task);
		            }
                }
            }

            this.UpdateStatusText();
        }


        /// <summary>
        /// One task gives "command, time"; several give "cmd1, cmd2, time (2 Tasks)". No group
        /// gives an empty string.
        /// </summary>
        private void UpdateStatusText()
        {
            string status;
            if (_activeTasks != null && _activeTasks.Count > 0)
            {
                if (_activeTasks.Count == 1)
                {
                    status = string.Format("{0}, {1}", _activeTasks[0].Command.ToString(), _activeTasks[0].ScheduledTime);
                    Console.WriteLine("Next scheduled task: {0}", status);
                    log.DebugFormat("Next scheduled task: {0}", status);
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (Task task in _activeTasks)
                    {
                        sb.Append(task.Command.ToString());
                        sb.Append(", ");
                    }
                    status = string.Format("{0}{1} ({2} Tasks)", sb.ToString(), this._activeTask.ScheduledTime, this._activeTasks.Count);
                    Console.WriteLine("Next scheduled task: {0}", status);
                    log.DebugFormat("Next scheduled task: {0}", status);
                }
                this._taskStatus = status;
            }
            else
            {
                this._taskStatus = "";
                log.Debug("There are no active tasks.");
            }
        }

        /// <summary>
        /// Arms the task timer only when _activeTask is still in the future. This keeps the
        /// interval positive, since Timer.Interval rejects zero or negative values.
        /// </summary>
        private void StartTaskTimer()
        {
            if (_activeTask != null && _activeTask.ScheduledTime > DateTime.Now.TimeOfDay)
            {
                // Calculate due interval in TimeSpan
                TimeSpan dueInterval = _activeTask.ScheduledTime.Subtract(DateTime.Now.TimeOfDay);
                double dueTime = dueInterval.TotalMilliseconds;  // Milli-seconds
                _tasktimer.Interval = dueTime;

                this._tasktimer.Start();

                Console.WriteLine("Schedule task event due in: {0:00}:{1:00}:{2:00}", dueInterval.Hours, dueInterval.Minutes, dueInterval.Seconds);
                log.DebugFormat("Schedule task event due in: {0:00}:{1:00}:{2:00}", dueInterval.Hours, dueInterval.Minutes, dueInterval.Seconds);
            }
            else
            {
                if (_activeTask != null)
                {
                    Console.WriteLine("Task timer can not start: Scheduled task has expired: {0}", _activeTask.ScheduledTime);
                    log.DebugFormat("Task timer can not start: Scheduled task has expired: {0}", _activeTask.ScheduledTime);
                }
                else
                {
                    Console.WriteLine("No active tasks to schedule...");
                    log.DebugFormat("No active tasks to schedule...");
                }
            }
        }
        
        // Specify what you want to happen when the Elapsed event is 
        // raised.
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            Console.WriteLine("ScheduleTask event raised at {0}", e.SignalTime);
            log.DebugFormat("ScheduleTask event raised at {0}", e.SignalTime);

            if (_activeTask != null)
            {
                // update so that none of them is run again
                foreach (Task task in _activeTasks)
                    task.HasRun = true;

                // A late firing, for example after a system pause, is raised as expired instead of
                // running the commands.
                if (this.IsActiveTaskValid())
                {
                    // then run the appropriate task
                    if (OnScheduledTaskListHandler != null)
                        OnScheduledTaskListHandler(this._activeTasks);
                }
                else
                { 
                    // If the active scheduled task is expired, 
                    // raise the expired task event
                    Console.WriteLine("Expired scheduled task at will not be run: {0}, Action: {1}: {2}", _activeTask.ScheduledTime, _activeTask.Command.Request, _activeTask.Command.ToString());
                    log.DebugFormat("Expired scheduled task at will not be run: {1}: {2}", _activeTask.ScheduledTime, _activeTask.Command.Request, _activeTask.Command.ToString());
                    if (OnExpiredTask != null)
                        OnExpiredTask(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Valid only if the task's ScheduledDateTime is today and the current time lies within the
        /// tolerance window around it. The window runs from ScheduledDateTime plus
        /// TIME_TOLERANCE_FROM seconds to plus TIME_TOLERANCE_TO seconds, both ends included.
        /// </summary>
        private bool IsActiveTaskValid()
        {
            if (_activeTask == null)
                return false;

            DateTime earlyTime = _activeTask.Schedule.ScheduledDateTime;
            DateTime lateTime = _activeTask.Schedule.ScheduledDateTime;
            DateTime timeNow = DateTime.Now;
            
            // A ScheduledDateTime from a previous day, left over from an earlier
            // FindNextActiveTask, is always rejected.
            if (_activeTask.Schedule.ScheduledDateTime.Date != DateTime.Today.Date)
                return false;
            
            earlyTime = earlyTime.AddSeconds(SelriRix.Share.Share.TIME_TOLERANCE_FROM);
            lateTime = lateTime.AddSeconds(SelriRix.Share.Share.TIME_TOLERANCE_TO);

            if (timeNow >= earlyTime && timeNow <= lateTime)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Registers every performance task with PerfCounterManager and starts it. With no such
        /// tasks, CounterCache is started instead, and the performance status becomes empty.
        /// </summary>
        private void StartPerfCounterTasks()
        {
            StringBuilder sbStatus = new StringBuilder();
            if (_perfCounterTasks.Count > 0)
            {
                foreach (Task task in _perfCounterTasks)
                {
                    PerfCounterManager.Instance().AddPerfTask(task);
                    // Each task adds "command, schedule" to the status text returned by GetStatus.
                    sbStatus.AppendFormat("{0}, {1}", task.Command.ToString(), task.Schedule.ToString());
                }
                
                PerfCounterManager.Instance().Start();
                this._perfStatus = sbStatus.ToString();
                log.Debug("Performance Counter Schedules started");
            }
            else
            {
                CounterCache.Instance().Start();
                this._perfStatus = "";
            }
        }

        /// <summary>
        /// Only stops the manager; its registered tasks stay until Reset or Clear calls
        /// PerfCounterManager.Clear.
        /// </summary>
        private void StopPerfCounterTasks()
        {
            log.Debug("Stopping Performance Counter Schedules...");
            PerfCounterManager.Instance().Stop();
        }

        /// <summary>
        /// Logging only; it writes one debug line per task in the master list and changes nothing.
        /// </summary>
        private void DisplayOrderedSchedules()
        {
            log.DebugFormat("All schedule tasks for this client: {0}", _tasks.Count);
            lock (_tasks)
            {
                foreach (Task task in _tasks)
                {
                    log.DebugFormat("Type: {0}, Time: {1}, Cmd: {2}, Enabled={3}, IsLocal={4}", task.Schedule.GetType().Name, task.Schedule.NextActiveDateTime, task.Command.ToString(), task.Enabled, task.IsLocal);
                }
            }
        }

        /// <summary>
        /// Logs the tasks due today with IsActiveToday from each schedule, for comparison with the
        /// list built by CreateActiveTaskList.
        /// </summary>
        private void DisplayActiveSchedules()
        {
            log.DebugFormat("Schedule tasks active today: {0}", _tasksActiveToday.Count);
            lock (_tasksActiveToday)
            {
                foreach (Task task in _tasksActiveToday)
                {
                    log.DebugFormat("Type: {0}, Time: {1}, Action: {2}, Active={3}, IsLocal={4}", task.Schedule.GetType().Name, task.Schedule.NextActiveDateTime,task.Command.ToString(), task.Schedule.IsActiveToday(), task.IsLocal);
                }
            }
        }

        /// <summary>
        /// Logs the power-on tasks with the next active times that CreateActiveTaskList may have
        /// forced forward.
        /// </summary>
        private void DisplayActivePowerOnSchedules()
        {
            log.DebugFormat("PowerOn schedule tasks active today: {0}", _powerOnTasksActiveToday.Count);
            lock (_powerOnTasksActiveToday)
            {
                foreach (Task task in _powerOnTasksActiveToday)
                {
                    log.DebugFormat("Type: {0}, Time: {1}, Action: {2}, IsLocal={3}", task.Schedule.GetType().Name, task.Schedule.NextActiveDateTime, task.Command.ToString(), task.IsLocal);
                }
            }
        }

        /// <summary>
        /// Logs the performance-counter tasks; no time is shown because PerfCounterManager runs
        /// them on their own schedules.
        /// </summary>
        private void DisplayPerfCounterSchedules()
        {
            log.DebugFormat("Performance Counter schedule tasks active today: {0}", _perfCounterTasks.Count);
            lock (_perfCounterTasks)
            {
                foreach (Task task in _perfCounterTasks)
                {
                    log.DebugFormat("Type: {0}, Action: {1}, IsLocal={2}", task.Schedule.GetType().Name, task.Command.ToString(), task.IsLocal);
                }
            }
        }

        #endregion
    }
}
