#region using directives

using System.Collections.Generic;
using System.Runtime.Serialization;

using SelriRix.Scheduler;

#endregion

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// Maps each group ID to the IDs of its schedules, as GroupClients does for clients. Both the
    /// map and Modified are data members, so the flag travels with the data.
    /// </summary>
    [DataContract]
    public class GroupSchedules
    {
        private bool _modified;
        [DataMember]
        Dictionary<int, List<int>> _groupsSchedules;

        public GroupSchedules()
        {
            _groupsSchedules = new Dictionary<int, List<int>>();
            _modified = false;
        }

        #region Properities

        [DataMember]
        public bool Modified
        {
            get { return _modified; }
            set { _modified = value; }
        }

        /// <summary>
        /// Counts groups, not schedules.
        /// </summary>
        public int Count
        {
            get { return _groupsSchedules.Count; }
        }

        /// <summary>
        /// The result holds only this group and shares the same schedule list object. An unknown
        /// group throws KeyNotFoundException.
        /// </summary>
        public GroupSchedules this[int groupID]
        {
            get
            {
                GroupSchedules group = new GroupSchedules();
                group._groupsSchedules[groupID] = _groupsSchedules[groupID];
                return group;
            }
        }

        #endregion Properities

        #region Methods

        /// <summary>
        /// A pair that already exists is skipped; Modified changes only when something is added.
        /// </summary>
        public void Add(int groupID, int scheduleID)
        {
            List<int> schedules;
            if (!_groupsSchedules.TryGetValue(groupID, out schedules))
            {
                schedules = new List<int>();
                _groupsSchedules.Add(groupID, schedules);
            }

            if (!schedules.Contains(scheduleID))
            {
                schedules.Add(scheduleID);
                _modified = true;
            }
        }

        public void Add(GroupSchedules groupSchedules)
        {
            foreach (int group in groupSchedules.GetGroups())
            {
                foreach (int scheduleID in groupSchedules.GetSchedules(group))
                {
                    Add(group, scheduleID);
                }
            }

            _modified = true;
        }

        public void Remove(GroupList groupList)
        {
            foreach (Group group in groupList)
            {
                _groupsSchedules.Remove(group.GroupID);
                _modified = true;
            }
        }

        public void Remove(int groupID, int scheduleID)
        {
            List<int> schedules;
            if (_groupsSchedules.TryGetValue(groupID, out schedules) && schedules.Remove(scheduleID))
            {
                _modified = true;
            }
        }

        /// <summary>
        /// Removes the schedules from every group; groups left empty are kept.
        /// </summary>
        public void RemoveSchedule(List<int> scheduleIds)
        {
            foreach (List<int> schedules in _groupsSchedules.Values)
            {
                if (schedules.RemoveAll(scheduleIds.Contains) > 0)
                {
                    _modified = true;
                }
            }
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the map.
        /// </summary>
        public List<int> GetGroups()
        {
            return new List<int>(_groupsSchedules.Keys);
        }

        /// <summary>
        /// Returns the stored list itself, or null for an unknown group.
        /// </summary>
        public List<int> GetSchedules(int groupID)
        {
            List<int> schedules;
            _groupsSchedules.TryGetValue(groupID, out schedules);
            return schedules;
        }

        /// <summary>
        /// The groups holding any of the given schedules, or null when none does.
        /// </summary>
        public List<int> GetGroupsForSchedules(ScheduleDataList schedules)
        {
            List<int> scheduleIds = schedules.GetScheduleIdList();
            List<int> groups = new List<int>();

            foreach (KeyValuePair<int, List<int>> group in _groupsSchedules)
            {
                if (group.Value.Exists(scheduleIds.Contains))
                {
                    groups.Add(group.Key);
                }
            }

            return groups.Count > 0 ? groups : null;
        }

        #endregion Methods
    }
}
