/*
 * Watches local processes by name and raises ProcessCompleted when a watched one exits.
 * NotifyProcessCompleted looks up the running processes and hooks Exited on the first one whose
 * handle differs from the last one hooked. It records that process in a wait list keyed by the
 * upper-case name. _process_Exited removes the entry and raises the event. Reset clears the wait
 * list but leaves the Exited handlers attached, so a process already hooked still raises the
 * event. Instance() hands out the one shared object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace SelriRix.DesktopService.Processing
{
    public class ProcessManager
    {
        private static readonly ILog log =
                  LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Raised with the upper-case process name string as the sender and empty EventArgs, not
        /// with the Process itself.
        /// </summary>
        public event EventHandler ProcessCompleted;

        private static ProcessManager _instance;
        /// <summary>
        /// Upper-case names of watched processes, each mapped to the one Process whose Exited event
        /// is hooked; access is guarded by locking the dictionary itself.
        /// </summary>
        private Dictionary<string, Process> _waitingProcesses;
        /// <summary>
        /// Handle of the process most recently hooked, starting at IntPtr.Zero; later calls skip
        /// any process with this handle.
        /// </summary>
        private IntPtr _currentHandle;

        private ProcessManager()
        {
            _waitingProcesses = new Dictionary<string, Process>();
            _currentHandle = IntPtr.Zero;
        }

        public static ProcessManager Instance()
        {
            if (_instance == null) { _instance = new ProcessManager(); }
            return _instance;
        }

        public bool IsProcessRunning(string processName)
        {
            // GetProcessesByName matches names without the extension, so an upper-case ".EXE" is
            // stripped first; true means at least one process matched.
            processName = processName.Replace(".EXE", "");
            Process[] procs = Process.GetProcessesByName(processName);

            if (procs != null && procs.Length > 0)
            {
                return true;
            }

            return false;
        }

        public void NotifyProcessCompleted(string processName)
        {
            try
            {
                processName = processName.Replace(".EXE", "");
                Process[] procs = Process.GetProcessesByName(processName);

                // A name already in the wait list is skipped, so each name has at most one watched
                // process and AddWaitProcess never gets a duplicate key from this path. The key is
                // upper case, as _process_Exited removes it.
                if (procs != null && procs.Length > 0 && !_waitingProcesses.ContainsKey(processName.ToUpper()))
                {
                    foreach (Process p in procs)
                    {
                        // Only the first live process with a new handle is hooked; the break means
                        // other processes with the same name are not watched.
                        if (p.Handle != _currentHandle && !p.HasExited)
                        {
                            _currentHandle = p.Handle;

                            p.EnableRaisingEvents = true;
                            p.Exited += new EventHandler(_process_Exited);
                            AddWaitProcess(processName.ToUpper(), p);
                            break;
                        }
                        else
                        {
                            log.WarnFormat("Handle is same as previous, continue find next process: {0}", p.Handle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example from reading Handle of a process this account cannot
                // open, is logged, and nothing further is added.
                log.ErrorFormat("Error NotifyProcessCompleted for process: {0}, {1}", processName, ex.ToString());
            }
        }

        public void Reset()
        {
            try
            {
                lock (_waitingProcesses)
                {
                    _waitingProcesses.Clear();
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error resetting ProcessManager: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Runs when a hooked process ends, and may run on a thread-pool thread, hence the locks in
        /// Add and Remove. The entry is removed before listeners are told, so a handler can call
        /// NotifyProcessCompleted again for the same name.
        /// </summary>
        void _process_Exited(object sender, EventArgs e)
        {
            try
            {
                Process p = sender as Process;
                string processName = p.ProcessName.Replace(".EXE", "").ToUpper();

                log.InfoFormat("Process has completed: {0}", p.ProcessName);
                RemoveWaitProcess(processName);

                if (ProcessCompleted != null)
                {
                    ProcessCompleted(processName, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error process exit: {0}", ex.ToString());
            }
        }

        private void AddWaitProcess(string processName, Process waitProcess)
        {
            lock (_waitingProcesses)
            {
                // Dictionary.Add throws on a duplicate key, so callers check the name first, as
                // NotifyProcessCompleted does.
                _waitingProcesses.Add(processName, waitProcess);
            }
        }

        private void RemoveWaitProcess(string processName)
        {
            lock (_waitingProcesses)
            {
                if (_waitingProcesses.ContainsKey(processName))
                {
                    _waitingProcesses.Remove(processName);
                }
            }
        }

    }
}
