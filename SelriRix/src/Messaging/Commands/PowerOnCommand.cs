using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using log4net;
using SelriRix.Commands.Management.Native;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// Wakes the PC at WakeupTime: Execute arms a waitable timer that resumes the system, and
    /// PowerOnStarted is raised when the timer fires. Stop cancels it.
    /// </summary>
    [DataContract]
    public class PowerOnCommand : CommandBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Milliseconds between checks for Stop while waiting for the timer
        private const uint WaitSliceMs = 1000;

        public delegate void PowerOnStartedDelegate();
        public event PowerOnStartedDelegate PowerOnStarted;

        // The armed timer; replaced by each Execute, cleared by Stop, so an old wait ends on its own
        private volatile object _activeTimer;

        public PowerOnCommand() : base(RequestType.PowerOn)
        {
        }

        [DataMember]
        public DateTime WakeupTime { get; set; }

        public override void Execute()
        {
            Stop();

            IntPtr timer = Win32.CreateWaitableTimer(IntPtr.Zero, true, null);
            long dueTime = WakeupTime.ToFileTimeUtc();
            if (!Win32.SetWaitableTimer(timer, ref dueTime, 0, IntPtr.Zero, IntPtr.Zero, true))
            {
                log.ErrorFormat("Could not set the wake-up timer for {0}", WakeupTime);
                Win32.CloseHandle(timer);
                return;
            }
            object active = timer;
            _activeTimer = active;
            log.DebugFormat("Wake-up timer set for {0}", WakeupTime);

            Thread waitThread = new Thread(() => WaitForTimer(timer, active));
            waitThread.IsBackground = true;
            waitThread.Name = "PowerOn " + WakeupTime.ToString("s");
            waitThread.Start();
        }

        // Cancel the wake-up timer
        public void Stop()
        {
            object active = _activeTimer;
            _activeTimer = null;
            if (active != null)
            {
                Win32.CancelWaitableTimer((IntPtr)active);
            }
        }

        private void WaitForTimer(IntPtr timer, object active)
        {
            try
            {
                while (_activeTimer == active)
                {
                    if (Win32.WaitForSingleObject(timer, WaitSliceMs) == Win32.WAIT_OBJECT_0)
                    {
                        if (_activeTimer != active)
                        {
                            break;
                        }
                        _activeTimer = null;
                        // Keep the system awake after a timed resume
                        Win32.SetThreadExecutionState(ExecutionState.SystemRequired);
                        log.DebugFormat("Wake-up timer fired for {0}", WakeupTime);
                        PowerOnStartedDelegate handler = PowerOnStarted;
                        if (handler != null)
                        {
                            handler();
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error waiting for wake-up timer: {0}", e.ToString());
            }
            finally
            {
                Win32.CloseHandle(timer);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", base.ToString(), WakeupTime);
        }
    }
}
