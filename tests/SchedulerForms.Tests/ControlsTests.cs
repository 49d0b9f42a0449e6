/*
 * Drives the scheduler forms' WinForms dialogs and controls without a user: each test builds a
 * form or control, shows it, finds child controls by their designer names, sets values or clicks
 * buttons and menu items, and then checks the edited model objects. The lambdas passed to
 * Ui.Answer fill in and confirm the dialog that the next menu click opens. Infragistics grid and
 * day-view contents are read back to check what is displayed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GaugeTest;
using Infragistics.UltraGauge.Resources;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinSchedule;
using PCScheduleDemo;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Scheduler.PerfCounters;
using SelriRix.Commands.Management.Share;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Scheduler.Schedules;
using SelriRix.SchedulerForms;
using SelriRix.SchedulerForms.CommandControls;
using SelriRix.SchedulerForms.Controls;
using SelriRix.SchedulerForms.PowerShell;
using SelriRix.Share.Scripts;
using Xunit;

namespace SchedulerForms.Tests
{
    public class ControlsTests
    {
        // SF3: add, edit, remove and select computers (with NewComputer).
        [Fact]
        public void ComputersAreAddedEditedRemovedAndSelected()
        {
            var list = new ComputerList();
            // The computers are built with ids 3 and 7, a description and a kWh value.
            list.Add(new Computer(3, "Desk", 0.1m));
            list.Add(new Computer(7, "Lab", 0.2m));
            var form = new ComputerListForm();
            form.LoadComputerList(list);
            Ui.Show(form);
            var grid = Ui.Find<UltraGrid>(form, "ugComputers");
            Assert.Equal(2, Ui.Rows(grid).RowCount);

            Ui.Answer<NewComputer>(f =>
            {
                Ui.Find<TextBox>(f, "txtDescription").Text = "Office";
                Ui.Find<NumericUpDown>(f, "numkWh").Value = 0.3m;
                Ui.Find<Button>(f, "btnOK").PerformClick();
            });
            // The new computer gets id 8, one more than the highest id (7).
            grid.ContextMenuStrip.Items["mnuAdd"].PerformClick();
            Computer added = form.GetComputerList().Single(c => c.Description == "Office");
            Assert.Equal(8, added.ComputerId);
            Assert.Equal(0.3m, added.kWh);

            Ui.Select(grid, 0);
            Ui.Answer<NewComputer>(f =>
            {
                // The edit dialog opens showing the selected row's current description.
                Assert.Equal("Desk", Ui.Find<TextBox>(f, "txtDescription").Text);
                Ui.Find<TextBox>(f, "txtDescription").Text = "Desk 2";
                Ui.Find<Button>(f, "btnOK").PerformClick();
            });
            grid.ContextMenuStrip.Items["mnuEdit"].PerformClick();
            // The edit is written into the caller's own computer object and into the grid row.
            Assert.Equal("Desk 2", list.Single(c => c.ComputerId == 3).Description);
            Assert.Equal("Desk 2", Ui.Rows(grid).Rows[0].Cells["Description"].Value);

            Ui.Select(grid, 1);
            // Row 1 is Lab (id 7); removing it leaves ids 3 and 8 in the form's list.
            grid.ContextMenuStrip.Items["mnuRemove"].PerformClick();
            Assert.Equal(new[] { 3, 8 }, form.GetComputerList().Select(c => c.ComputerId));
            Assert.Equal(2, Ui.Rows(grid).RowCount);
            // The caller's list keeps its computers until it takes GetComputerList.
            Assert.Equal(new[] { 3, 7 }, list.Select(c => c.ComputerId));

            form.SelectComputerOnly();
            // In select-only mode the Add item is hidden.
            Assert.False(grid.ContextMenuStrip.Items["mnuAdd"].Visible);
            Ui.Select(grid);
            // SelectedComputerId gives 0 here, and the second row's id, 8, after row 1 is
            // selected.
            Assert.Equal(0, form.SelectedComputerId());
            Ui.Select(grid, 1);
            Assert.Equal(8, form.SelectedComputerId());
            Ui.Find<Button>(form, "btnOK").PerformClick();
            Assert.Equal(DialogResult.OK, form.DialogResult);

            // Loaded with no list, a computer is added and removed.
            var empty = new ComputerListForm();
            empty.LoadComputerList(null);
            Ui.Show(empty);
            var emptyGrid = Ui.Find<UltraGrid>(empty, "ugComputers");
            Ui.Answer<NewComputer>(f => Ui.Find<Button>(f, "btnOK").PerformClick());
            emptyGrid.ContextMenuStrip.Items["mnuAdd"].PerformClick();
            Ui.Select(emptyGrid, 0);
            emptyGrid.ContextMenuStrip.Items["mnuRemove"].PerformClick();
            // Adding to a form loaded with null works, and the one computer can be removed again.
            Assert.Empty(empty.GetComputerList());
        }

        // SF4: each command control edits its command.
        [Fact]
        public void CommandControlsEditTheirCommands()
        {
            var monitor = new MonitorCommands { Type = MonitorFunctionTypes.MonitorOn };
            var monitorCtrl = new MonitorCtrl { Monitor = monitor };
            Ui.Show(monitorCtrl);
            var combo = Ui.Find<ComboBox>(monitorCtrl, "cmbMonitorFunction");
            // The combo shows the text for the command's current type, and choosing an item writes
            // the enum back at once.
            Assert.Equal("Monitor On", combo.Text);
            combo.SelectedItem = "Extend Display";
            Assert.Equal(MonitorFunctionTypes.MonitorExtend, monitor.Type);

            var power = new PCPowerCommand { Type = PCPowerFunctionTypes.Reboot, Force = Force.No };
            var powerCtrl = new PCPowerCtrl { Power = power };
            Ui.Show(powerCtrl);
            Ui.Find<ComboBox>(powerCtrl, "cmbPowerFunction").SelectedItem = "Hibernate";
            Ui.Find<CheckBox>(powerCtrl, "cbForce").Checked = true;
            Assert.Equal(PCPowerFunctionTypes.Hibernate, power.Type);
            Assert.Equal(Force.Force, power.Force);

            var requestCtrl = new RequestTypeCtrl();
            Ui.Show(requestCtrl);
            var changes = new List<RequestType>();
            requestCtrl.OnRequestTypeChanged += changes.Add;
            var requests = Ui.Find<ComboBox>(requestCtrl, "cmbRequestType");
            // The request type combo lists eight entries.
            Assert.Equal(8, requests.Items.Count);
            requests.SelectedItem = "Wake On LAN";
            requestCtrl.RequestType = RequestType.Script;
            // Both the user's choice and setting RequestType in code raise OnRequestTypeChanged,
            // in that order.
            Assert.Equal(new[] { RequestType.WakeOnLAN, RequestType.Script }, changes.ToArray());
            Assert.Equal("Script", requests.Text);
        }

        // SF5: the day view lists today's enabled tasks.
        [Fact]
        public void DayViewListsTheDaysEnabledTasks()
        {
            var central = new ScheduleData("Central");
            central.AddTask(Ui.NewTask(new DailySchedule(DateTime.Today.AddHours(21)), new PCPowerCommand()));
            // Of the five tasks only the 21:00 daily one and the local 08:00 one are expected
            // today; the 06:00 one built with false and the one two days ahead are not.
            central.AddTask(Ui.NewTask(new DailySchedule(DateTime.Today.AddHours(6)), new MonitorCommands(), false));
            central.AddTask(Ui.NewTask(new OneTimeSchedule(DateTime.Today.AddDays(2)), new PowerOnCommand()));
            var local = new ScheduleData("Local");
            Task mine = Ui.NewTask(new DailySchedule(DateTime.Today.AddHours(8)), new AnnouncementCommand { Message = "Hi" });
            mine.IsLocal = true;
            local.AddTask(mine);

            var view = new ScheduleDayViewCtrl();
            Ui.Show(view);
            // The null entry in the list must be tolerated.
            view.LoadSchedules(new ScheduleDataList { central, local, null });
            var dayView = Ui.Find<UltraDayView>(view, "ultraDayView1");
            Appointment[] appointments = dayView.CalendarInfo.Appointments.ToArray();
            Assert.Equal(2, appointments.Length);
            Assert.Equal(DateTime.Today.AddHours(21), appointments[0].StartDateTime);
            Assert.Equal(Color.Green, appointments[0].BarColor);
            // Central appointments are green; local ones are orange and get " (Local)" after the
            // command text.
            Assert.Equal(mine.Command + " (Local)", appointments[1].Subject);
            Assert.Equal(Color.Orange, appointments[1].BarColor);
            var listed = dayView.Controls.OfType<ListView>().Single();
            // The list is ordered by start time, so 08:00 comes before 21:00, unlike the
            // appointments.
            Assert.Equal(new[] { appointments[1].Subject, appointments[0].Subject }, listed.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));

            view.Clear();
            // Clear empties both the appointments and the list.
            Assert.Equal(0, dayView.CalendarInfo.Appointments.Count);
            Assert.Equal(0, listed.Items.Count);
        }

        // SF5: the day view's menu switches between the logical day and the entire day.
        [Fact]
        public void DayViewMenuShowsTheLogicalOrTheEntireDay()
        {
            var view = new ScheduleDayViewCtrl();
            Ui.Show(view);
            var dayView = Ui.Find<UltraDayView>(view, "ultraDayView1");
            ContextMenuStrip menu = dayView.ContextMenuStrip;
            Assert.Equal(new[] { "Display entire day", "Display logical day" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));

            Ui.Click(menu, "mnuDisplayLogicalDay");
            int hour = DateTime.Now.Hour;
            // The logical day starts at the current hour and runs to midnight, so at 14:xx the
            // offset is 14 h and the duration 10 h.
            Assert.Equal(TimeSpan.FromHours(hour), dayView.CalendarInfo.LogicalDayOffset);
            Assert.Equal(TimeSpan.FromHours(24 - hour), dayView.CalendarInfo.LogicalDayDuration);

            Ui.Click(menu, "mnuEntireDay");
            Assert.Equal(TimeSpan.Zero, dayView.CalendarInfo.LogicalDayOffset);
            Assert.Equal(TimeSpan.FromHours(24), dayView.CalendarInfo.LogicalDayDuration);
            Assert.True(((ToolStripMenuItem)menu.Items["mnuEntireDay"]).Checked);
        }

        // SF6: the script selector's editor adds, orders and removes scripts, and returns them.
        [Fact]
        public void ScriptsAreChosenAndOrdered()
        {
            var scripts = new ScriptList();
            scripts.Add(1, "One", "first", "'1'", DateTime.Now, 0);
            scripts.Add(2, "Two", "second", "'2'", DateTime.Now, 0);
            scripts.Add(3, "Three", "third", "'3'", DateTime.Now, 0);
            var selector = new ScriptSelectorCtrl { ScriptList = scripts };
            selector.RunScriptInfoList = new List<RunScriptInfo> { new RunScriptInfo { ScriptID = 1, Args = "a" }, new RunScriptInfo { ScriptID = 2 } };
            Ui.Show(selector);
            // The run list starts with scripts 1 (args "a") and 2.
            Assert.Equal(2, Ui.Find<SelriRixDataGridView>(selector, "dgvRunScriptList").Rows.Count);

            Ui.Answer<RunScriptEditorForm>(f =>
            {
                var all = Ui.Find<ScriptListCtrl>(f, "scriptListCtrl");
                var run = Ui.Find<ScriptListCtrl>(f, "runScriptListCtrl");
                DataGridView allRows = Ui.Find<SelriRixDataGridView>(all, "dgvScriptList");
                DataGridView runRows = Ui.Find<SelriRixDataGridView>(run, "dgvScriptList");
                Assert.Equal(3, allRows.Rows.Count);
                Assert.False(allRows.Columns["Args"].Visible);
                allRows.ClearSelection();
                // Row 2 is script 3; Add appends it, so the run list is 1, 2, 3.
                allRows.Rows[2].Selected = true;
                Ui.Find<Button>(f, "btnAdd").PerformClick();
                runRows.ClearSelection();
                runRows.Rows[2].Selected = true;
                // Two moves up bring script 3 from last to first: 3, 1, 2; one move down then
                // gives 1, 3, 2.
                Ui.Find<Button>(f, "btnUp").PerformClick();
                Ui.Find<Button>(f, "btnUp").PerformClick();
                Assert.Equal(new[] { 3, 1, 2 }, run.GetRunScriptInfoList().Select(r => r.ScriptID));
                Ui.Find<Button>(f, "btnDown").PerformClick();
                runRows.ClearSelection();
                // Row 2 is now script 2, so removing it leaves 1, 3.
                runRows.Rows[2].Selected = true;
                Ui.Find<Button>(f, "btnRemove").PerformClick();
                Ui.Find<Button>(f, "btnOK").PerformClick();
            });
            Ui.Click(Ui.Find<SelriRixDataGridView>(selector, "dgvRunScriptList").ContextMenuStrip, "mnuEdit");
            Assert.Equal(new[] { 1, 3 }, selector.RunScriptInfoList.Select(r => r.ScriptID));
            // Script 1 keeps its args through the edit.
            Assert.Equal("a", selector.RunScriptInfoList[0].Args);
        }

        // SF7: PowerShellCtrl runs a script through pwsh and shows its output; errors show in red.
        [Fact]
        public void PowerShellCtrlRunsAScriptAndShowsItsOutput()
        {
            // Args fills the param block's $name, so the script prints "hello world".
            var ctrl = new PowerShellCtrl { Script = "param($name) \"hello $name\"", Args = "world" };
            Ui.Show(ctrl);
            ctrl.RunScript();
            var output = Ui.Find<RichTextBox>(ctrl, "rtfOutput");
            Ui.Pump(() => output.Text.Contains("hello world"));
            Assert.Contains("hello world", output.Text);

            // A thrown error's text, "boom", must also reach the output box.
            ctrl.Script = "throw 'boom'";
            ctrl.Args = null;
            ctrl.RunScript();
            Ui.Pump(() => output.Text.Contains("boom"));
            Assert.Contains("boom", output.Text);
        }

        // SF8: the gauge takes its needle and digital values.
        [Fact]
        public void GaugeTakesItsValues()
        {
            var gauge = new GuageCtrl();
            Ui.Show(gauge);
            var needle = Ui.Field<RadialGaugeNeedle>(gauge, "_needle");
            var digital = Ui.Field<DigitalGauge>(gauge, "_digitalGuage");
            gauge.NeedleValue = 42.5f;
            Assert.Equal(42.5f, needle.Value);
            gauge.NeedleValue = 100.5f;
            // A value past the gauge's range, here 100.5, leaves the needle at 0.
            Assert.Equal(0, needle.Value);
            gauge.DigialValue = 1234;
            Assert.Equal("1234", digital.Text);
            // The digit count follows the number, 4 for 1234, but a one-digit value still gets 2
            // digits.
            Assert.Equal(4, digital.Digits);
            gauge.DigialValue = 5;
            Assert.Equal(2, digital.Digits);
        }

        // SF9: PerfCounterCtl builds a PerfSchedule from its counters and reports met conditions.
        [Fact]
        public void PerfCounterCtlBuildsAScheduleAndReportsMetConditions()
        {
            const string Cpu = @"\Processor(_Total)\% Processor Time";
            const string Memory = @"\Memory\Available MBytes";
            var schedule = new PerfSchedule();
            // Processor time is always ≥ 0, so this single counter's condition is soon met.
            schedule.CounterList.Add(new CounterInfo(Cpu, Expression.GreaterThanEqual, 0, 0));
            var ctrl = new PerfCounterCtl();
            Ui.Show(ctrl);
            ctrl.Schedule = schedule;
            int met = 0;
            ctrl.OnConditionsSatisifed += (s, e) => met++;
            Ui.Pump(() => met > 0);
            Assert.True(met > 0);

            // Available memory can never be below -1 MB, and the event is expected to stop,
            // because every counter must hold.
            schedule.CounterList.Add(new CounterInfo(Memory, Expression.LessThan, -1, 0));
            ctrl.Clear();
            ctrl.Schedule = schedule;
            // The Schedule getter builds a PerfSchedule from the control's counters, keeping their
            // order, expressions and triggers.
            PerfSchedule built = ctrl.Schedule;
            Assert.Equal(new[] { Cpu, Memory }, built.CounterList.Select(c => c.CounterPath));
            Assert.Equal(Expression.LessThan, built.CounterList[Memory].Expression);
            Assert.Equal(-1, built.CounterList[Memory].Trigger);
            met = 0;
            Ui.Pump(() => met > 0, 2500);
            // Over 2.5 s the event must not be raised with the impossible counter in place.
            Assert.Equal(0, met);
        }
    }
}
