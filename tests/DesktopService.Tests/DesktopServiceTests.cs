/*
 * Exercises the desktop service end to end through a shared fixture: commands are sent as if from
 * the server or from the connected client, and each test then waits for a visible effect. That
 * effect is a file made by a "touch" program, a message reaching the client, an entry in the
 * fixture's native call record, or a changed static field. Tasks are built by ProgramTask, given
 * schedules, conditions or warnings, and handed either to the TaskStateManager singleton or to the
 * client's local schedules. DesktopStatic and the singleton are shared by all tests, so the
 * constructor resets the keep-active time before each one. Touch gives every test fresh file
 * names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DesktopClient;
using SelriRix.ApplicationService.Processing;
using SelriRix.ApplicationService.Share;
using SelriRix.Commands.Management.Share;
using SelriRix.Commands.Management.WOL;
using SelriRix.DesktopService.Processing;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Scheduler.Schedules;
using Xunit;
using Task = SelriRix.Scheduler.Task;

namespace DesktopService.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, which these need because they share
    /// static service state and the TaskStateManager singleton.
    /// </summary>
    [Collection("Desktop")]
    public class DesktopServiceTests
    {
        /// <summary>
        /// Gives access to the running service, the connected client and the messages the client
        /// has received.
        /// </summary>
        private readonly DesktopFixture _f;

        public DesktopServiceTests(DesktopFixture fixture)
        {
            _f = fixture;
            // A future KeepActiveTime stops tasks from running (see
            // DS4_KeepActiveAndRunIfNotLoggedInStopTasks), so a value left by an earlier test is
            // cleared first.
            DesktopStatic.KeepActiveTime = DateTime.MinValue;
        }

        private static string Touch(string name)
        {
            // The "N" format is 32 hex digits with no hyphens, so Touch("a") yields WorkDir/a
            // followed by a new GUID, and a file left by an earlier run cannot satisfy a later
            // Exists.
            return Path.Combine(DesktopFixture.WorkDir, name + Guid.NewGuid().ToString("N"));
        }

        /// <summary>A task running "touch file" in the service.</summary>
        private static Task ProgramTask(string file, ExecutionTargetEnum target = ExecutionTargetEnum.Service)
        {
            // With ExecutionTargetEnum.Client the command is forwarded to the connected client
            // instead of run here, so no file appears (see
            // DS4_ClientTaskCompletesOnClientsExitAnswer).
            return new Task { Command = new RunProgramCommand { Program = "touch", Arguments = file, ExecutionTargetEnum = target } };
        }

        private static bool Exists(string file, double seconds)
        {
            // Only the task's program creates the file, so a true result means the task ran within
            // the given seconds.
            return DesktopFixture.WaitFor(() => File.Exists(file), seconds);
        }

[Fact]
        public void DS1_StartConnectsRegistersLoadsAndHeartbeats()
        {
            // Registration is looked up by machine name; only the heartbeat can arrive after
            // start-up, so only that check waits, for up to 5 s.
            Assert.True(ApplicationStatic.Clients.Contains(Environment.MachineName));
            Assert.NotNull(DesktopStatic.SettingManager);
            Assert.NotNull(DesktopStatic.ScriptList);
            Assert.NotNull(DesktopStatic.ScheduleController);
            Assert.True(DesktopFixture.WaitFor(() => HeartbeatManager.Instance().GetLatestHeartbeats()[Environment.MachineName] != null, 5));
        }

        [Fact]
        public void DS2_ConsoleCommandQuitClearsActive()
        {
            Assert.True(_f.Service.Active);
            // Any command other than quit, here help, must leave the service active.
            _f.Service.ExecuteCommand("help");
            Assert.True(_f.Service.Active);
            _f.Service.ExecuteCommand("quit");
            Assert.False(_f.Service.Active);
        }

        [Fact]
        public void DS3_PowerAndMonitorCommandsFromServerReachNativeStandIn()
        {
            DesktopFixture.SendFromServer(new PCPowerCommand { Type = PCPowerFunctionTypes.Reboot, Force = Force.Force, ExecutionTargetEnum = ExecutionTargetEnum.Service });
            // The record is also passed as the failure message, so a mismatch shows which native
            // calls were made.
            Assert.True(DesktopFixture.WaitFor(() => DesktopFixture.NativeRecord().Contains("ExitWindowsEx 0x6 "), 10), DesktopFixture.NativeRecord());
            DesktopFixture.SendFromServer(new MonitorCommands { Type = MonitorFunctionTypes.MonitorPowerOff, ExecutionTargetEnum = ExecutionTargetEnum.Service });
            Assert.True(DesktopFixture.WaitFor(() => DesktopFixture.NativeRecord().Contains("SendMessage"), 10), DesktopFixture.NativeRecord());
        }

        [Fact]
        public void DS3_DC2_WakeOnLanFromServerReachesWOLListener()
        {
            // PacketArrived is raised on the listener's thread while WaitFor reads the list on the
            // test thread, hence the lock on both sides.
            WOLListener listener = new WOLListener { Port = DesktopFixture.WolPort };
            List<string> packets = new List<string>();
            listener.PacketArrived += p => { lock (packets) packets.Add(p); };
            listener.Start();
            try
            {
                // Gives the listener thread time to bind; a datagram sent before the bind would be
                // dropped.
                System.Threading.Thread.Sleep(300);
                WakeOnLANCommand wol = new WakeOnLANCommand { WolRequest = WOLRequest.DirectedIP, Port = DesktopFixture.WolPort, ExecutionTargetEnum = ExecutionTargetEnum.Service };
                wol.AddClient(IPAddress.Loopback, IPAddress.Parse("255.0.0.0"), "00-11-22-33-44-55");
                DesktopFixture.SendFromServer(wol);
                // A Wake-on-LAN magic packet is 6 sync bytes plus the MAC address repeated 16
                // times: 6 + 16 × 6 = 102 bytes.
                Assert.True(DesktopFixture.WaitFor(() => { lock (packets) return packets.Any(p => p.Contains("Raw data (102 bytes)") && p.Contains("00 11 22 33 44 55")); }, 10));
            }
            finally
            {
                listener.Stop();
            }

            // A port another program holds: the listener thread's bind fails inside its try, so
            // it ends without an unhandled exception (which would end the process).
            using (Socket taken = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // With address reuse off, the later bind on WolPort + 2 cannot share this socket's
                // port.
                taken.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                taken.Bind(new IPEndPoint(IPAddress.Any, DesktopFixture.WolPort + 2));
                // The test passes only if running Listen on the taken port returns without an
                // exception.
                DesktopFixture.Invoke(new WOLListener { Port = DesktopFixture.WolPort + 2 }, "Listen");
            }
        }

        [Fact]
        public void DS3_ServerMessagesRoutedToClientAndRefreshes()
        {
            // A Client-targeted command from the server is expected to reach the connected client.
            DesktopFixture.SendFromServer(new Command(RequestType.Chat) { ExecutionTargetEnum = ExecutionTargetEnum.Client });
            Assert.NotNull(_f.WaitForClientMessage<Command>(c => c.Request == RequestType.Chat, 10));

            // Auto goes to the connected client; Both likewise.
            DesktopFixture.SendFromServer(new AnnouncementCommand { ExecutionTargetEnum = ExecutionTargetEnum.Auto });
            Assert.NotNull(_f.WaitForClientMessage<AnnouncementCommand>(c => true, 10));

            // Cleared first so the wait below is met only by a reload triggered by RefreshScripts.
            DesktopStatic.ScriptList = null;
            DesktopFixture.SendFromServer(new Command(RequestType.RefreshScripts));
            Assert.True(DesktopFixture.WaitFor(() => DesktopStatic.ScriptList != null, 10));

            DesktopFixture.SendFromServer(new Command(RequestType.RefreshSettings));
            Assert.NotNull(_f.WaitForClientMessage<Command>(c => c.Request == RequestType.RefreshSettings, 10));
            // A condition that never holds makes WaitFor spend its whole timeout, here a
            // one-second pause.
            DesktopFixture.WaitFor(() => false, 1);
            SelriRix.DesktopService.Processing.Configuration.Instance().HeartBeatInterval = 500;

            // Statuses already received are counted first, so the wait below needs one sent after
            // ScheduleUpdate.
            int statuses = _f.ClientMessages.Count(m => m.Command is StatusCommand);
            DesktopFixture.SendFromServer(new Command(RequestType.ScheduleUpdate));
            Assert.True(DesktopFixture.WaitFor(() => _f.ClientMessages.Count(m => m.Command is StatusCommand) > statuses, 10));
        }

        [Fact]
        public void DS4_ScheduledProgramTasksWaitForPreconditionAndExitAnswer()
        {
            string fileA = Touch("a"), fileB = Touch("b");
            Task a = ProgramTask(fileA);
            // The shell sleeps 1 s before touching, so fileA appears a second after the due time
            // and b cannot be satisfied merely by both starting together.
            a.Command = new RunProgramCommand { Program = "sh", Arguments = "-c \"sleep 1; touch " + fileA + "\"", ExecutionTargetEnum = ExecutionTargetEnum.Service };
            Task b = ProgramTask(fileB);
            b.Conditions.ConditionsEnabled = true;
            // Task b must wait until task a's shell has exited and a reports ExecutionCompleted.
            b.Conditions.Add(a.ID, TaskState.ExecutionCompleted);
            // Two seconds ahead leaves time to load both schedules before they fall due.
            DateTime due = DateTime.Now.AddSeconds(2);
            ScheduleData local = new ScheduleData("Local");
            foreach (Task t in new[] { a, b })
            {
                t.Schedule = new OneTimeSchedule(due);
                t.IsLocal = true;
                t.Enabled = true;
                local.AddTask(t);
            }

            _f.Client.LoadLocalSchedules(local);
            Assert.True(Exists(fileA, 10));
            Assert.True(Exists(fileB, 5));
            // Confirms the order: b's file is written no earlier than a's.
            Assert.True(File.GetLastWriteTime(fileB) >= File.GetLastWriteTime(fileA));
        }

        [Fact]
        public void DS4_RunningProcessConditionHoldsTaskUntilExit()
        {
            string probe = Path.Combine(DesktopFixture.WorkDir, "dsprobe");
            // A copy of sleep under the name "dsprobe" gives a process name that no other program
            // uses, for the process condition to watch.
            File.Copy("/bin/sleep", probe, true);
            // chmod makes sure the copy can be executed.
            Process.Start("chmod", "+x " + probe).WaitForExit();
            // The probe runs for 2 s, so at the 1 s check below the watched process is still
            // alive.
            Process running = Process.Start(probe, "2");
            string file = Touch("p"), noConditions = Touch("n"), disabledConditions = Touch("d"), again = Touch("a");
            Task task = ProgramTask(file);
            // Task conditions that are absent or not enabled do not hold the task.
            Task withoutConditions = ProgramTask(noConditions);
            withoutConditions.Conditions = null;
            Task withDisabledConditions = ProgramTask(disabledConditions);
            // The condition names a random ID no task has, so it would never be met if it were
            // checked.
            withDisabledConditions.Conditions.Add(Guid.NewGuid().ToString(), TaskState.ExecutionCompleted);
            foreach (Task t in new[] { task, withoutConditions, withDisabledConditions })
            {
                t.ProcessConditionsEnabled = true;
                t.ProcessConditions = "dsprobe";
                TaskStateManager.Instane().ProcessNewScheduleTask(t);
            }
            System.Threading.Thread.Sleep(1000);
            Assert.False(File.Exists(file));
            Assert.True(Exists(file, 8));
            // The file only appears after the probe has ended.
            Assert.True(running.HasExited);
            // Both still wait on the process condition, then run once the probe has gone.
            Assert.True(Exists(noConditions, 5) && Exists(disabledConditions, 5));

            // Once the watched process has exited, a new one of the same name is watched too.
            running = Process.Start(probe, "2");
            Task next = ProgramTask(again);
            next.ProcessConditionsEnabled = true;
            next.ProcessConditions = "dsprobe";
            TaskStateManager.Instane().ProcessNewScheduleTask(next);
            Assert.True(Exists(again, 8));
            Assert.True(running.HasExited);
        }

        [Fact]
        public void DS4_WarningsAnsweredRunNowStopPostponeByClient()
        {
            string runNow = Touch("r"), stop = Touch("s"), postpone = Touch("p");
            Task[] tasks = { ProgramTask(runNow), ProgramTask(stop), ProgramTask(postpone) };
            foreach (Task t in tasks)
            {
                t.Warning.WarnUser = true;
                // A 20 s warning period is far longer than the test's waits, so each task can only
                // run through a response.
                t.Warning.WarnPeriod = TimeSpan.FromSeconds(20);
                TaskStateManager.Instane().ProcessNewScheduleTask(t);
                // Each task must warn the client before its response is sent; a response to a task
                // that has not yet warned would test nothing.
                Assert.NotNull(_f.WaitForClientMessage<WarningCommand>(w => w.TaskId == t.ID, 10));
            }

            _f.Client.SendCommandToDesktopServer(new WarningResponseCommand { ID = tasks[0].ID, WarningReponseType = WarningResponseEnum.RunNow });
            _f.Client.SendCommandToDesktopServer(new WarningResponseCommand { ID = tasks[1].ID, WarningReponseType = WarningResponseEnum.Stop });
            _f.Client.SendCommandToDesktopServer(new WarningResponseCommand { ID = tasks[2].ID, WarningReponseType = WarningResponseEnum.Postpone, PostponePeriod = TimeSpan.FromMilliseconds(500) });

            // RunNow skips the rest of the 20 s period, so the file appears well within 10 s.
            Assert.True(Exists(runNow, 10));
            // The postponed task warns again once its period (plus the timer's 2 s offset) has passed.
            Assert.True(DesktopFixture.WaitFor(() => _f.ClientMessages.Select(m => m.Command).OfType<WarningCommand>().Count(w => w.TaskId == tasks[2].ID) == 2, 10));
            _f.Client.SendCommandToDesktopServer(new WarningResponseCommand { ID = tasks[2].ID, WarningReponseType = WarningResponseEnum.Stop });
            // Checked right away, these files could only exist if Stop or Postpone had run the
            // task early.
            Assert.False(File.Exists(stop));
            Assert.False(File.Exists(postpone));
        }

        [Fact]
        public void DS4_ClientTaskCompletesOnClientsExitAnswer()
        {
            string after = Touch("c"), once = Touch("o");
            // Runs on the client, so /dev/null only fills the Arguments and no file is written.
            Task onClient = ProgramTask("/dev/null", ExecutionTargetEnum.Client);
            Task dependent = ProgramTask(after);
            // relay completes as soon as it is sent and so releases last while both are waiting
            Task relay = new Task { Command = new AnnouncementCommand() };
            Task last = new Task { Command = new RunProgramCommand { Program = "sh", Arguments = "-c \"echo x >> " + once + "\"", ExecutionTargetEnum = ExecutionTargetEnum.Service } };
            // Chain: dependent and relay wait on onClient, and last waits on relay.
            foreach (Task[] pair in new[] { new[] { dependent, onClient }, new[] { relay, onClient }, new[] { last, relay } })
            {
                pair[0].Conditions.ConditionsEnabled = true;
                pair[0].Conditions.Add(pair[1].ID, TaskState.ExecutionCompleted);
            }

            foreach (Task t in new[] { onClient, dependent, relay, last })
                TaskStateManager.Instane().ProcessNewScheduleTask(t);
            Assert.NotNull(_f.WaitForClientMessage<RunProgramCommand>(c => c.TaskId == onClient.ID, 10));
            System.Threading.Thread.Sleep(500);
            // After 500 ms dependent is still held, because onClient is not complete until the
            // client answers.
            Assert.False(File.Exists(after));

            // For a client-targeted task, the client's ExecutionCompleted answer is what completes
            // it.
            _f.Client.SendCommandToDesktopServer(new WarningResponseCommand { ID = onClient.ID, WarningReponseType = WarningResponseEnum.ExecutionCompleted });
            Assert.True(Exists(after, 10));
            Assert.True(Exists(once, 10));
            System.Threading.Thread.Sleep(1000);
            // Each run appends one line, so exactly one line shows last ran only once.
            Assert.Single(File.ReadAllLines(once));
        }

        [Fact]
        public void DS4_TaskStatesUpdatedWhileTheWaitingOnesAreListed()
        {
            TaskStateManager manager = TaskStateManager.Instane();
            // Both methods are private, hence reflection; the test passes if neither call throws
            // while the other runs on another thread.
            MethodInfo update = typeof(TaskStateManager).GetMethod("UpdateTaskState", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo withState = typeof(TaskStateManager).GetMethod("GetTasksWithState", BindingFlags.Instance | BindingFlags.NonPublic);
            System.Threading.Thread updater = new System.Threading.Thread(() =>
            {
                for (int i = 0; i < 5000; i++)
                    update.Invoke(manager, new object[] { Guid.NewGuid().ToString(), TaskState.ExecutionStoppedByUser });
            });
            updater.Start();
            // Keeps listing the waiting tasks for as long as the updater is changing states.
            while (updater.IsAlive)
                withState.Invoke(manager, new object[] { TaskState.WaitingForPreConditions });
        }

        [Fact]
        public void DS4_KeepActiveAndRunIfNotLoggedInStopTasks()
        {
            string kept = Touch("k"), notLoggedIn = Touch("n"), skipped = Touch("s");
            _f.Client.KeepActive(DateTime.Now.AddHours(1));
            // KeepActive goes through the client, so the test waits until the service's static
            // value shows it.
            Assert.True(DesktopFixture.WaitFor(() => DesktopStatic.KeepActiveTime > DateTime.Now, 5));
            TaskStateManager.Instane().ProcessNewScheduleTask(ProgramTask(kept));
            _f.Client.KeepActive(DateTime.MinValue);
            Assert.True(DesktopFixture.WaitFor(() => DesktopStatic.KeepActiveTime < DateTime.Now, 5));

            Task task = ProgramTask(notLoggedIn);
            // A client is connected, so this task is expected not to run.
            task.RunClientNotRunning = true;
            TaskStateManager.Instane().ProcessNewScheduleTask(task);

            // Skip applies only while no client is connected.
            Task toClient = ProgramTask(skipped, ExecutionTargetEnum.Client);
            toClient.Skip = true;
            TaskStateManager.Instane().ProcessNewScheduleTask(toClient);
            // With a client connected Skip has no effect and the command is still forwarded.
            Assert.NotNull(_f.WaitForClientMessage<RunProgramCommand>(c => c.TaskId == toClient.ID, 10));

            System.Threading.Thread.Sleep(1000);
            // After a second with neither file present, the kept task and the not-logged-in task
            // are shown not to have run.
            Assert.False(File.Exists(kept));
            Assert.False(File.Exists(notLoggedIn));
        }
    }
}
