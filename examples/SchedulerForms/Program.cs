using System;
using System.Windows.Forms;
using SelriRix.ApplicationService.Share;
using SelriRix.Commands.Management.Share;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Scheduler.Schedules;
using SelriRix.SchedulerForms;
using SelriRix.Share.Scripts;

/// <summary>
/// Opens the Local Schedule Manager on a local schedule of three tasks and, when it is saved, prints
/// the saved tasks. With a number of seconds as argument, Save is pressed after that time (a run
/// without a user, e.g. under xvfb-run).
/// </summary>
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        var local = new ScheduleData("Local");
        local.AddTask(new Task { Schedule = new DailySchedule(DateTime.Today.AddHours(22)), Command = new PCPowerCommand { Type = PCPowerFunctionTypes.PowerOff } });
        local.AddTask(new Task { Schedule = new WeeklySchedule(DateTime.Today.AddHours(8), DayOfWeek.Monday, DayOfWeek.Friday), Command = new MonitorCommands { Type = MonitorFunctionTypes.MonitorOn } });
        local.AddTask(new Task { Schedule = new OneTimeSchedule(DateTime.Today.AddDays(1).AddHours(7)), Command = new AnnouncementCommand { Message = "Good morning" } });

        var form = new ScheduleManagerLocalForm();
        form.Initalize(new GroupList(), local, new ScheduleDataList { local }, new ScriptList());
        if (args.Length > 0)
        {
            var timer = new Timer { Interval = int.Parse(args[0]) * 1000 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                // The ribbon's Save button, on the top toolbar.
                foreach (Control area in form.Controls)
                {
                    foreach (Control strip in area.Controls)
                    {
                        if (strip is ToolStrip && ((ToolStrip)strip).Items.ContainsKey("Save"))
                        {
                            ((ToolStrip)strip).Items["Save"].PerformClick();
                            return;
                        }
                    }
                }
            };
            timer.Start();
        }
        if (form.ShowDialog() != DialogResult.OK)
        {
            Console.WriteLine("Not saved.");
            return 1;
        }
        Console.WriteLine("Saved tasks of schedule \"{0}\":", form.LocalSchedules.Name);
        foreach (Task task in form.LocalSchedules.Tasks)
        {
            Console.WriteLine("  {0,-8} {1:HH:mm}  {2,-30} enabled={3} local={4}", task.Trigger, task.Schedule.StartDateTime, task.Command, task.Enabled, task.IsLocal);
        }
        return 0;
    }
}
