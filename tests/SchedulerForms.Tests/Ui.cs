using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using SelriRix.Messaging;
using SelriRix.Scheduler;
using SelriRix.Scheduler.Schedules;
using Xunit;

// Windows Forms under Xvfb: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SchedulerForms.Tests
{
    /// <summary>
    /// Drives forms as a user would: finds controls by name, clicks menus and buttons, and answers
    /// modal dialogs from a timer that ticks in the dialog's message loop.
    /// </summary>
    static class Ui
    {
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static Form Show(Control control)
        {
            var form = control as Form ?? new Form { Width = 700, Height = 450 };
            if (form != control)
            {
                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
            }
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Once a visible form matches, runs answer on it (which must close it).
        /// </summary>
        public static void Answer<T>(Action<T> answer, Func<Form, bool> match = null) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f is T && f.Visible && (match == null || match(f)));
                if (form != null)
                {
                    timer.Dispose();
                    answer((T)form);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Answers a file dialog with the path.
        /// </summary>
        public static void AnswerFile(string path)
        {
            Answer<Form>(f =>
            {
                foreach (ComboBox box in All(f).OfType<ComboBox>().Where(c => c.DropDownStyle == ComboBoxStyle.DropDown))
                {
                    box.Text = path;
                }
                All(f).OfType<Button>().First(b => b.Text.Contains("Open") || b.Text.Contains("Save")).PerformClick();
            }, f => f.GetType().Assembly == typeof(Form).Assembly && f.GetType() != typeof(Form));
        }

        public static Control[] All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).ToArray();
        }

        public static void Pump(Func<bool> done, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The rows an UltraGrid shows, through its DataGridView.
        /// </summary>
        public static DataGridView Rows(UltraGrid grid)
        {
            return grid.Controls.OfType<DataGridView>().Single();
        }

        public static void Select(UltraGrid grid, params int[] rows)
        {
            DataGridView view = Rows(grid);
            view.ClearSelection();
            foreach (int row in rows)
            {
                view.Rows[row].Selected = true;
            }
        }

        /// <summary>
        /// Opens the menu (which enables its items) and clicks the item, if enabled.
        /// </summary>
        public static void Click(ContextMenuStrip menu, string name)
        {
            typeof(ContextMenuStrip).GetMethod("OnOpening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { new System.ComponentModel.CancelEventArgs() });
            menu.Items[name].PerformClick();
        }

        public static Task NewTask(ScheduleBase schedule, CommandBase command, bool enabled = true)
        {
            return new Task { Schedule = schedule, Command = command, Enabled = enabled };
        }
    }
}
