using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelriRix.Scheduler.Triggers;

namespace SelriRix.Scheduler.Schedules
{
    /// <summary>
    /// Runs on the chosen days of the week from the date of StartDateTime, at its time of day.
    /// </summary>
    [DataContract]
    public class WeeklySchedule : ScheduleBase
    {
        [DataMember]
        private List<DayOfWeek> _days;

        public WeeklySchedule()
            : this(DateTime.Today)
        {
        }

        public WeeklySchedule(DateTime start, params DayOfWeek[] days)
        {
            this.StartDateTime = start;
            _days = new List<DayOfWeek>(days);
        }

        /// <summary>
        /// Days of the week on which the task runs; none means it never runs.
        /// </summary>
        public List<DayOfWeek> Days
        {
            get { return _days ?? (_days = new List<DayOfWeek>()); }
        }

        public override TriggerType Trigger
        {
            get { return TriggerType.Weekly; }
        }

        protected override bool IsActiveOnDay(DateTime date)
        {
            return this.Days.Contains(date.DayOfWeek);
        }

        public override string ToString()
        {
            return string.Format("Weekly on {0} at {1}", string.Join(", ", this.Days), this.TimeOfDay);
        }
    }
}
