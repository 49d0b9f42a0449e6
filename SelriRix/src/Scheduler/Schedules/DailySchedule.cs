using System;
using System.Runtime.Serialization;
using SelriRix.Scheduler.Triggers;

namespace SelriRix.Scheduler.Schedules
{
    /// <summary>
    /// Runs every day from the date of StartDateTime, at its time of day.
    /// </summary>
    [DataContract]
    public class DailySchedule : ScheduleBase
    {
        public DailySchedule()
            : this(DateTime.Today)
        {
        }

        public DailySchedule(DateTime start)
        {
            this.StartDateTime = start;
        }

        public override TriggerType Trigger
        {
            get { return TriggerType.Daily; }
        }

        public override string ToString()
        {
            return string.Format("Daily at {0}", this.TimeOfDay);
        }
    }
}
