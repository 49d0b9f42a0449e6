using SelriRix.Scheduler.Triggers;

namespace SelriRix.SchedulerForms
{
    /// <summary>
    /// Edits a new task with a daily schedule.
    /// </summary>
    public class DailyScheduleForm : ScheduleEditorForm
    {
        public DailyScheduleForm() : base(null, null, null)
        {
            SetTrigger(TriggerType.Daily);
            Text = "Daily Task";
        }
    }
}
