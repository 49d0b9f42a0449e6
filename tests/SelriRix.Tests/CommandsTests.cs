/*
 * Executes power, monitor and wake-timer commands and checks the lines they record, one per call,
 * in the log file named by SELRIRIX_NATIVE_LOG. Each test instance points the variable at its own
 * temporary path in the constructor, before any Execute, and deletes the file in Dispose.
 */
using System;
using System.IO;
using System.Threading;
using SelriRix.Commands.Management.Share;
using SelriRix.Messaging.Commands;
using Xunit;

namespace SelriRix.Tests
{
    // Commands that reach the native stand-in, which records each call in SELRIRIX_NATIVE_LOG
    public class CommandsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own log path; format N gives
        /// 32 hex digits without hyphens.
        /// </summary>
        private readonly string _log = Path.Combine(Path.GetTempPath(), "selririx-native-" + Guid.NewGuid().ToString("N") + ".log");

        public CommandsTests()
        {
            Environment.SetEnvironmentVariable("SELRIRIX_NATIVE_LOG", _log);
        }

        public void Dispose()
        {
            File.Delete(_log);
        }

        private string[] Calls()
        {
            // No log file yet means no calls were recorded, so an empty array is returned instead
            // of an exception.
            return File.Exists(_log) ? File.ReadAllLines(_log) : new string[0];
        }

        [Fact]
        public void PCPowerCommand_ForcedPowerOffReachesExitWindowsEx()
        {
            // Force.Yes is what the UI's check box writes
            new PCPowerCommand { Type = PCPowerFunctionTypes.PowerOff, Force = Force.Yes }.Execute();
            new MonitorCommands { Type = MonitorFunctionTypes.MonitorPowerOff }.Execute();

            string[] calls = Calls();
            // EWX_POWEROFF | EWX_FORCE, planned, after the shutdown privilege was enabled
            Assert.Contains("ExitWindowsEx 0xC 0x80000000", calls);
            // The privilege line must appear before the shutdown line in the log.
            Assert.True(Array.IndexOf(calls, "AdjustTokenPrivileges 0x70C 0 1 19 2") < Array.IndexOf(calls, "ExitWindowsEx 0xC 0x80000000"));
            // SC_MONITORPOWER, 2 = off
            Assert.Contains("SendMessage 0xFFFF 0x112 0xF170 2", calls);
        }

        [Fact]
        public void PowerOnCommand_RaisesPowerOnStartedWhenTheWakeTimerIsDue()
        {
            // This command is stopped before its wake time, so its handler must never fire while
            // the second command's timer runs.
            PowerOnCommand stopped = new PowerOnCommand { WakeupTime = DateTime.Now.AddSeconds(1) };
            bool stoppedFired = false;
            stopped.PowerOnStarted += () => stoppedFired = true;
            stopped.Execute();
            stopped.Stop();

            PowerOnCommand command = new PowerOnCommand { WakeupTime = DateTime.Now.AddSeconds(1) };
            ManualResetEvent started = new ManualResetEvent(false);
            command.PowerOnStarted += () => started.Set();
            command.Execute();

            // With a wake time one second ahead, nothing fires in the first 300 ms, but the event
            // arrives within five seconds.
            Assert.False(started.WaitOne(300));
            Assert.True(started.WaitOne(5000));
            Assert.False(stoppedFired);
            // The timer is set to resume the system from sleep
            Assert.Contains(Calls(), line => line.StartsWith("SetWaitableTimer ") && line.EndsWith(" 0 1"));
            Assert.Contains(Calls(), line => line.StartsWith("CancelWaitableTimer "));
        }
    }
}
