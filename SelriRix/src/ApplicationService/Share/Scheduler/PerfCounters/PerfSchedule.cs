using System;
using System.Runtime.Serialization;
using System.Text;
using SelriRix.Scheduler.Schedules;
using SelriRix.Scheduler.Triggers;

namespace SelriRix.ApplicationService.Share.Scheduler.PerfCounters
{
    /// <summary>
    /// A schedule that is due while performance counter conditions hold, not at a time of day.
    /// ScheduleController hands its tasks to PerfCounterManager before the date filter, so it has
    /// no timed occurrence.
    /// </summary>
    [DataContract]
    public class PerfSchedule : ScheduleBase
    {
        [DataMember]
        private CounterInfoList _counterList;

        public PerfSchedule()
        {
            _counterList = new CounterInfoList();
        }

        /// <summary>
        /// Never null, also after deserialization (which skips the constructor).
        /// </summary>
        public CounterInfoList CounterList
        {
            get { return _counterList ?? (_counterList = new CounterInfoList()); }
        }

        /// <summary>
        /// True while every condition has held for its duration; false with no conditions.
        /// </summary>
        public bool CheckAllSatisfied()
        {
            return CounterList.Count > 0 && CounterList.TrueForAll(c => c.IsSatisfied());
        }

        #region Schedule

        public override TriggerType Trigger
        {
            get { return TriggerType.PerformanceCounter; }
        }

        /// <summary>
        /// No timed occurrence: NextActiveDateTime is DateTime.MaxValue.
        /// </summary>
        public override DateTime CalculateNextActiveDate()
        {
            this.NextActiveDateTime = DateTime.MaxValue;
            return this.NextActiveDateTime;
        }

        public override void CalculateNextActiveDateForce()
        {
        }

        public override bool IsActiveToday()
        {
            return true;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Performance Counter:");
            foreach (CounterInfo counter in CounterList)
            {
                sb.AppendFormat(" {0} {1} {2} for {3}s;", counter.CounterPath, counter.Expression, counter.Trigger, counter.Duration);
            }
            return sb.ToString();
        }

        #endregion
    }
}
