using SelriRix.Scheduler.Triggers;

namespace SelriRix.SchedulerForms
{
    /// <summary>
    /// Edits a new task with a one time schedule.
    /// </summary>
    public class OneTimeScheduleForm : ScheduleEditorForm
    {
        public OneTimeScheduleForm() : base(null, null, null)
        {
            SetTrigger(TriggerType.OneTime);
            Text = "One Time Task";
        }
    }
}
