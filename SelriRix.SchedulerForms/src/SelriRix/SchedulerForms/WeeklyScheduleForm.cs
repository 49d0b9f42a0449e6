using SelriRix.Scheduler.Triggers;

namespace SelriRix.SchedulerForms
{
    /// <summary>
    /// Edits a new task with a weekly schedule.
    /// </summary>
    public class WeeklyScheduleForm : ScheduleEditorForm
    {
        public WeeklyScheduleForm() : base(null, null, null)
        {
            SetTrigger(TriggerType.Weekly);
            Text = "Weekly Task";
        }
    }
}
