/*
 * Tests the desktop service and its client against the shared fixture, using a running application
 * server, desktop service and connected client. Tasks run the touch program on a path unique to
 * each test, so the appearance of that file shows the task ran. Other tests look at the messages
 * the client received, the native call log, or the static state of the service. Tests that load
 * local schedules load an empty schedule afterwards, so their tasks do not stay in the shared
 * service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using DesktopClient;
using SelriRix.ApplicationService.Share.Scheduler.PerfCounters;
using SelriRix.DesktopService.Processing;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Share.Scripts;
using Xunit;
using Task = SelriRix.Scheduler.Task;

namespace DesktopService.Tests
{
    [Collection("Desktop")]
    public class DesktopClientTests
    {
        /// <summary>
        /// The fixture is shared by every test in the Desktop collection and is created once for
        /// all of them.
        /// </summary>
        private readonly DesktopFixture _f;

        public DesktopClientTests(DesktopFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>
        /// Appends a GUID so that runs and tests never write to the same file.
        /// </summary>
        private static string NewFile(string name)
        {
            return Path.Combine(DesktopFixture.WorkDir, name + Guid.NewGuid().ToString("N"));
        }

        private static Task Touch(string file)
        {
            // Runs as the service, so the file is created by the desktop service process.
            return new Task { Command = new RunProgramCommand { Program = "touch", Arguments = file, ExecutionTargetEnum = ExecutionTargetEnum.Service } };
        }

        [Fact]
        public void DS4_ScriptTaskFinishesWithExitAnswer()
        {
            string written = NewFile("script"), after = NewFile("after");
            // The script list is static and may not have been created yet.
            if (DesktopStatic.ScriptList == null) DesktopStatic.ScriptList = new ScriptList();
            DesktopStatic.ScriptList.Add(new Script(987001, "write", "test", "Set-Content -Path '" + written + "' -Value 1", DateTime.Now, 0));
            ScriptCommand script = new ScriptCommand();
            script.RunScriptInfoList.Add(new RunScriptInfo { ScriptID = 987001 });
            Task scriptTask = new Task { Command = script };
            Task dependent = Touch(after);
            dependent.Conditions.ConditionsEnabled = true;
            // The dependent task may start only after the script task has reached
            // ExecutionCompleted.
            dependent.Conditions.Add(scriptTask.ID, TaskState.ExecutionCompleted);

            // The dependent task is submitted first, so only its condition can hold it back until
            // the script is done.
            TaskStateManager.Instane().ProcessNewScheduleTask(dependent);
            TaskStateManager.Instane().ProcessNewScheduleTask(scriptTask);
            // Once the dependent's file exists, the script's file has to exist already, since the
            // script had to complete first.
            Assert.True(DesktopFixture.WaitFor(() => File.Exists(after), 30));
            Assert.True(File.Exists(written));
        }

        [Fact]
        public void DS5_PowerOnCommandArmsWakeTimerAndResetsScheduleWhenItFires()
        {
            // Counts the status messages already received, so that only a new one counts after the
            // wake.
            int statuses = _f.ClientMessages.Count(m => m.Command is StatusCommand);
            DateTime wake = DateTime.Now.AddSeconds(2);
            // Sends the command the way the application server relays it, with the wake time two
            // seconds ahead.
            DesktopFixture.SendFromServer(new PowerOnCommand { WakeupTime = wake });

            // Arming the wake timer shows up as a SetWaitableTimer call in the native log.
            Assert.True(DesktopFixture.WaitFor(() => DesktopFixture.NativeRecord().Contains("SetWaitableTimer"), 10));
            // PowerOnStarted sends a fresh summary to the client after the wake time.
            Assert.True(DesktopFixture.WaitFor(() => DateTime.Now > wake && _f.ClientMessages.Count(m => m.Command is StatusCommand) > statuses, 10));
            Assert.Contains("SetThreadExecutionState", DesktopFixture.NativeRecord());
        }

        [Fact]
        public void DS6_PerfCounterTaskRunsWhenConditionMet()
        {
            string file = NewFile("perf");
            PerfSchedule schedule = new PerfSchedule();
            // A threshold of -1 is met by any non-negative reading, so the task runs on the first
            // check.
            schedule.CounterList.Add(new CounterInfo(@"\Processor(_Total)\% Processor Time", Expression.GreaterThan, -1, 0));
            Task task = Touch(file);
            task.Schedule = schedule;
            task.IsLocal = true;
            task.Enabled = true;
            ScheduleData local = new ScheduleData("Perf");
            local.AddTask(task);

            _f.Client.LoadLocalSchedules(local);
            Assert.True(DesktopFixture.WaitFor(() => File.Exists(file), 20));
            // Loading an empty schedule removes the performance task so it does not keep running.
            _f.Client.LoadLocalSchedules(new ScheduleData("Empty"));
        }

        [Fact]
        public void DS7_DC1_EachDesktopServiceCallFromTheClient()
        {
            DesktopServiceProxy c = _f.Client;
            // Waits for the connection message before calling, so every call below goes over a
            // live channel.
            Assert.NotNull(_f.WaitForClientMessage<Command>(m => m.Request == RequestType.ConnectionEstablished, 5));
            Assert.NotNull(DesktopClientStatic.SettingManager);

            Assert.Equal(3, c.GetStatus().Length);
            Assert.NotNull(c.GetScheduleTasks());
            Assert.NotNull(c.GetScriptList());
            // An unknown script ID returns a script that prints a not-found message instead of
            // failing.
            Assert.Equal("Write-Host \"Script not found.\"", c.GetScript(-4711));
            Assert.NotNull(c.GetGroupList());
            Assert.NotNull(c.GetActiveAdminClientNames());
            Assert.NotNull(c.GetClientsInGroups(new List<int> { 0 }));

            List<int> groups = c.GetGroupsForClient();
            Assert.NotNull(groups);
            // Writes back the client's current groups, so the round trip has to return the same
            // list.
            c.UpdateGroupMembership(groups);
            Assert.Equal(groups, c.GetGroupsForClient());

            Task local = Touch("/dev/null");
            // A one-time schedule an hour ahead keeps the task from running during the test.
            local.Schedule = new SelriRix.Scheduler.Schedules.OneTimeSchedule(DateTime.Now.AddHours(1));
            local.IsLocal = true;
            ScheduleData data = new ScheduleData("Local");
            data.AddTask(local);
            c.LoadLocalSchedules(data);
            Assert.True(DesktopFixture.WaitFor(() => c.GetScheduleTasks().Any(t => t.ID == local.ID), 5));
            c.LoadLocalSchedules(new ScheduleData("Empty"));

            DateTime until = DateTime.Now.AddMinutes(5);
            c.KeepActive(until);
            // KeepActive reaches the service without waiting, so the test polls for the new time.
            Assert.True(DesktopFixture.WaitFor(() => DesktopStatic.KeepActiveTime == until, 5));
            // DateTime.MinValue clears the keep-active time.
            c.KeepActive(DateTime.MinValue);
            Assert.True(DesktopFixture.WaitFor(() => DesktopStatic.KeepActiveTime == DateTime.MinValue, 5));
        }

        [Fact]
        public void DC1_CallersOnALostChannelReconnectOnce()
        {
            DesktopServiceProxy c = _f.Client;
            // Counts connection messages, each of which marks one completed connect.
            Func<int> established = () => _f.ClientMessages.Count(m => m.Command.Request == RequestType.ConnectionEstablished);
            int before = established();
            ((ICommunicationObject)typeof(DesktopServiceProxy).GetField("_desktopServerProxy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c)).Abort();

            // Four threads call at once on the broken channel.
            Thread[] callers = Enumerable.Range(0, 4).Select(i => new Thread(() => c.GetStatus())).ToArray();
            foreach (Thread caller in callers) caller.Start();
            foreach (Thread caller in callers) caller.Join();
            Assert.True(DesktopFixture.WaitFor(() => established() > before, 5));
            // A plain one-second wait, so that any further reconnects have time to show up.
            DesktopFixture.WaitFor(() => false, 1);
            // Only one reconnect, however many callers found the channel lost.
            Assert.Equal(before + 1, established());
            // The single rebuilt channel serves calls again.
            Assert.Equal(3, c.GetStatus().Length);
        }

        [Fact]
        public void DC1_HeartbeatIntervalSetNowhereAndStopBeforeConnecting()
        {
            DesktopClient.Configuration client = DesktopClient.Configuration.Instance();
            SelriRix.DesktopService.Processing.Configuration service = SelriRix.DesktopService.Processing.Configuration.Instance();
            int clientInterval = client.HeartBeatInterval, serviceInterval = service.HeartBeatInterval;

            // Neither the client nor the desktop service gives a heartbeat interval.
            client.HeartBeatInterval = service.HeartBeatInterval = 0;
            try
            {
                DesktopFixture.Invoke(_f.Client, "LoadDesktopServerConfig");
                // With both intervals at 0, loading the configuration must still give a positive
                // interval.
                Assert.True(client.HeartBeatInterval > 0, "heartbeat interval");
            }
            finally
            {
                client.HeartBeatInterval = clientInterval;
                service.HeartBeatInterval = serviceInterval;
            }

            // A second proxy on a port where nothing listens, stopped before it connects.
            client.DesktopServicePort = DesktopFixture.WolPort + 1;
            // The constructor is not public, so the proxy is created through reflection.
            DesktopServiceProxy unconnected = (DesktopServiceProxy)Activator.CreateInstance(typeof(DesktopServiceProxy), true);
            // Sets the port back at once so the shared configuration still points at the fixture's
            // service.
            client.DesktopServicePort = DesktopFixture.DesktopPort;
            // Stop must return on a proxy that never connected.
            unconnected.Stop();
        }
    }
}
