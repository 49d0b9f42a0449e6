using System;
using SelriRix.Scheduler;

namespace SelriRix.SchedulerForms.Controls
{
    /// <summary>
    /// EventArgs wrapper for <see cref="SelriRix.Scheduler.ScheduleData"/> class.  For use
    /// with schedule controls to transfer registered tasks.
    /// </summary>
    public class ScheduleDataArgs
    {
        /// <summary>
        /// Not derived from EventArgs despite the summary, so it cannot serve as the second
        /// argument of a standard EventHandler.
        /// </summary>
        private ScheduleDataList _scheduleData;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="scheduleData">Schedule of tasks to transfer.</param>
        public ScheduleDataArgs(ScheduleDataList scheduleData)
        {
            _scheduleData = scheduleData;
        }

        /// <summary>
        /// Gets or sets schedule data contained in EventArgs.
        /// </summary>
        public ScheduleDataList ScheduleData
        {
            get { return _scheduleData; }
            // The setter lets a handler replace the list it received, so the raising code sees the
            // substitution when the handler returns.
            set { _scheduleData = value; }
        } 
    }
}
