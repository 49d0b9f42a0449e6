/*
 * Runs a task once, at StartDateTime. IsActiveOnDay accepts only that date, so the base class's
 * search yields that one occurrence and nothing after it.
 */
using System;
using System.Runtime.Serialization;
using SelriRix.Scheduler.Triggers;

namespace SelriRix.Scheduler.Schedules
{
    /// <summary>
    /// Runs once, at StartDateTime.
    /// </summary>
    [DataContract]
    public class OneTimeSchedule : ScheduleBase
    {
        public OneTimeSchedule()
            : this(DateTime.Now)
        {
        }

        public OneTimeSchedule(DateTime when)
        {
            this.StartDateTime = when;
        }

        public override TriggerType Trigger
        {
            get { return TriggerType.OneTime; }
        }

        protected override bool IsActiveOnDay(DateTime date)
        {
            // Only the date is compared here; the base class adds the time of day. Once that date
            // has passed, the search matches no day and returns DateTime.MaxValue.
            return date.Date == this.StartDateTime.Date;
        }

        public override string ToString()
        {
            return string.Format("One time at {0}", this.StartDateTime);
        }
    }
}
