/*
 * Tests ScheduleController, which takes tasks, selects those due at the next time and reports
 * through events: OnScheduledTaskListHandler for a due batch, OnPowerOnTaskHandler for the chosen
 * wake-up and OnMidNightRefreshHandler when the date changes. Each test subscribes before Start or
 * ResetIfRequired and calls Stop in a finally block. Tests built on times within the current day
 * return early near midnight, when their offsets could cross into another day. One test races
 * AddTask and RemoveTask against Reset to check the task list stays whole.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Scheduler.Schedules;
using Xunit;

namespace SelriRix.Tests
{
    // The controller clears and stops the shared PerfCounterManager on every reset.
    [Collection("PerfCounterManager")]
    public class SchedulerControllerTests
    {
        /// <summary>
        /// Pairs a schedule with a command; every other task setting stays as constructed.
        /// </summary>
        private static Task NewTask(ScheduleBase schedule, CommandBase command)
        {
            return new Task { Schedule = schedule, Command = command };
        }

        // Times near midnight fall on another day; these tests need a quiet stretch of today.
        private static bool NearMidnight()
        {
            // True from 23:45 until 00:01 local time; callers then return at once, so the test
            // passes without checks.
            return DateTime.Now.TimeOfDay > new TimeSpan(23, 45, 0) || DateTime.Now.TimeOfDay < new TimeSpan(0, 1, 0);
        }

        /// <summary>
        /// a and b share the due time though their schedule types differ, so they fire together;
        /// later is an hour on, disabled is off, expired was a minute ago and tomorrow is a day
        /// ahead, so none of those fire. The list is added out of order so selection cannot rely on
        /// position.
        /// </summary>
        [Fact]
        public void DueTasksSharingTheNextTimeFireTogetherAndOnlyOnce()
        {
            if (NearMidnight())
                return;
            DateTime due = DateTime.Now.AddSeconds(1.5);
            Task a = NewTask(new DailySchedule(due), new PCPowerCommand());
            Task b = NewTask(new OneTimeSchedule(due), new MonitorCommands());
            Task later = NewTask(new DailySchedule(due.AddHours(1)), new PCPowerCommand());
            Task disabled = NewTask(new DailySchedule(due), new PCPowerCommand());
            disabled.Enabled = false;
            Task expired = NewTask(new DailySchedule(DateTime.Now.AddMinutes(-1)), new PCPowerCommand());
            Task tomorrow = NewTask(new OneTimeSchedule(due.AddDays(1)), new PCPowerCommand());

            ScheduleController controller = new ScheduleController();
            List<Task> fired = null;
            ManualResetEvent firedEvent = new ManualResetEvent(false);
            controller.OnScheduledTaskListHandler += tasks => { fired = new List<Task>(tasks); firedEvent.Set(); };
            controller.AddTask(new List<Task> { later, expired, tomorrow, disabled, b, a });
            try
            {
                controller.Start();
                Assert.Contains("(2 Tasks)", controller.GetStatus()[0]);

                // The due time is 1.5 seconds ahead; eight seconds leaves slack for the timer.
                Assert.True(firedEvent.WaitOne(8000));
                Assert.Equal(2, fired.Count);
                Assert.Contains(a, fired);
                Assert.Contains(b, fired);
                // every task of the batch is marked, so a reset cannot select it again
                Assert.True(a.HasRun && b.HasRun);
                Assert.False(later.HasRun);
            }
            finally
            {
                controller.Stop();
            }
        }

        /// <summary>
        /// Among PowerOnCommand tasks the controller hands on the earliest next time at least two
        /// minutes ahead: both tasks at +1 minute are passed over, chosen at +10 wins and after at
        /// +20 loses.
        /// </summary>
        [Fact]
        public void PowerOnTaskIsTheFirstWakeUpAtLeastTwoMinutesAhead()
        {
            if (NearMidnight())
                return;
            DateTime now = DateTime.Now;
            Task insideMargin = NewTask(new DailySchedule(now.AddMinutes(1)), new PowerOnCommand());
            Task oneTimeInsideMargin = NewTask(new OneTimeSchedule(now.AddMinutes(1)), new PowerOnCommand());
            Task chosen = NewTask(new DailySchedule(now.AddMinutes(10)), new PowerOnCommand());
            Task after = NewTask(new DailySchedule(now.AddMinutes(20)), new PowerOnCommand());

            ScheduleController controller = new ScheduleController();
            List<Task> handed = new List<Task>();
            controller.OnPowerOnTaskHandler += t => handed.Add(t);
            controller.AddTask(new List<Task> { after, insideMargin, oneTimeInsideMargin, chosen });
            try
            {
                controller.Start();

                Assert.Equal(new List<Task> { chosen }, handed);
                // The chosen task's command carries its schedule's time, now plus ten minutes, as
                // the wake-up time.
                Assert.Equal(now.AddMinutes(10), ((PowerOnCommand)chosen.Command).WakeupTime);
                Assert.StartsWith("PowerOn, ", controller.GetStatus()[1]);
                // a wake-up inside the margin moves to its next occurrence; a one-time one has none
                Assert.Equal(now.AddMinutes(1).AddDays(1), insideMargin.Schedule.NextActiveDateTime);
                Assert.Equal(DateTime.MaxValue, oneTimeInsideMargin.Schedule.NextActiveDateTime);

                // the same wake-up is not handed on again by a reset
                controller.Reset();
                Assert.Single(handed);
            }
            finally
            {
                controller.Stop();
            }
        }

        /// <summary>
        /// A second thread adds and removes one extra task in a loop while the main thread resets
        /// 100 times over 1000 tasks; each loop pass ends with a remove, so a final count of 1000
        /// shows no reset lost or duplicated a task, and any exception from a list changed
        /// mid-rebuild fails the test.
        /// </summary>
        [Fact]
        public void TasksAddedAndRemovedWhileResetsRebuildTheLists()
        {
            ScheduleController controller = new ScheduleController();
            for (int i = 0; i < 1000; i++)
                controller.AddTask(NewTask(new DailySchedule(DateTime.Now.AddHours(1)), new PCPowerCommand()));
            Task extra = NewTask(new DailySchedule(DateTime.Now.AddHours(1)), new PCPowerCommand());
            bool stop = false;
            // Volatile read and write make the flag set in the finally block visible to this loop.
            Thread other = new Thread(() => { while (!Volatile.Read(ref stop)) { controller.AddTask(extra); controller.RemoveTask(extra); } });
            other.Start();
            try
            {
                for (int i = 0; i < 100; i++)
                    controller.Reset();
            }
            finally
            {
                Volatile.Write(ref stop, true);
                other.Join();
                controller.Stop();
            }
            Assert.Equal(1000, controller.Tasks.Count);
        }

        /// <summary>
        /// A daily task an hour in the past is marked as run. ResetIfRequired does nothing while
        /// the controller's stored date is today; once that date is moved back a day it refreshes
        /// once, firing the event, clearing HasRun and handing on a null power-on.
        /// </summary>
        [Fact]
        public void MidnightRefreshRunsOnceTheDateHasChanged()
        {
            if (NearMidnight())
                return;
            Task task = NewTask(new DailySchedule(DateTime.Now.AddHours(-1)), new PCPowerCommand());
            task.HasRun = true;
            ScheduleController controller = new ScheduleController();
            controller.AddTask(task);
            int refreshed = 0;
            List<Task> powerOn = new List<Task>();
            controller.OnMidNightRefreshHandler += (s, e) => refreshed++;
            controller.OnPowerOnTaskHandler += t => powerOn.Add(t);
            try
            {
                Assert.False(controller.ResetIfRequired());
                Assert.Equal(0, refreshed);

                // Setting the private field by reflection makes the controller see yesterday as
                // its stored date without waiting for midnight; renaming the field breaks this
                // line.
                typeof(ScheduleController).GetField("_currentDate", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(controller, DateTime.Today.AddDays(-1));
                Assert.True(controller.ResetIfRequired());

                Assert.Equal(1, refreshed);
                Assert.False(task.HasRun);
                // the pending wake-up is cancelled before the rebuild
                Assert.Null(powerOn[0]);
                // The refresh stored today's date again, so an immediate second call has nothing
                // to do.
                Assert.False(controller.ResetIfRequired());
            }
            finally
            {
                controller.Stop();
            }
        }
    }
}
