using System;
using System.Runtime.Serialization;
using SelriRix.ApplicationService.Share.Scheduler.PerfCounters;
using SelriRix.Scheduler.Interfaces;
using SelriRix.Scheduler.Triggers;

namespace SelriRix.Scheduler.Schedules
{
    /// <summary>
    /// Base of every schedule a task can carry. A timed schedule fires at the time of day of
    /// StartDateTime on each day, from the date of StartDateTime on, that IsActiveOnDay accepts.
    /// Every derived schedule is listed as a known type so that it travels over WCF and into the
    /// schedule XML.
    /// </summary>
    [DataContract]
    [KnownType(typeof(OneTimeSchedule))]
    [KnownType(typeof(DailySchedule))]
    [KnownType(typeof(WeeklySchedule))]
    [KnownType(typeof(MonthlySchedule))]
    [KnownType(typeof(PerfSchedule))]
    public abstract class ScheduleBase : ISchedule
    {
        // Occurrences are looked for this many days ahead; every schedule repeats within it.
        private const int MaxSearchDays = 400;

        /// <summary>
        /// First day on which the schedule is active; its time of day is the time the task runs.
        /// </summary>
        [DataMember]
        public DateTime StartDateTime { get; set; }

        /// <summary>
        /// Date and time of the occurrence found by the last calculation; DateTime.MaxValue when
        /// there is no further occurrence.
        /// </summary>
        [DataMember]
        public DateTime NextActiveDateTime { get; protected set; }

        /// <summary>
        /// Today's date plus the time of day, renewed on every calculation.
        /// </summary>
        [DataMember]
        public DateTime ScheduledDateTime { get; set; }

        public TimeSpan TimeOfDay
        {
            get { return StartDateTime.TimeOfDay; }
        }

        /// <summary>
        /// Kind of schedule, shown in the Trigger column.
        /// </summary>
        public abstract TriggerType Trigger { get; }

        /// <summary>
        /// Whether the schedule runs on the given date (on or after the start date). Active every
        /// day unless a schedule narrows it.
        /// </summary>
        protected virtual bool IsActiveOnDay(DateTime date)
        {
            return true;
        }

        /// <summary>
        /// Sets NextActiveDateTime to today's occurrence, even when its time has passed, or else
        /// to the next one.
        /// </summary>
        public virtual DateTime CalculateNextActiveDate()
        {
            this.ScheduledDateTime = DateTime.Today.Add(this.TimeOfDay);
            this.NextActiveDateTime = this.FindOccurrence(DateTime.Today);
            return this.NextActiveDateTime;
        }

        /// <summary>
        /// Moves NextActiveDateTime to the following occurrence, strictly after both now and the
        /// current one.
        /// </summary>
        public virtual void CalculateNextActiveDateForce()
        {
            DateTime after = this.NextActiveDateTime > DateTime.Now ? this.NextActiveDateTime : DateTime.Now;
            if (after == DateTime.MaxValue)
                return;

            DateTime next = this.FindOccurrence(after.Date);
            if (next != DateTime.MaxValue && next <= after)
                next = this.FindOccurrence(after.Date.AddDays(1));
            this.NextActiveDateTime = next;
        }

        public virtual bool IsActiveToday()
        {
            // The day view reads ScheduledDateTime right after asking.
            this.ScheduledDateTime = DateTime.Today.Add(this.TimeOfDay);
            return DateTime.Today >= this.StartDateTime.Date && this.IsActiveOnDay(DateTime.Today);
        }

        /// <summary>
        /// First occurrence on or after the given date, or DateTime.MaxValue when there is none.
        /// </summary>
        private DateTime FindOccurrence(DateTime fromDate)
        {
            DateTime day = fromDate.Date < this.StartDateTime.Date ? this.StartDateTime.Date : fromDate.Date;
            for (int i = 0; i < MaxSearchDays && day < DateTime.MaxValue.Date; i++, day = day.AddDays(1))
            {
                if (this.IsActiveOnDay(day))
                    return day.Add(this.TimeOfDay);
            }
            return DateTime.MaxValue;
        }
    }
}
