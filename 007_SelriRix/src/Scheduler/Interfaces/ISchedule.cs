using System;

namespace SelriRix.Scheduler.Interfaces
{
    /// <summary>
    /// What the schedule controller asks of a task's schedule.
    /// </summary>
    public interface ISchedule
    {
        DateTime NextActiveDateTime { get; }
        DateTime ScheduledDateTime { get; set; }
        DateTime CalculateNextActiveDate();
        void CalculateNextActiveDateForce();
        bool IsActiveToday();
    }
}
