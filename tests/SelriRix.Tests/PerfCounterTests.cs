/*
 * Tests the performance-counter schedule: how PerfSchedule combines its CounterInfo conditions,
 * whether it survives a data-contract deep copy typed as ScheduleBase, and how the shared
 * PerfCounterManager raises tasks. The first two tests set counter values by hand, so they need no
 * live sampling. The third starts the manager singleton with a subscribed handler and relies on
 * real readings of the processor counter. Because the singleton is shared, the class joins a named
 * xUnit collection.
 */
using System;
using System.Threading;
using SelriRix.ApplicationService.Share.Scheduler.PerfCounters;
using SelriRix.Scheduler.Schedules;
using SelriRix.Share;
using Xunit;
using Task = SelriRix.Scheduler.Task;

namespace SelriRix.Tests
{
    /// <summary>
    /// xUnit runs classes of the same named collection one after another, so these tests and
    /// SchedulerControllerTests never drive the singleton manager at the same time.
    /// </summary>
    [Collection("PerfCounterManager")]
    public class PerfCounterTests
    {
        /// <summary>
        /// Counter path in category(instance)\counter form, shared so the lookups by path in
        /// several tests match what was added.
        /// </summary>
        const string Cpu = "\\Processor(_Total)\\% Processor Time";

        /// <summary>
        /// Builds a one-counter schedule with its sampled Value preset and reports whether
        /// CheckAllSatisfied accepts it; duration defaults to zero so the value alone decides.
        /// </summary>
        static bool Satisfied(Expression expression, double trigger, double value, int duration = 0)
        {
            PerfSchedule schedule = new PerfSchedule();
            schedule.CounterList.Add(new CounterInfo(Cpu, expression, trigger, duration) { Value = value });
            return schedule.CheckAllSatisfied();
        }

        [Fact]
        public void PerfScheduleConditions()
        {
            // Boundaries: 50 >= 50 holds but 50 > 50 does not, and 49.9 < 50 holds while 49.9 ==
            // 50 does not.
            Assert.True(Satisfied(Expression.GreaterThanEqual, 50, 50));
            Assert.False(Satisfied(Expression.GreaterThan, 50, 50));
            Assert.True(Satisfied(Expression.LessThan, 50, 49.9));
            Assert.False(Satisfied(Expression.Equal, 50, 49.9));
            // With a duration of 5 the condition stays unsatisfied even though 80 meets >= 50.
            Assert.False(Satisfied(Expression.GreaterThanEqual, 50, 80, 5));
            // An empty counter list counts as not satisfied rather than vacuously true.
            Assert.False(new PerfSchedule().CheckAllSatisfied());

            // Counters combine with AND, traced as cpu > 10 and memory < 100: (20, 500) fails,
            // (20, 50) holds, (5, 50) fails.
            PerfSchedule schedule = new PerfSchedule();
            CounterInfo cpu = new CounterInfo(Cpu, Expression.GreaterThan, 10, 0) { Value = 20 };
            CounterInfo mem = new CounterInfo("\\Memory\\Available MBytes", Expression.LessThan, 100, 0) { Value = 500 };
            schedule.CounterList.Add(cpu);
            schedule.CounterList.Add(mem);
            Assert.False(schedule.CheckAllSatisfied());
            mem.Value = 50;
            Assert.True(schedule.CheckAllSatisfied());
            cpu.Value = 5;
            Assert.False(schedule.CheckAllSatisfied());

            // Lookup by path ignores case and returns the same CounterInfo instance that was
            // added.
            Assert.Same(mem, schedule.CounterList["\\memory\\available mbytes"]);
            Assert.False(schedule.CounterList.ContainsCounter("\\Memory\\Pages/sec"));
        }

        /// <summary>
        /// The copy is made through the ScheduleBase contract, so the cast back succeeds only if
        /// the derived type travels with it; the counter keeps its expression and duration, and the
        /// schedule reports DateTime.MaxValue as its next active date.
        /// </summary>
        [Fact]
        public void PerfScheduleTravelsAsScheduleBase()
        {
            PerfSchedule schedule = new PerfSchedule();
            schedule.CounterList.Add(new CounterInfo(Cpu, Expression.GreaterThanEqual, 50, 5));

            PerfSchedule copy = (PerfSchedule)Copy.DeepCopyDataContract<ScheduleBase>(schedule);

            CounterInfo counter = copy.CounterList[Cpu];
            Assert.Equal(Expression.GreaterThanEqual, counter.Expression);
            Assert.Equal(5, counter.Duration);
            Assert.Equal(DateTime.MaxValue, copy.CalculateNextActiveDate());
        }

        /// <summary>
        /// Only the first schedule's condition (CPU &gt;= 0) can ever hold; the second (&lt; 0)
        /// never does and the third names a counter that does not exist, so exactly one task must
        /// reach the handler, and only once.
        /// </summary>
        [Fact]
        public void ManagerRaisesTaskOnceWhenConditionsHold()
        {
            PerfSchedule always = new PerfSchedule(), never = new PerfSchedule(), missing = new PerfSchedule();
            always.CounterList.Add(new CounterInfo(Cpu, Expression.GreaterThanEqual, 0, 0));
            never.CounterList.Add(new CounterInfo(Cpu, Expression.LessThan, 0, 0));
            missing.CounterList.Add(new CounterInfo("\\NoSuchCategory\\Nothing", Expression.GreaterThan, 0, 0));
            Task alwaysTask = new Task { Schedule = always };
            int raised = 0, others = 0;
            ManualResetEventSlim first = new ManualResetEventSlim();
            PerfCounterManager manager = PerfCounterManager.Instance();
            SelriRix.Scheduler.ScheduledTaskHandler handler = task =>
            {
                // The handler runs on the manager's thread, so counts use Interlocked and the
                // first raise releases the waiting test.
                if (task == alwaysTask) { Interlocked.Increment(ref raised); first.Set(); }
                else Interlocked.Increment(ref others);
            };
            manager.OnPerfCounterTaskHandler += handler;
            try
            {
                // Clearing first drops tasks other tests may have left in the singleton.
                manager.Clear();
                manager.AddPerfTask(alwaysTask);
                manager.AddPerfTask(new Task { Schedule = never });
                manager.AddPerfTask(new Task { Schedule = missing });
                manager.Start();

                // Waits up to five seconds for the first raise, then watches 2.2 seconds more so a
                // repeated raise of the same task would show in the count.
                Assert.True(first.Wait(5000));
                Thread.Sleep(2200);
                Assert.Equal(1, raised);
                Assert.Equal(0, others);
                // A counter that cannot be read is cached as zero instead of stopping the manager.
                Assert.Equal(0f, CounterCache.Instance()["\\NoSuchCategory\\Nothing"]);
            }
            finally
            {
                // Stop, clear and unsubscribe always run so no sampler or handler outlives the
                // test.
                manager.Stop();
                manager.Clear();
                manager.OnPerfCounterTaskHandler -= handler;
            }
        }
    }
}
