/*
 * Drives the scheduler's Windows Forms screens as a user would. Each test builds a ScheduleData
 * and hosts a ScheduleManagerLocalForm or ScheduleDetail through Ui.Show. It then clicks grid
 * context-menu items and ribbon buttons, and checks both the task list and the rows of the
 * DataGridView inside the UltraGrid. Modal editor and file dialogs are answered by Ui.Answer or
 * Ui.AnswerFile. These must be registered before the click that opens the dialog, because that
 * click returns only once the dialog closes, and the answering timer ticks inside the dialog's
 * message loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using SelriRix.ApplicationService.Share;
using SelriRix.Commands.Management.Share;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Scheduler.Schedules;
using SelriRix.Scheduler.Triggers;
using SelriRix.SchedulerForms;
using SelriRix.SchedulerForms.CommandControls;
using SelriRix.SchedulerForms.Controls;
using SelriRix.Share.Scripts;
using Xunit;

namespace SchedulerForms.Tests
{
    public class ScheduleFormsTests
    {
        /// <summary>
        /// Builds two enabled daily tasks: Tasks[0] powers the PC off at 22:00 and Tasks[1] turns
        /// the monitor on at 07:00. The tests below rely on the grid listing Tasks[1] in row 0 and
        /// Tasks[0] in row 1.
        /// </summary>
        private static ScheduleData Local()
        {
            var local = new ScheduleData("Local");
            local.AddTask(Ui.NewTask(new DailySchedule(DateTime.Today.AddHours(22)), new PCPowerCommand { Type = PCPowerFunctionTypes.PowerOff }));
            local.AddTask(Ui.NewTask(new DailySchedule(DateTime.Today.AddHours(7)), new MonitorCommands { Type = MonitorFunctionTypes.MonitorOn }));
            return local;
        }

        /// <summary>
        /// Initialises the control with no groups or scripts and a schedule list holding only data.
        /// It then shows the control docked in a host form, so its grid rows and menus exist before
        /// any click.
        /// </summary>
        private static ScheduleDetail Detail(ScheduleData data)
        {
            var detail = new ScheduleDetail();
            detail.InitaliseScheduleDetails(new GroupList(), data, new ScheduleDataList { data }, new ScriptList());
            Ui.Show(detail);
            return detail;
        }

        // SF1: open a local schedule, edit it, save it from the ribbon.
        [Fact]
        public void LocalScheduleManagerOpensEditsAndSaves()
        {
            ScheduleData local = Local();
            var form = new ScheduleManagerLocalForm();
            form.Initalize(new GroupList(), local, new ScheduleDataList { local }, new ScriptList());
            Ui.Show(form);
            var grid = Ui.Find<UltraGrid>(form, "ugDetails");
            DataGridView rows = Ui.Rows(grid);
            Assert.Equal(2, rows.RowCount);
            // Sorted by next run time: 07:00 before 22:00.
            Assert.Equal(local.Tasks[1].ID, rows.Rows[0].Cells["ID"].Value);

            // Row 0 holds Tasks[1], as just asserted, so disabling it must change that task and
            // the row's Enabled cell together.
            Ui.Select(grid, 0);
            Ui.Click(grid.ContextMenuStrip, "mnuDisable");
            Assert.False(local.Tasks[1].Enabled);
            Assert.Equal(false, rows.Rows[0].Cells["Enabled"].Value);

            // The ribbon is found as the single ToolStrip among the children of the form's
            // top-level controls; Single throws if there are none or several.
            form.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<ToolStrip>()).Single().Items["Save"].PerformClick();
            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.True(local.Modified);
            Assert.All(local.Tasks, t => Assert.True(t.IsLocal));
        }

        // SF2: add, edit and remove tasks through the schedule editor forms.
        [Fact]
        public void TasksAreAddedEditedAndRemovedWithTheEditorForms()
        {
            var data = new ScheduleData("S");
            ScheduleDetail detail = Detail(data);
            var grid = Ui.Find<UltraGrid>(detail, "ugDetails");

            // Registered before the menu click below, since the editor opens modally and the click
            // only returns once this handler presses OK.
            Ui.Answer<ScheduleEditorForm>(f =>
            {
                // Trigger index 2 yields a WeeklySchedule, as asserted after the add; the day list
                // is indexed by DayOfWeek value, so Monday is item 1.
                Ui.Find<ComboBox>(f, "cmbTrigger").SelectedIndex = 2;
                Ui.Find<DateTimePicker>(f, "dtpStart").Value = DateTime.Today.AddHours(9);
                Ui.Find<CheckedListBox>(f, "clbDays").SetItemChecked((int)DayOfWeek.Monday, true);
                Ui.Find<ComboBox>(f, "cmbRequestType").Text = "Monitor Mangement";
                Ui.Find<ComboBox>(f, "cmbMonitorFunction").Text = "Monitor Low Power";
                Ui.Find<Button>(f, "btnOK").PerformClick();
            });
            Ui.Click(grid.ContextMenuStrip, "mnuAddScheduleTask");
            Task added = Assert.Single(data.Tasks);
            var weekly = Assert.IsType<WeeklySchedule>(added.Schedule);
            Assert.Equal(DayOfWeek.Monday, Assert.Single(weekly.Days));
            Assert.Equal(TimeSpan.FromHours(9), added.ScheduledTime);
            Assert.Equal(MonitorFunctionTypes.MonitorLowPower, Assert.IsType<MonitorCommands>(added.Command).Type);
            Assert.Equal(1, Ui.Rows(grid).RowCount);

            // The hidden daily item opens its own form; cancelling adds nothing.
            Ui.Answer<DailyScheduleForm>(f => Ui.Find<Button>(f, "btnCancel").PerformClick());
            // The item is clicked with PerformClick directly, without Ui.Click raising the menu's
            // Opening event first.
            grid.ContextMenuStrip.Items["mnuAddDailyTask"].PerformClick();
            Assert.Single(data.Tasks);
            Ui.Answer<DailyScheduleForm>(f => Ui.Find<Button>(f, "btnOK").PerformClick());
            grid.ContextMenuStrip.Items["mnuAddDailyTask"].PerformClick();
            Assert.Equal(TriggerType.Daily, data.Tasks[1].Schedule.Trigger);

            // Double click edits a copy; OK replaces the task.
            data.Modified = false;
            // The row order of the two tasks isn't fixed here, so the added task's row is found by
            // ID; Single fails unless exactly one row matches.
            int row = Enumerable.Range(0, 2).Single(i => (string)Ui.Rows(grid).Rows[i].Cells["ID"].Value == added.ID);
            Ui.Answer<ScheduleEditorForm>(f =>
            {
                Ui.Find<ComboBox>(f, "cmbRequestType").Text = "Announcement";
                Ui.Find<TextBox>(f, "txtCommandText").Text = "Hello";
                Ui.Find<CheckBox>(f, "cbEnabled").Checked = false;
                Ui.Find<Button>(f, "btnOK").PerformClick();
            });
            // DataGridView.OnCellDoubleClick is protected, so it is invoked by reflection on
            // column 0 of that row to act as a user's double click, which opens the editor
            // answered above.
            typeof(DataGridView).GetMethod("OnCellDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(Ui.Rows(grid), new object[] { new DataGridViewCellEventArgs(0, row) });
            Task edited = data.Tasks.Single(t => t.ID == added.ID);
            // OK swaps in a new Task object carrying the same ID rather than changing the original
            // in place.
            Assert.NotSame(added, edited);
            Assert.Equal("Hello", Assert.IsType<AnnouncementCommand>(edited.Command).Message);
            Assert.False(edited.Enabled);
            Assert.True(data.Modified);

            data.Modified = false;
            Ui.Select(grid, 0, 1);
            Ui.Click(grid.ContextMenuStrip, "mnuRemoveTask");
            Assert.Empty(data.Tasks);
            Assert.Equal(0, Ui.Rows(grid).RowCount);
            Assert.True(data.Modified);
        }

        // SF2: enable, disable, cut, copy and paste through the context menu.
        [Fact]
        public void TasksAreEnabledDisabledCutCopiedAndPasted()
        {
            ScheduleData data = Local();
            ScheduleDetail detail = Detail(data);
            var grid = Ui.Find<UltraGrid>(detail, "ugDetails");
            ContextMenuStrip menu = grid.ContextMenuStrip;

            // An empty clipboard keeps Paste disabled when the menu opens.
            Clipboard.Clear();
            // With no row selected, Opening disables Copy, so the click does nothing and the
            // clipboard stays empty.
            Ui.Select(grid);
            Ui.Click(menu, "mnuCopy");
            Assert.False(menu.Items["mnuCopy"].Enabled);
            Assert.False(menu.Items["mnuPaste"].Enabled);

            Ui.Select(grid, 1);
            Ui.Click(menu, "mnuDisable");
            Assert.False(data.Tasks[0].Enabled);
            // The task is already disabled, so this Opening disables the Disable item and the
            // click does nothing; the item states checked next come from this opening.
            Ui.Click(menu, "mnuDisable");
            Assert.True(menu.Items["mnuEnable"].Enabled);
            Assert.False(menu.Items["mnuDisable"].Enabled);
            Ui.Click(menu, "mnuEnable");
            Assert.True(data.Tasks[0].Enabled);

            Ui.Select(grid, 1);
            // Cutting removes the power-off task and leaves only the monitor task; pasting then
            // appends the cut task at the end.
            Ui.Click(menu, "mnuCut");
            Task left = Assert.Single(data.Tasks);
            Assert.IsType<MonitorCommands>(left.Command);
            Ui.Click(menu, "mnuPaste");
            Assert.Equal(2, data.Tasks.Count);
            Assert.IsType<PCPowerCommand>(data.Tasks[1].Command);

            Ui.Select(grid, 0, 1);
            // Copying both rows and pasting them doubles the list, and every pasted task gets a
            // fresh ID, as the distinct count of 4 shows.
            Ui.Click(menu, "mnuCopy");
            Ui.Click(menu, "mnuPaste");
            Assert.Equal(4, data.Tasks.Count);
            Assert.Equal(4, data.Tasks.Select(t => t.ID).Distinct().Count());
            Assert.Equal(4, Ui.Rows(grid).RowCount);
        }

        // SF2: export a task to a .tml file and import it back as a new task.
        [Fact]
        public void TasksAreExportedAndImported()
        {
            ScheduleData data = Local();
            ScheduleDetail detail = Detail(data);
            var grid = Ui.Find<UltraGrid>(detail, "ugDetails");
            // A GUID in the temporary file name keeps separate runs apart; the finally block
            // deletes the file even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), "h7-task-" + Guid.NewGuid() + ".tml");
            try
            {
                Ui.Select(grid, 1);
                // AnswerFile types the path into the file dialog's editable combo boxes and
                // presses its Open or Save button; it must be armed again before each click that
                // opens a dialog.
                Ui.AnswerFile(file);
                Ui.Click(grid.ContextMenuStrip, "mnuExport");
                Assert.Contains("PowerOff", File.ReadAllText(file));

                Ui.AnswerFile(file);
                Ui.Click(grid.ContextMenuStrip, "mnuImport");
                // Importing appends a third task with a new ID, unlike the exported Tasks[0] it
                // was read from.
                Assert.Equal(3, data.Tasks.Count);
                Assert.Equal(PCPowerFunctionTypes.PowerOff, Assert.IsType<PCPowerCommand>(data.Tasks[2].Command).Type);
                Assert.NotEqual(data.Tasks[0].ID, data.Tasks[2].ID);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
