/*
 * A WinForms user control that shows today's scheduled tasks as appointments in a one-day schedule
 * view. Callers pass schedule data to LoadSchedules, which turns each enabled task that is active
 * today into a zero-length appointment, colors it by command type and scrolls to the current time.
 * Clear removes all appointments. A context menu switches the visible span between a "logical day"
 * (the current hour to midnight) and the full 24 hours, and keeps only one of the two menu items
 * checked. The constructor must call InitializeComponent before DisplayLogicalDay, because
 * DisplayLogicalDay uses the day view and menu items that InitializeComponent creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinSchedule;
using SelriRix.Scheduler;
using SelriRix.Messaging.Commands;

namespace SelriRix.SchedulerForms.Controls
{
    /// <summary>
    /// Schedule control displaying a single day's events.
    /// </summary>
    public class ScheduleDayViewCtrl : UserControl
    {
        private UltraDayView ultraDayView1;
        private ContextMenuStrip contextmnu;
        private ToolStripMenuItem mnuEntireDay;
        private ToolStripMenuItem mnuDisplayLogicalDay;
        private IContainer components = null;
        /// <summary>
        /// Static logger for the declaring type; it is used only to report load failures, at debug
        /// level.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScheduleDayViewCtrl()
        {
            InitializeComponent();
            DisplayLogicalDay();
        }

        /// <summary>
        /// Clears all appointments from view.
        /// </summary>
        public void Clear()
        {
            this.ultraDayView1.CalendarInfo.Appointments.Clear();
            // After clearing, the view goes back to the logical day for today's date and current
            // hour, even if the entire-day view was selected before.
            DisplayLogicalDay();
        }

        /// <summary>
        /// Loads a scheduler data object into the view.  Data is loaded as appointments.
        /// </summary>
        /// <param name="schedules">Multicomputer schedule of tasks to load.</param>
        public void LoadSchedules(ScheduleDataList schedules)
        {
            // Each entry is passed to the single-schedule overload; a null list throws here,
            // outside that overload's try block.
            foreach (ScheduleData data in schedules)
            {
                LoadSchedules(data);
            }
        }

        /// <summary>
        /// Loads a scheduler data object into the view.  Data is loaded as appointments.
        /// </summary>
        /// <param name="scheduleData">Schedule data to add to view.</param>
        public void LoadSchedules(ScheduleData scheduleData)
        {
            try
            {

                // A null schedule or task list adds no appointments, but the view still scrolls to
                // the current time below.
                if (scheduleData != null && scheduleData.Tasks != null)
                {
                    UltraCalendarInfo calInfo = ultraDayView1.CalendarInfo;

                    foreach (Task task in scheduleData.Tasks)
                    {
                        if (task.Schedule.IsActiveToday() && task.Enabled)
                        {
                            // Start and end are the same scheduled time, so each appointment marks
                            // one moment rather than a span.
                            Appointment apt =
                                new Appointment(task.Schedule.ScheduledDateTime, task.Schedule.ScheduledDateTime);

                            apt.Subject = task.Command.ToString();

                            if (task.IsLocal)
                            {
                                apt.Subject += " (Local)";
                            }

                            apt.BarColor = GetTaskColor(task);
                            calInfo.Appointments.Add(apt);
                        }
                    }
                }

                ultraDayView1.EnsureTimeSlotVisible(DateTime.Now, false);
            }
            catch (Exception ex)
            {
                // Any exception ends the loop; appointments already added stay in the view, and
                // the rest of that schedule's tasks are skipped.
                log.DebugFormat("Error loadding schedules into day view: {0}", ex.ToString());
            }

        }

        private void mnuEntireDay_Click(object sender, EventArgs e)
        {
            DisplayEntireDay();
        }

        private void mnuDisplayLogicalDay_Click(object sender, EventArgs e)
        {
            DisplayLogicalDay();
        }

        private void DisplayLogicalDay()
        {
            TimeSpan logicalDayOffset = TimeSpan.Zero;
            TimeSpan logicalDayDuration = TimeSpan.Zero;

            // Example: at 14:35 Hour is 14, so the offset is 840 minutes (14:00) and the duration
            // is 600 minutes, giving a span from 14:00 to midnight; minutes are dropped, so the
            // current hour stays visible.
            logicalDayOffset = TimeSpan.FromMinutes(DateTime.Now.Hour * 60);
            logicalDayDuration = TimeSpan.FromMinutes((24 - DateTime.Now.Hour) * 60);

            // Only the logical-day view re-activates today's date; DisplayEntireDay keeps whatever
            // day is already active.
            ultraDayView1.CalendarInfo.ActivateDay(DateTime.Today);
            ultraDayView1.CalendarInfo.LogicalDayOffset = logicalDayOffset;
            ultraDayView1.CalendarInfo.LogicalDayDuration = logicalDayDuration;

            mnuDisplayLogicalDay.Checked = true;
            mnuEntireDay.Checked = false;
        }

        private void DisplayEntireDay()
        {
            TimeSpan logicalDayOffset = TimeSpan.Zero;
            TimeSpan logicalDayDuration = TimeSpan.Zero;

            logicalDayOffset = TimeSpan.FromMinutes(0);
            logicalDayDuration = TimeSpan.FromMinutes(24 * 60);

            ultraDayView1.CalendarInfo.LogicalDayOffset = logicalDayOffset;
            ultraDayView1.CalendarInfo.LogicalDayDuration = logicalDayDuration;

            mnuDisplayLogicalDay.Checked = false;
            mnuEntireDay.Checked = true;
        }

        private Color GetTaskColor(Task task)
        {
            // The checks run in order, so a command that matches several of these types gets the
            // first matching color; any other type falls back to olive.
            if( task.Command is PCPowerCommand)
            {
                return Color.Green;
            }
            else if (task.Command is MonitorCommands)
            {
                return Color.GreenYellow;
            }
            else if (task.Command is PowerOnCommand)
            {
                return Color.Blue;
            }
            else if (task.Command is RunProgramCommand)
            {
                return Color.Coral;
            }
            else if (task.Command is AnnouncementCommand)
            {
                return Color.Orange;
            }
            else if (task.Command is WakeOnLANCommand)
            {
                return Color.LightBlue;
            }
            else
                return Color.Olive;
        }

        #region Component Designer Generated Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ultraDayView1 = new Infragistics.Win.UltraWinSchedule.UltraDayView();
            this.contextmnu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuEntireDay = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDisplayLogicalDay = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.ultraDayView1)).BeginInit();
            this.contextmnu.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraDayView1
            // 
            this.ultraDayView1.AutoAppointmentDialog = false;
            this.ultraDayView1.ContextMenuStrip = this.contextmnu;
            this.ultraDayView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ultraDayView1.Location = new System.Drawing.Point(0, 0);
            this.ultraDayView1.MaximumVisibleDays = 1;
            this.ultraDayView1.Name = "ultraDayView1";
            this.ultraDayView1.ShowClickToAddIndicator = Infragistics.Win.DefaultableBoolean.False;
            this.ultraDayView1.Size = new System.Drawing.Size(280, 342);
            this.ultraDayView1.TabIndex = 0;
            this.ultraDayView1.Text = "ultraDayView1";
            // 
            // contextmnu
            // 
            this.contextmnu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEntireDay,
            this.mnuDisplayLogicalDay});
            this.contextmnu.Name = "contextmnu";
            this.contextmnu.Size = new System.Drawing.Size(205, 52);
            // 
            // mnuEntireDay
            // 
            this.mnuEntireDay.Name = "mnuEntireDay";
            this.mnuEntireDay.Size = new System.Drawing.Size(204, 24);
            this.mnuEntireDay.Text = "Display entire day";
            this.mnuEntireDay.Click += new System.EventHandler(this.mnuEntireDay_Click);
            // 
            // mnuDisplayLogicalDay
            // 
            this.mnuDisplayLogicalDay.Name = "mnuDisplayLogicalDay";
            this.mnuDisplayLogicalDay.Size = new System.Drawing.Size(204, 24);
            this.mnuDisplayLogicalDay.Text = "Display logical day";
            this.mnuDisplayLogicalDay.Click += new System.EventHandler(this.mnuDisplayLogicalDay_Click);
            // 
            // ScheduleDayViewCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ultraDayView1);
            this.Name = "ScheduleDayViewCtrl";
            this.Size = new System.Drawing.Size(280, 342);
            ((System.ComponentModel.ISupportInitialize)(this.ultraDayView1)).EndInit();
            this.contextmnu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

       
    }
}
