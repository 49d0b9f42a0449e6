// Stand-in for Infragistics.Win.UltraWinSchedule (NetAdvantage Windows Forms, not served): only the
// members 010 uses. The day view lists the appointments of the active day, by start time, in a ListView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinSchedule
{
    /// <summary>
    /// Keeps appointments in a collection whose Add and Clear, like ActivateDay, raise Changed,
    /// upon which the day view refills its list from the active day's appointments.
    /// </summary>
    public class Appointment
    {
        public Appointment(DateTime startDateTime, DateTime endDateTime)
        {
            // The end time is dropped, so an appointment here has no end, unlike the library's
            // Appointment, which keeps both times.
            StartDateTime = startDateTime;
        }

        public DateTime StartDateTime { get; private set; }
        public string Subject { get; set; }
        public Color BarColor { get; set; }
    }

    public class AppointmentsCollection : IEnumerable<Appointment>
    {
        private readonly UltraCalendarInfo _owner;
        private readonly List<Appointment> _appointments = new List<Appointment>();

        internal AppointmentsCollection(UltraCalendarInfo owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _appointments.Count; }
        }

        public void Add(Appointment appointment)
        {
            _appointments.Add(appointment);
            _owner.OnChanged();
        }

        public void Clear()
        {
            _appointments.Clear();
            _owner.OnChanged();
        }

        public IEnumerator<Appointment> GetEnumerator()
        {
            return _appointments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class UltraCalendarInfo
    {
        public UltraCalendarInfo()
        {
            Appointments = new AppointmentsCollection(this);
            ActiveDay = DateTime.Today;
        }

        public AppointmentsCollection Appointments { get; private set; }
        public DateTime ActiveDay { get; private set; }
        public TimeSpan LogicalDayOffset { get; set; }
        public TimeSpan LogicalDayDuration { get; set; }

        internal event EventHandler Changed;

        public void ActivateDay(DateTime date)
        {
            ActiveDay = date.Date;
            OnChanged();
        }

        internal void OnChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class UltraDayView : UserControl, ISupportInitialize
    {
        private readonly ListView _list;

        public UltraDayView()
        {
            _list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            _list.Columns.Add("Time", 60);
            _list.Columns.Add("Subject", 200);
            Controls.Add(_list);
            CalendarInfo = new UltraCalendarInfo();
            CalendarInfo.Changed += (s, e) => ShowDay();
        }

        /// <summary>
        /// These settings and the logical day offset and duration are never read in this stub,
        /// which cuts days at midnight.
        /// </summary>
        public bool AutoAppointmentDialog { get; set; }
        public int MaximumVisibleDays { get; set; }
        public DefaultableBoolean ShowClickToAddIndicator { get; set; }
        public UltraCalendarInfo CalendarInfo { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// Scrolls to the first appointment at or after the time.
        /// </summary>
        public void EnsureTimeSlotVisible(DateTime time, bool scrollToTop)
        {
            foreach (ListViewItem item in _list.Items)
            {
                if (((Appointment)item.Tag).StartDateTime >= time)
                {
                    item.EnsureVisible();
                    return;
                }
            }
        }

        private void ShowDay()
        {
            var day = new List<Appointment>();
            foreach (Appointment appointment in CalendarInfo.Appointments)
            {
                if (appointment.StartDateTime.Date == CalendarInfo.ActiveDay)
                {
                    day.Add(appointment);
                }
            }
            day.Sort((a, b) => a.StartDateTime.CompareTo(b.StartDateTime));
            _list.BeginUpdate();
            _list.Items.Clear();
            foreach (Appointment appointment in day)
            {
                var item = new ListViewItem(new[] { appointment.StartDateTime.ToShortTimeString(), appointment.Subject }) { Tag = appointment, BackColor = appointment.BarColor };
                _list.Items.Add(item);
            }
            _list.EndUpdate();
        }
    }
}
