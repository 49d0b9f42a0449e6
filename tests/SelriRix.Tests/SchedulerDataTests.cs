/*
 * Tests the scheduler's data classes without timers: the sort order of tasks, how each schedule
 * type finds its next and forced next dates, XML round trips of ScheduleData and of single tasks,
 * in-place task replacement, and the difference and union of ScheduleDataList. Schedules are built
 * from DateTime.Today or Now, so every expected date follows from the day the tests run. Deep
 * copies give distinct objects that the update and list operations still match to their originals.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelriRix.ApplicationService.Share.Scheduler.PerfCounters;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Scheduler.Schedules;
using SelriRix.Share;
using Xunit;

namespace SelriRix.Tests
{
    public class SchedulerDataTests
    {
        /// <summary>
        /// Names the schedule from its ID and sets the Modified flag, the two values the
        /// list-difference test varies.
        /// </summary>
        private static ScheduleData Schedule(int id, bool modified)
        {
            return new ScheduleData("S" + id) { ScheduleID = id, Modified = modified };
        }

        /// <summary>
        /// Upcoming occurrences sort ascending (today 01:00, today 23:00, tomorrow 01:00) and the
        /// two past one-time tasks come last, 03:00 before 05:00, following the test name's rule of
        /// time of day after next occurrence.
        /// </summary>
        [Fact]
        public void TasksSortByNextOccurrenceThenTimeOfDay()
        {
            DateTime today = DateTime.Today;
            Task tomorrow = new Task { Schedule = new OneTimeSchedule(today.AddDays(1).AddHours(1)) };
            Task todayLate = new Task { Schedule = new DailySchedule(today.AddHours(23)) };
            Task todayEarly = new Task { Schedule = new DailySchedule(today.AddHours(1)) };
            Task pastLate = new Task { Schedule = new OneTimeSchedule(today.AddDays(-1).AddHours(5)) };
            Task pastEarly = new Task { Schedule = new OneTimeSchedule(today.AddDays(-2).AddHours(3)) };
            List<Task> tasks = new List<Task> { pastLate, tomorrow, todayLate, pastEarly, todayEarly };
            // Sort compares the computed next dates, so they are calculated first.
            tasks.ForEach(t => t.Schedule.CalculateNextActiveDate());

            tasks.Sort();

            Assert.Equal(new List<Task> { todayEarly, todayLate, tomorrow, pastEarly, pastLate }, tasks);
            // ScheduledTime is the time-of-day part of the schedule and Trigger names its schedule
            // type.
            Assert.Equal(TimeSpan.FromHours(23), todayLate.ScheduledTime);
            Assert.Equal("One Time", tomorrow.Trigger);
        }

        [Fact]
        public void SchedulesFindTheirOccurrences()
        {
            // Every schedule here starts at 10:00 today, so each expected date is 10:00 on the day
            // its rule picks.
            DateTime at10 = DateTime.Today.AddHours(10);

            // The first Monday lies in days 1 to 7 and not before the start; the last Friday is
            // the one whose date a week later falls in another month.
            DateTime firstMonday = new MonthlySchedule(at10, ActiveOnDaysEnum.First, DayOfWeek.Monday).CalculateNextActiveDate();
            Assert.True(firstMonday.DayOfWeek == DayOfWeek.Monday && firstMonday.Day <= 7 && firstMonday >= at10);
            DateTime lastFriday = new MonthlySchedule(at10, ActiveOnDaysEnum.Last, DayOfWeek.Friday).CalculateNextActiveDate();
            Assert.True(lastFriday.DayOfWeek == DayOfWeek.Friday && lastFriday.AddDays(7).Month != lastFriday.Month);
            // Day 31 is kept as given, so the next occurrence lands on a month that has a 31st.
            Assert.Equal(31, new MonthlySchedule(at10, 31).CalculateNextActiveDate().Day);

            // Weekly on the weekday two days ahead: inactive today, next at +2 days, and forcing
            // moves it one week further to +9.
            WeeklySchedule weekly = new WeeklySchedule(at10, DateTime.Today.AddDays(2).DayOfWeek);
            Assert.False(weekly.IsActiveToday());
            Assert.Equal(at10.AddDays(2), weekly.CalculateNextActiveDate());
            weekly.CalculateNextActiveDateForce();
            Assert.Equal(at10.AddDays(9), weekly.NextActiveDateTime);
            // A weekly schedule with no days never occurs, shown as DateTime.MaxValue.
            Assert.Equal(DateTime.MaxValue, new WeeklySchedule(at10).CalculateNextActiveDate());

            // today's occurrence is kept even when past; forcing moves past now
            DailySchedule daily = new DailySchedule(DateTime.Today.AddDays(-3));
            Assert.True(daily.IsActiveToday());
            // The start's time of day is 00:00, so today's kept occurrence is midnight this
            // morning.
            Assert.Equal(DateTime.Today, daily.CalculateNextActiveDate());
            daily.CalculateNextActiveDateForce();
            Assert.Equal(DateTime.Today.AddDays(1), daily.NextActiveDateTime);
            // A daily schedule whose start is tomorrow is not active today.
            Assert.False(new DailySchedule(at10.AddDays(1)).IsActiveToday());

            // Forcing a one-time schedule gives MaxValue even while its only occurrence is still
            // an hour ahead.
            OneTimeSchedule once = new OneTimeSchedule(DateTime.Now.AddHours(1));
            once.CalculateNextActiveDate();
            once.CalculateNextActiveDateForce();
            Assert.Equal(DateTime.MaxValue, once.NextActiveDateTime);
        }

        /// <summary>
        /// Three tasks cover weekly, monthly and counter schedules with warning, process-condition,
        /// dependency and Enabled settings; the parsed copy must keep them all in order, take Name
        /// from the XML and keep its own ScheduleID and Description.
        /// </summary>
        [Fact]
        public void ScheduleDataXmlRoundTripKeepsTasksButNotIdOrDescription()
        {
            Task weekly = new Task { Schedule = new WeeklySchedule(DateTime.Today.AddHours(8), DayOfWeek.Monday, DayOfWeek.Friday), Command = new PCPowerCommand(), ProcessConditionsEnabled = true, ProcessConditions = "a,b" };
            weekly.Warning.WarnUser = true;
            weekly.Warning.WarnPeriod = TimeSpan.FromMinutes(2);
            Task monthly = new Task { Schedule = new MonthlySchedule(DateTime.Today, ActiveOnDaysEnum.Forth, DayOfWeek.Sunday), Command = new PowerOnCommand(), IsLocal = true };
            monthly.Conditions.ConditionsEnabled = true;
            monthly.Conditions.Add(weekly.ID, TaskState.ExecutionCompleted);
            PerfSchedule perf = new PerfSchedule();
            perf.CounterList.Add(new CounterInfo(@"\Processor(_Total)\% Processor Time", Expression.GreaterThan, 50, 5));
            Task counter = new Task { Schedule = perf, Command = new MonitorCommands(), Enabled = false };
            ScheduleData source = new ScheduleData("Office") { ScheduleID = 3, Description = "from source" };
            source.Tasks.AddRange(new[] { weekly, monthly, counter });

            // ScheduleID and Description are preset on the target to show that parsing leaves them
            // as they are.
            ScheduleData parsed = new ScheduleData { ScheduleID = 9, Description = "from column" };
            parsed.ParseScheduleDataXML(source.GetScheduleDataXML());

            Assert.Equal("Office", parsed.Name);
            Assert.Equal(9, parsed.ScheduleID);
            Assert.Equal("from column", parsed.Description);
            Assert.Equal(new[] { weekly.ID, monthly.ID, counter.ID }, parsed.Tasks.ConvertAll(t => t.ID));
            Task w = parsed.Tasks[0], m = parsed.Tasks[1], c = parsed.Tasks[2];
            Assert.Equal(new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday }, ((WeeklySchedule)w.Schedule).Days);
            Assert.IsType<PCPowerCommand>(w.Command);
            Assert.True(w.Warning.WarnUser && w.ProcessConditionsEnabled);
            Assert.Equal(TimeSpan.FromMinutes(2), w.Warning.WarnPeriod);
            Assert.Equal(ActiveOnDaysEnum.Forth, ((MonthlySchedule)m.Schedule).ActiveOn);
            // The monthly task's dependency on the weekly task survives keyed by that task's ID.
            Assert.Equal(TaskState.ExecutionCompleted, m.Conditions[weekly.ID]);
            Assert.True(m.IsLocal && m.Enabled && m.Conditions.ConditionsEnabled);
            Assert.False(c.Enabled);
            Assert.True(((PerfSchedule)c.Schedule).CounterList.ContainsCounter(@"\Processor(_Total)\% Processor Time"));

            // A schedule with no tasks parses to an empty task list, not null.
            ScheduleData empty = new ScheduleData();
            empty.ParseScheduleDataXML(new ScheduleData("Default").GetScheduleDataXML());
            Assert.Equal("Default", empty.Name);
            Assert.Empty(empty.Tasks);

            // Text that is not XML and XML with another root element both fail with
            // SerializationException.
            Assert.Throws<SerializationException>(() => new ScheduleData().ParseScheduleDataXML("not xml"));
            Assert.Throws<SerializationException>(() => new ScheduleData().ParseScheduleDataXML("<Other/>"));
        }

        /// <summary>
        /// Export and import keep ID, Skip and time of day; import returns null for a foreign root
        /// element and for empty input instead of throwing.
        /// </summary>
        [Fact]
        public void TaskExportImportAndCopies()
        {
            Task task = new Task { Schedule = new OneTimeSchedule(DateTime.Today.AddHours(7)), Command = new PCPowerCommand(), Skip = true };

            Task imported = Task.ImportXML(task.ExportXML());
            Assert.Equal(task.ID, imported.ID);
            Assert.True(imported.Skip);
            Assert.Equal(TimeSpan.FromHours(7), imported.ScheduledTime);
            Assert.Null(Task.ImportXML("<ScheduleData/>"));
            Assert.Null(Task.ImportXML(""));

            // an edited deep copy replaces the task in its place; new tasks are appended
            ScheduleData data = new ScheduleData("S");
            Task first = new Task(), last = new Task();
            data.AddTask(first);
            data.AddTask(task);
            data.AddTask(last);
            Task edited = Copy.DeepCopyDataContract(task);
            edited.Enabled = false;
            // edited is a separate object from task, so UpdateTask cannot be matching by
            // reference.
            data.UpdateTask(edited);
            Assert.Equal(new List<Task> { first, edited, last }, data.Tasks);
        }

        /// <summary>
        /// Schedule 3 sits in both lists but the updated entry is Modified, so its cached copy goes
        /// to delete and the edited copy to insert, while unmodified 2 is in neither. The union
        /// keeps both entries for ID 3 as distinct, but merging two unmodified copies of schedule 2
        /// yields one.
        /// </summary>
        [Fact]
        public void ListDifferenceSeesEditedSchedulesAsRemovedAndInserted()
        {
            ScheduleData cached1 = Schedule(1, false), cached2 = Schedule(2, false), cached3 = Schedule(3, false);
            ScheduleData same2 = Schedule(2, false), edited3 = Schedule(3, true), new4 = Schedule(4, true);
            ScheduleDataList cached = new ScheduleDataList { cached1, cached2, cached3 };
            ScheduleDataList updated = new ScheduleDataList { same2, edited3, new4 };

            ScheduleDataList toDelete = ScheduleDataList.ListDifference(cached, updated);
            ScheduleDataList toInsert = ScheduleDataList.ListDifference(updated, cached);
            ScheduleDataList union = ScheduleDataList.ListUnion(toDelete, toInsert);

            Assert.Equal(new List<ScheduleData> { cached1, cached3 }, toDelete);
            Assert.Equal(new List<ScheduleData> { edited3, new4 }, toInsert);
            Assert.Equal(new List<int> { 1, 3, 3, 4 }, union.GetScheduleIdList());
            Assert.Single(ScheduleDataList.ListUnion(new ScheduleDataList { cached2 }, new ScheduleDataList { same2 }));
        }
    }
}
