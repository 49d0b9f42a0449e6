using System;
using System.Runtime.Serialization;
using SelriRix.Scheduler.Triggers;

namespace SelriRix.Scheduler.Schedules
{
    /// <summary>
    /// Runs once a month from the date of StartDateTime, at its time of day: on DayOfMonth, or,
    /// when ActiveOn is set, on that occurrence (First...Forth, Last) of WeekDay in the month.
    /// A month shorter than DayOfMonth is skipped.
    /// </summary>
    [DataContract]
    public class MonthlySchedule : ScheduleBase
    {
        public MonthlySchedule()
            : this(DateTime.Today, DateTime.Today.Day)
        {
        }

        public MonthlySchedule(DateTime start, int dayOfMonth)
        {
            this.StartDateTime = start;
            this.DayOfMonth = dayOfMonth;
        }

        public MonthlySchedule(DateTime start, ActiveOnDaysEnum activeOn, DayOfWeek weekDay)
        {
            this.StartDateTime = start;
            this.ActiveOn = activeOn;
            this.WeekDay = weekDay;
        }

        [DataMember]
        public int DayOfMonth { get; set; }

        [DataMember]
        public ActiveOnDaysEnum? ActiveOn { get; set; }

        [DataMember]
        public DayOfWeek WeekDay { get; set; }

        public override TriggerType Trigger
        {
            get { return TriggerType.Monthly; }
        }

        protected override bool IsActiveOnDay(DateTime date)
        {
            if (!this.ActiveOn.HasValue)
                return date.Day == this.DayOfMonth;

            if (date.DayOfWeek != this.WeekDay)
                return false;
            if (this.ActiveOn.Value == ActiveOnDaysEnum.Last)
                return date.Day + 7 > DateTime.DaysInMonth(date.Year, date.Month);
            return (date.Day - 1) / 7 == (int)this.ActiveOn.Value;
        }

        public override string ToString()
        {
            if (this.ActiveOn.HasValue)
                return string.Format("Monthly on the {0} {1} at {2}", this.ActiveOn.Value, this.WeekDay, this.TimeOfDay);
            return string.Format("Monthly on day {0} at {1}", this.DayOfMonth, this.TimeOfDay);
        }
    }
}
