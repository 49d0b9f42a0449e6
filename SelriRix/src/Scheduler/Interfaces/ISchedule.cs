using System;

namespace SelriRix.Scheduler.Interfaces
{
    /// <summary>
    /// Implemented by every task schedule (ScheduleBase).
    /// </summary>
    public interface ISchedule
    {
    }
}
