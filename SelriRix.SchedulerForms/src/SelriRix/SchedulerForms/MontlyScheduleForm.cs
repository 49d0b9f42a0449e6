using SelriRix.Scheduler.Triggers;

namespace SelriRix.SchedulerForms
{
    /// <summary>
    /// Edits a new task with a monthly schedule.
    /// </summary>
    public class MontlyScheduleForm : ScheduleEditorForm
    {
        public MontlyScheduleForm() : base(null, null, null)
        {
            SetTrigger(TriggerType.Monthly);
            Text = "Monthly Task";
        }
    }
}
