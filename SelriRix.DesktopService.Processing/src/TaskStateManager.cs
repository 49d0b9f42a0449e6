/*
 * Runs scheduled tasks for a desktop service and tracks each one's state, keyed by task ID. A task
 * is checked against the keep-active time, its dependency and running-process conditions, and
 * client presence. It is then either warned to a connected client, with a timer that runs it when
 * the warning period ends, or executed at once. Each completion rescans tasks in
 * WaitingForPreConditions and passes them back through ProcessScheduleTask; ProcessManager's
 * ProcessCompleted event triggers the same rescan. The three dictionaries hold all shared state
 * and are emptied when ResetIfRequired sees that the calendar day has changed.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using SelriRix.Scheduler;
using SelriRix.Messaging.Commands;
using SelriRix.Share;
using SelriRix.Messaging;
using SelriRix.ApplicationService.Share;
using System.Timers;

namespace SelriRix.DesktopService.Processing
{
    public class TaskStateManager
    {
        #region "Declarations"
        /// <summary>
        /// Created on the first call to Instane and returned by every later call.
        /// </summary>
        private static TaskStateManager _instance;
        /// <summary>
        /// Last recorded state per task ID; PreConditionsMet compares these values with the &lt;
        /// operator, so the declaration order of TaskState defines which state counts as further
        /// along.
        /// </summary>
        private Dictionary<string, TaskState> _taskStates;
        /// <summary>
        /// Task objects by ID, so that timers and client responses carrying only an ID can find the
        /// task to run or re-warn.
        /// </summary>
        private Dictionary<string, Task> _tasks;
        /// <summary>
        /// At most one warning timer per task ID; RemoveWarningTimer stops a timer before dropping
        /// its entry.
        /// </summary>
        private Dictionary<string, WarningTaskTimer> _warningTimers;
        /// <summary>
        /// The day the current states belong to; ResetIfRequired compares it with today.
        /// </summary>
        private DateTime _currentDate;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region "Constructor"
        private TaskStateManager()
        {
            _taskStates = new Dictionary<string, TaskState>();
            _tasks = new Dictionary<string, Task>();
            _warningTimers = new Dictionary<string, WarningTaskTimer>();
            _currentDate = DateTime.Today;

            // Tasks blocked by a running process are retried through this subscription when
            // ProcessManager reports a completed process.
            ProcessManager.Instance().ProcessCompleted += new EventHandler(ProcessManager_ProcessCompleted);
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// The first call runs the constructor, which also subscribes to ProcessManager, so
        /// ProcessManager.Instance() must be usable at that point.
        /// </summary>
        public static TaskStateManager Instane()
        {
            if (_instance == null)
            {
                _instance = new TaskStateManager();
            }

            return _instance;
        }

        public void ResetIfRequired()
        {
            // Only the date is compared, so the first call after midnight clears everything, even
            // if tasks from the previous day are still waiting or warned.
            if (_currentDate.Date != DateTime.Today.Date)
            {
                 log.Info("About to reset TaskStateManager..");

                 Reset();
                 // Updated even when Reset logged an exception, because Reset catches its own
                 // errors, so a failed reset is not retried the same day.
                 _currentDate = DateTime.Today;
            }
        }
        
        public void ProcessNewScheduleTask(Task task)
        {
            // New tasks are always stored in _tasks, overwriting any earlier task with the same
            // ID.
            ProcessScheduleTask(task, false);
        }

        /// <summary>
        /// The checks run in a fixed order: keep-active, store, preconditions, skip-if-no-client,
        /// run-only-if-no-client, then warn or execute. Pending retries pass checkPendingTask as
        /// true because their task is already stored.
        /// </summary>
        public void ProcessScheduleTask(Task task, bool checkPendingTask)
        {
            try
            {
                // While KeepActiveTime is in the future every task is stopped, including pending
                // retries. A new task stopped here gets a state but is not stored in _tasks.
                if (DesktopStatic.KeepActiveTime > DateTime.Now)
                {
                    log.DebugFormat("Task will not run since Keep Active has been set, Task: {0}, {1}", task.ID, task.Command.ToString());
                    UpdateTaskState(task.ID, TaskState.ExecutionStoppedByUser);
                    return;
                }

                // Add new task the taskstatemanager, for existing tasks ie. Pending tasks, it will already have been added.
                // causing this process run twice.
                if (!checkPendingTask)
                {
                    AddTask(task);
                }

                // First check pre-conditions
                if (!PreConditionsMet(task))
                {
                    // PreConditionsMet has already recorded WaitingForPreConditions when a
                    // condition is unmet, so the rescan that runs after later completions will
                    // pick this task up again.
                    return;
                }

                if (task.Command.ExecutionTargetEnum == ExecutionTargetEnum.Client && !DesktopStatic.DesktopClientConnected() && task.Skip)
                {
                    Console.WriteLine("Task skipped because client is not running and Skip is enabled.: {0}", task.Command.ToString());
                    log.InfoFormat("Task skipped because client is not running and Skip is enabled. Task: {0}, New state: {1}", task.ID, TaskState.ExecutionCompleted.ToString());
                    // Marked completed rather than stopped, so tasks that depend on this one can
                    // still meet their conditions.
                    UpdateTaskState(task.ID, TaskState.ExecutionCompleted);
                    CheckWaitingForPreConditionTasks();
                    return;
                }

                // A task with RunClientNotRunning runs only when no desktop client is connected.
                if (task.RunClientNotRunning && DesktopStatic.DesktopClientConnected())
                {
                    Console.WriteLine("Task stopped because client is running and 'Run if not logged in' is checked: {0}", task.Command.ToString());
                    log.InfoFormat("Task stopped because client is running and 'Run if not logged in' is checked. Task: {0}, New state: {1}", task.ID, TaskState.ExecutionStoppedByUser.ToString());
                    UpdateTaskState(task.ID, TaskState.ExecutionStoppedByUser);
                    return;
                }

                // With no client connected the task runs immediately, even if WarnUser is set.
                if (DesktopStatic.DesktopClientConnected() && task.Warning.WarnUser)
                {
                    WarnClient(task);
                }
                else
                {
                    ExecuteTask(task);
                }
            }
            catch (Exception ec)
            {
                // The exception is logged and swallowed, and the task keeps whichever state was
                // last set.
                log.ErrorFormat("Exception processing new scheduled task Id: {0}, {1}", task.ID, ec.ToString());
            }
        }

        public void ProcessWarningResponse(CommandBase command)
        {
            try
            {
                // A command that is not a WarningResponseCommand gives null here; the
                // NullReferenceException that follows is caught and logged below.
                WarningResponseCommand responseCmd = command as WarningResponseCommand;
                log.InfoFormat("WarningResponse recieved: {0}", responseCmd.ToString());

                // Response types not listed fall through without changing any state.
                switch (responseCmd.WarningReponseType)
                {
                    case WarningResponseEnum.RunNow:
                        RunNow(responseCmd);
                        break;

                    case WarningResponseEnum.Stop:
                        StopTask(responseCmd);
                        break;

                    case WarningResponseEnum.Postpone:
                        PostponeTask(responseCmd);
                        break;
                   
                    case WarningResponseEnum.ExecutionCompleted:
                        // Shares the handler used for CommandExited. Client-run RunProgram and
                        // Script tasks, which ExecuteTask leaves in ExecutionStarted, are moved to
                        // ExecutionCompleted through this case.
                        Command_Completed(responseCmd.ID);
                        break;
               }
            }
            catch (Exception ec)
            {
                log.ErrorFormat("Exception processing Warning response: {0}", ec.ToString());
            }
        }
        #endregion

        #region "Private Methods"
        /// <summary>
        /// Clears states, tasks and timers, then resets ProcessManager; each collection is locked
        /// only while it is cleared.
        /// </summary>
        private void Reset()
        {
            log.DebugFormat("Reset started");

            try
            {
                lock (_taskStates)
                {
                    _taskStates.Clear();
                }

                lock (_tasks)
                {
                    _tasks.Clear();
                }

                lock (_warningTimers)
                {
                    // Pending timers are stopped, so none fires later for a cleared task.
                    foreach (WarningTaskTimer warningTimer in _warningTimers.Values)
                    {
                        warningTimer.StopTimer();
                    }
                    _warningTimers.Clear();
                }

                ProcessManager.Instance().Reset();

                log.DebugFormat("Reset completed");
            }
            catch (Exception ec)
            {
                log.ErrorFormat("Exception resetting TaskStateManager: {0}", ec.ToString());
            }
        }

        private bool PreConditionsMet(Task task)
        {
            // Returns true quickly when there are no enabled task conditions and process
            // conditions are disabled.
            if ((task.Conditions == null || task.Conditions.Count == 0 || !task.Conditions.ConditionsEnabled)
                && !task.ProcessConditionsEnabled)
            {
                return true;
            }

            // Task conditions count only when present and enabled, as in the check above.
            if (task.Conditions != null && task.Conditions.ConditionsEnabled)
            {
                foreach (string taskConditionId in task.Conditions)
                {
                    // A dependency with no recorded state fails. For example, if the condition
                    // requires task A to reach ExecutionCompleted and A has no entry yet, this
                    // task waits.
                    if (!_taskStates.ContainsKey(taskConditionId) || _taskStates[taskConditionId] < task.Conditions[taskConditionId])
                    {
                        log.InfoFormat("Condition not met for: {0}, Task Id: {1}, Task Condition Id: {2} minimum required state: {3}"
                                                    , task.Command.ToString(), task.ID, taskConditionId, task.Conditions[taskConditionId].ToString());

                        UpdateTaskState(task.ID, TaskState.WaitingForPreConditions);
                        return false;
                    }
                }
            }

            // Runs only when process conditions are enabled and the string is non-empty; the names
            // are used exactly as split, with any surrounding spaces kept.
            if (task.ProcessConditionsEnabled && task.ProcessConditions != null && task.ProcessConditions.Length > 0)
            {
                try
                {
                    // For example, "a,b" yields the names "a" and "b", which are checked in that
                    // order; the first running process stops the check.
                    string[] processList = task.ProcessConditions.Split(",".ToCharArray());

                    for (int i=0; i < processList.Length; i++) 
                    {
                        string processName = processList[i];
         
                        if (ProcessManager.Instance().IsProcessRunning(processName))
                        {
                            // ProcessManager is told about the blocking process; its
                            // ProcessCompleted event, subscribed in the constructor, is what later
                            // starts the rescan.
                            ProcessManager.Instance().NotifyProcessCompleted(processName);

                            log.InfoFormat("Process Condition not met for: {0}, Task Id: {1}, Process running: {2}"
                                                        , task.Command.ToString(), task.ID, processName);

                            UpdateTaskState(task.ID, TaskState.WaitingForPreConditions);
                            return false;
                        }
                    }
                }
                catch(Exception ex)
                {
                    log.ErrorFormat("Error processing process conditions:{0}", ex.ToString());
                    // Returning false here does not set WaitingForPreConditions, so a new task
                    // that fails this way is not picked up by the rescan.
                    return false;
                }
            }

            return true;           
        }
    
         private void ProcessManager_ProcessCompleted(object sender, EventArgs e)
        {
            log.Debug("Process completed...");
            // Any finished process may unblock tasks waiting on process conditions, so all waiting
            // tasks are rechecked.
            CheckWaitingForPreConditionTasks();
        }

        /// <summary>
        /// Also called again when a postponed warning period ends, so each postponement produces
        /// another warning and a fresh timer.
        /// </summary>
        private void WarnClient(Task task)
        {
            // Client is running warn the user
            WarningCommand warningCommand = new WarningCommand(task.ID
                                                             , task.Warning.WarningMessage
                                                             , task.Warning.WarnPeriod
                                                             , task.Warning.VocalWarning);

            warningCommand.Description = task.Command.ToString();

            log.DebugFormat("Warn client before executing: {0}", warningCommand.ToString());
            DesktopStatic.SendMessageToClient(warningCommand);

            // Set before the timer starts, so an elapsed timer never sees an older state.
            UpdateTaskState(task.ID, TaskState.WarningSentToClient);

            // Start the Warning Timer which will run the task once the warning period elapses
            StartWarningTimer(task);
        }

        /// <summary>
        /// Any exception is logged, leaving the task in WarningSentToClient with no timer to run
        /// it.
        /// </summary>
        private void StartWarningTimer(Task task)
        {
            try
            {
                WarningTaskTimer warningTimer = new WarningTaskTimer(task.ID, task.Warning.WarnPeriod);
                warningTimer.OnWarnElasped += new WarningTaskTimer.WarnElaspedDelegate(warningTimer_OnWarnElasped);
                // Registered before starting, so RemoveWarningTimer can find and stop it once it
                // is running.
                AddWarnngTimer(task.ID, warningTimer);
                warningTimer.StartTimer();

                log.DebugFormat("Started WarningTaskTimer for taskId: {0}, for: {1}ms", task.ID, warningTimer.WarnPeriod);
            }
            catch (Exception ec)
            {
                log.ErrorFormat("Exception starting WarningTaskTimer for taskId: {0}, {1}", task.ID, ec.ToString());
            }
        }

        private void warningTimer_OnWarnElasped(string taskId)
        {
            log.DebugFormat("WarningTaskTimer has elapsed for taskId: {0}", taskId);

            // If the Warning Timer has expired and the User hasn't selected an option, execute the command
            // otherwise Postpone has been called, so stop the timer and display the warning
            RemoveWarningTimer(taskId);

            // PostponeTask sets ExecutionPostponed before restarting the timer, so an elapse in
            // that state means the postpone period is over.
            if (_taskStates[taskId] == TaskState.ExecutionPostponed)
            {
                Task task = _tasks[taskId];
                WarnClient(task);
            }
            else
            {
                ExecuteTask(taskId);
            }
        }

        /// <summary>
        /// The timer is stopped before execution so that it cannot run the task a second time.
        /// </summary>
        private void RunNow(WarningResponseCommand responseCmd)
        {
            RemoveWarningTimer(responseCmd.ID);
            ExecuteTask(responseCmd.ID);
        }

        private void StopTask(WarningResponseCommand responseCmd)
        {
            log.DebugFormat("TaskId Stopped by user: {0}", responseCmd.ID);

            // Stop the warning timer and move the state to stopped.
            RemoveWarningTimer(responseCmd.ID);
            // Tasks waiting on this one are not rechecked here; ExecutionStoppedByUser is a final
            // state that the rescan never revisits.
            UpdateTaskState(responseCmd.ID, TaskState.ExecutionStoppedByUser);
        }

        private void PostponeTask(WarningResponseCommand responseCmd)
        {
            log.DebugFormat("TaskId postponed by user: {0}, Postpone: {1}", responseCmd.ID, responseCmd.PostponePeriod.ToString());

            // Move the state to postpone and restart the warning timer
            UpdateTaskState(responseCmd.ID, TaskState.ExecutionPostponed);
            PostponeWarningTimer(responseCmd);
        }

        /// <summary>
        /// Unknown IDs and null entries are ignored, for example for a timer or response that
        /// arrives after Reset.
        /// </summary>
        private void ExecuteTask(string taskId)
        {
            if (_tasks.ContainsKey(taskId))
            {
                Task task = _tasks[taskId];
                if (task != null)
                {
                    ExecuteTask(task);
                }
            }
        }

        private void ExecuteTask(Task task)
        {
            try
            {
                Console.WriteLine("ExecutionTarget: {0}", task.Command.ExecutionTargetEnum.ToString());
                log.DebugFormat("ExecutionTarget: {0} for TaskID: {1}", task.Command.ExecutionTargetEnum.ToString(), task.ID);

                // Set before dispatch, so a state of ExecutionStarted may belong to a command that
                // threw below.
                UpdateTaskState(task.ID, TaskState.ExecutionStarted);

                ExecutionTargetEnum excecutionTarget;
                // Command_Completed receives a task ID when a command exits; the command carries
                // that ID from here.
                task.Command.TaskId = task.ID;

                // Both and Auto mean the client when one is connected, and the service otherwise.
                if (task.Command.ExecutionTargetEnum == ExecutionTargetEnum.Both || task.Command.ExecutionTargetEnum == ExecutionTargetEnum.Auto)
                {
                    if (DesktopStatic.DesktopClientConnected())
                    {
                        excecutionTarget = ExecutionTargetEnum.Client;
                    }
                    else
                    {
                        excecutionTarget = ExecutionTargetEnum.Service;
                    }
                }
                else
                {
                    excecutionTarget = task.Command.ExecutionTargetEnum;
                }

                if (excecutionTarget == ExecutionTargetEnum.Client)
                {
                    DesktopStatic.SendMessageToClient(task.Command);
                    // Other client commands count as completed as soon as they are sent;
                    // RunProgram and Script wait for the client's ExecutionCompleted response.
                    if (!(task.Command is RunProgramCommand || task.Command is ScriptCommand))
                    {
                        UpdateTaskState(task.ID, TaskState.ExecutionCompleted);
                        CheckWaitingForPreConditionTasks();
                    }
                }
                else if (excecutionTarget == ExecutionTargetEnum.Service)
                {
                    Console.WriteLine("About to execute command: {0}", task.Command.ToString());
                    log.DebugFormat("About to execute command: {0}, TaskID: {1}", task.Command.ToString(), task.ID);

                    // WakeOnLAN runs synchronously and then completes. RunProgram and Script
                    // complete through CommandExited. Any other command is started asynchronously
                    // and marked completed without waiting for it to finish.
                    switch (task.Command.Request)
                    {
                        case RequestType.WakeOnLAN:
                            WakeOnLAN(task);
                            UpdateTaskState(task.ID, TaskState.ExecutionCompleted);
                            CheckWaitingForPreConditionTasks();
                            break;

                        case RequestType.RunProgram:
                            RunProgram(task);
                            break;

                        case RequestType.Script:
                            RunScript(task);
                            break;

                        default:
                            StartCommand(task.Command);
                            UpdateTaskState(task.ID, TaskState.ExecutionCompleted);
                            CheckWaitingForPreConditionTasks();
                            break;
                    }
                }
            }
            catch (Exception ec)
            {
                log.ErrorFormat("Execption when executing command: {0}", ec.ToString());
            }
      }

        private void WakeOnLAN(Task task)
        {
            WakeOnLANCommand wakeOnLANCommand = task.Command as WakeOnLANCommand;
            
            // The client list is built only once: clients in the command's groups are fetched and
            // each one's active NIC address, mask and MAC are added.
            if (!wakeOnLANCommand.ClientsLoaded)
            {
                List<int> groupIdList = wakeOnLANCommand.GroupIdList;
                Clients clients = ApplicationServiceProxy.Instance().GetClientsInGroups(groupIdList);

                foreach (Client client in clients)
                {
                    wakeOnLANCommand.AddClient(client.ActiveNIC.IPAddress, client.ActiveNIC.SubnetMask, client.ActiveNIC.MAC);
                }
            }

            wakeOnLANCommand.Execute();
        }

        /// <summary>
        /// BeginInvoke returns at once, so the completion state is set later, on another thread, by
        /// Command_Completed through CommandExited.
        /// </summary>
        private void RunProgram(Task task)
        {
            RunProgramCommand runProgramCommand = task.Command as RunProgramCommand;

            // Start an asynchronous invocation of the command..
            runProgramCommand.CommandExited += new CommandBase.CommandExitedDelegate(Command_Completed);

            log.DebugFormat("Start asynchronous command execution: {0}", runProgramCommand.ToString());

            AsyncMethodInvoker methodInvoker = new AsyncMethodInvoker(runProgramCommand.Execute);
            methodInvoker.BeginInvoke(null, null);

            log.DebugFormat("Waiting for command to complete: {0}, TaskId: {1}", runProgramCommand.ToString(), task.ID);
        }


        private void RunScript(Task task)
        {
            ScriptCommand scriptCommand = task.Command as ScriptCommand;
            // The script sources must be set before Execute runs asynchronously below.
            scriptCommand.ScriptSourceList = DesktopStatic.ScriptList;

            // Start an asynchronous invocation of the command..
            scriptCommand.CommandExited += new CommandBase.CommandExitedDelegate(Command_Completed);

            log.DebugFormat("Start asynchronous command execution: {0}", scriptCommand.ToString());

            AsyncMethodInvoker methodInvoker = new AsyncMethodInvoker(scriptCommand.Execute);
            methodInvoker.BeginInvoke(null, null);

            log.DebugFormat("Waiting for command to complete: {0}, TaskId: {1}", scriptCommand.ToString(), task.ID);
        }

        /// <summary>
        /// Can run on an asynchronous command thread or from a client response; it then rechecks
        /// waiting tasks on that same thread.
        /// </summary>
        private void Command_Completed(string taskId)
        {
            log.DebugFormat("TaskId has exited: {0}", taskId);
            UpdateTaskState(taskId, TaskState.ExecutionCompleted);
            CheckWaitingForPreConditionTasks();
        }

        /// <summary>
        /// Execution continues after this method returns; nothing observes when it finishes, which
        /// is why the caller marks the task completed right away.
        /// </summary>
        private void StartCommand(CommandBase command)
        {
            // Start an asynchronous invocation of the command..
            log.DebugFormat("Start Command Execution Asynchronously: {0}", command.ToString());

            AsyncMethodInvoker methodInvoker = new AsyncMethodInvoker(command.Execute);
            methodInvoker.BeginInvoke(null, null);

            log.DebugFormat("End Command execution: {0}", command.ToString());
        }

        /// <summary>
        /// A duplicate ID replaces the stored task, so a later schedule of the same ID runs the
        /// newer task.
        /// </summary>
        private void AddTask(Task task)
        {
            try
            {
                if (_tasks.ContainsKey(task.ID))
                {
                    _tasks[task.ID] = task;
                }
                else
                {
                    _tasks.Add(task.ID, task);
                }
            }
            catch (Exception ec)
            {
                log.ErrorFormat("Exception adding task to TaskStateManager: taskId: {0}, {1}", task.ID, ec.ToString());
            }
        }

        /// <summary>
        /// Inserts or overwrites, so a task can move from any state to any other; no transitions
        /// are enforced here.
        /// </summary>
        private void UpdateTaskState(string taskId, TaskState state)
        {
            // Timer threads, command exits and client calls update the states concurrently.
            lock (_taskStates)
            {
                if (_taskStates.ContainsKey(taskId))
                {
                    _taskStates[taskId] = state;
                }
                else
                {
                    _taskStates.Add(taskId, state);
                }
            }
        }

        /// <summary>
        /// A second timer for the same ID replaces the stored one in the dictionary.
        /// </summary>
        private void AddWarnngTimer(string taskId, WarningTaskTimer warningTimer)
        {
            try
            {
                lock (_warningTimers)
                {
                    if (_warningTimers.ContainsKey(taskId))
                    {
                        _warningTimers[taskId] = warningTimer;
                    }
                    else
                    {
                        _warningTimers.Add(taskId, warningTimer);
                    }
                }
            }
            catch (Exception ec)
            {
                log.ErrorFormat("Exception adding warningTaskTimer to TaskStateManager: taskId: {0}, {1}", taskId, ec.ToString());
            }
        }

        private void RemoveWarningTimer(string taskId)
        {
            lock (_warningTimers)
            {
                if (_warningTimers.ContainsKey(taskId))
                {
                    // Stopped before removal so that an elapse cannot fire for a task whose
                    // warning was already answered; an unknown ID does nothing.
                    _warningTimers[taskId].StopTimer();
                    _warningTimers.Remove(taskId);
                }
            }
        }

        private void PostponeWarningTimer(WarningResponseCommand responseCmd)
        {
            lock (_warningTimers)
            {
                if (_warningTimers.ContainsKey(responseCmd.ID))
                {
                    // The same timer is restarted with the user's postpone period, and its elapse
                    // handler then re-warns instead of executing.
                    _warningTimers[responseCmd.ID].Restart(responseCmd.PostponePeriod);
                }
            }
        }

        private void CheckWaitingForPreConditionTasks()
        {
            // For all waiting for pre-condition tasks, check the conditions to see whether any of the
            // tasks can continue to be processed..
            Dictionary<string, TaskState> watingForPreConditionList = GetTasksWithState(TaskState.WaitingForPreConditions);

            log.DebugFormat("Tasks waiting for pre-conditions to be satisfied: {0}", watingForPreConditionList.Count);

            foreach (KeyValuePair<string, TaskState> keyValue in watingForPreConditionList)
            {
                // The current state is checked, not the snapshot's: a task run earlier in this
                // loop can already have started this one.
                if (_taskStates[keyValue.Key] == TaskState.WaitingForPreConditions)
                {
                    Task task = _tasks[keyValue.Key];
                    
                    // Passing true stops the task from being stored again; a task that still fails
                    // its conditions stays in WaitingForPreConditions for the next rescan.
                    ProcessScheduleTask(task, true);
                }
            }
        }

        /// <summary>
        /// Copies the matching entries under the lock, so callers can iterate the result while
        /// other threads update states.
        /// </summary>
        private Dictionary<string, TaskState> GetTasksWithState(TaskState state)
        {
            Dictionary<string, TaskState> filteredDictionary = new Dictionary<string, TaskState>();

            lock (_taskStates)
            {
                foreach (KeyValuePair<string, TaskState> keyValue in _taskStates)
                {
                    if (keyValue.Value == state)
                    {
                        filteredDictionary.Add(keyValue.Key, keyValue.Value);
                    }
                }
            }

            return filteredDictionary;
        }

        #endregion
    }
}
