/*
 * Turns a comma-separated string of dates or times into a sorted list of DateTime values and
 * returns the next one still in the future. Entries that DateTime.TryParse rejects are dropped.
 * Times already past are discarded, so once the day's last time has passed GetNextTime returns
 * DateTime.MinValue until Reset or ResetForTomorrow rebuilds the list.
 */
using System;
using System.Collections.Generic;
namespace SelriRix.ApplicationService.Processing.Statistics
{
    public class EODScheduleHelper
    {
        #region Variables
        private string _schedules;
        private List<DateTime> _scheduleTimes;
        #endregion

        #region Constructors
        public EODScheduleHelper(string schedules)
        {
            _schedules = schedules;
            _scheduleTimes = new List<DateTime>();
            ConvertSchedule(schedules);
            RemoveExpiredTimes();
        }
        #endregion

        #region Public methods

        public DateTime GetNextTime()
        {
            foreach(DateTime dt in _scheduleTimes)
            {
                // Because the list is sorted, the first later entry is the nearest one.
                if(dt > DateTime.Now)
                {
                    return dt;
                }  
            }
            return DateTime.MinValue;
        }

        public void Reset()
        {
            _scheduleTimes.Clear();
            ConvertSchedule(_schedules);
            RemoveExpiredTimes();            
        }

        public void ResetForTomorrow()
        {
            _scheduleTimes.Clear();
            ConvertSchedule(_schedules);
            for(int i = 0; i < _scheduleTimes.Count;i++)
            {
                // A time-only entry parses to today's date, so 06:00 and 23:00 become tomorrow's
                // 06:00 and 23:00.
                _scheduleTimes[i] = _scheduleTimes[i].AddDays(1);
            }
            RemoveExpiredTimes();
        }
        #endregion
    
        #region Private methods
        private void ConvertSchedule(string schedules)
        {
            schedules = schedules.Trim(new char[] { ' ' });
            string[] daytimes = schedules.Split(new char[]{','});
            DateTime schedule;
            foreach (string daytime in daytimes)
            {
                if (DateTime.TryParse(daytime, out schedule))
                {
                    _scheduleTimes.Add(schedule);
                }
            }
            _scheduleTimes.Sort();
        }
        #endregion

        #region Private methods
        private void RemoveExpiredTimes()
        {
            // Walks backwards so that RemoveAt never shifts an entry that has not been checked
            // yet.
            for(int i = _scheduleTimes.Count -1; i >= 0; i--)
            {
                if(_scheduleTimes[i] < DateTime.Now)
                {
                   _scheduleTimes.RemoveAt(i);
                }
            }
        }
        #endregion
    }
}
