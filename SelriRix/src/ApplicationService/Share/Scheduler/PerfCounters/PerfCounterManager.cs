/*
 * Polls performance-counter schedules on a timer and raises an event for each task whose
 * conditions become satisfied. Tasks are added through AddPerfTask and dropped by Clear. Start
 * starts CounterCache's sampler and a timer ticking every SampleInterval milliseconds, and Stop
 * disposes it. Each tick copies cached counter values into every condition, then checks the
 * schedule. One lock on _tasks guards both task lists and the timer field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using log4net;
using SelriRix.Scheduler;

namespace SelriRix.ApplicationService.Share.Scheduler.PerfCounters
{
    /// <summary>
    /// Watches the tasks whose schedule is a PerfSchedule. Once a second it feeds each condition
    /// the counter's value from CounterCache and raises OnPerfCounterTaskHandler when a task's
    /// conditions become satisfied; the task is raised again only after they have lapsed.
    /// </summary>
    public class PerfCounterManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly PerfCounterManager _instance = new PerfCounterManager();

        /// <summary>
        /// Tasks whose Schedule is not a PerfSchedule may be added; CheckTasks skips them on every
        /// tick.
        /// </summary>
        private readonly List<Task> _tasks = new List<Task>();
        /// <summary>
        /// Tasks already raised during their current unbroken satisfied spell.
        /// </summary>
        private readonly List<Task> _satisfiedTasks = new List<Task>();
        private Timer _timer;

        public event ScheduledTaskHandler OnPerfCounterTaskHandler;

        private PerfCounterManager()
        {
        }

        public static PerfCounterManager Instance()
        {
            return _instance;
        }

        public void Clear()
        {
            lock (_tasks)
            {
                _tasks.Clear();
                _satisfiedTasks.Clear();
            }
        }

        public void AddPerfTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.Add(task);
            }
        }

        public void Start()
        {
            CounterCache.Instance().Start();
            lock (_tasks)
            {
                if (_timer == null)
                {
                    // A due time of 0 runs the first check at once, then every 1000 ms. Callbacks
                    // run on thread-pool threads, so a handler slower than the interval can
                    // overlap the next tick.
                    _timer = new Timer(CheckTasks, null, 0, CounterCache.SampleInterval);
                }
            }
        }

        public void Stop()
        {
            lock (_tasks)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void CheckTasks(object state)
        {
            List<Task> dueTasks = new List<Task>();

            lock (_tasks)
            {
                foreach (Task task in _tasks)
                {
                    PerfSchedule schedule = task.Schedule as PerfSchedule;
                    if (schedule == null)
                    {
                        continue;
                    }

                    foreach (CounterInfo counter in schedule.CounterList)
                    {
                        // Assigning Value resets the condition's held time when the reading fails
                        // the condition. A path read for the first time is registered with
                        // CounterCache during this call.
                        counter.Value = CounterCache.Instance()[counter.CounterPath];
                    }

                    if (!schedule.CheckAllSatisfied())
                    {
                        // For example, with conditions lasting 5 s, the task is raised on the
                        // first tick after 5 s and stays in the set; one failing reading removes
                        // it, and it fires again only after every duration has held anew.
                        _satisfiedTasks.Remove(task);
                    }
                    else if (!_satisfiedTasks.Contains(task))
                    {
                        _satisfiedTasks.Add(task);
                        dueTasks.Add(task);
                    }
                }
            }

            // Handlers run after the lock is released, so a handler may call AddPerfTask or Clear
            // without changing the list that is being enumerated. An exception from a handler is
            // logged and the remaining due tasks are still raised.
            foreach (Task task in dueTasks)
            {
                log.DebugFormat("Performance counter conditions satisfied: {0}", task.Schedule.ToString());
                // Copying the delegate means an unsubscribe between the null check and the call
                // cannot leave a null to invoke.
                ScheduledTaskHandler handler = OnPerfCounterTaskHandler;
                try
                {
                    if (handler != null)
                    {
                        handler(task);
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Exception handling performance counter task: {0}", ex.ToString());
                }
            }
        }
    }
}
