using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using log4net;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// The group tree, keyed by GroupID. Adding or removing sets Modified; loaders reset it.
    /// </summary>
    [DataContract]
    public class GroupList : IEnumerable<Group>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [DataMember]
        SortedDictionary<int, Group> _groupList = new SortedDictionary<int, Group>();

        private bool _modified = false;

        public GroupList()
        {
        }

        #region Properties

        [DataMember]
        public bool Modified
        {
            get { return _modified; }
            set { _modified = value; }
        }

        public int Count
        {
            get { return _groupList.Count; }
        }

        /// <summary>
        /// By ID, not position. An unknown ID returns null and logs a warning.
        /// </summary>
        public Group this[int groupID]
        {
            get
            {
                Group group;
                if (!_groupList.TryGetValue(groupID, out group))
                {
                    log.WarnFormat("GroupID: {0} was not found", groupID);
                }
                return group;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the group, or replaces the one with the same ID.
        /// </summary>
        public void Add(Group group)
        {
            _groupList[group.GroupID] = group;
            _modified = true;
        }

        public void Add(GroupList groupList)
        {
            foreach (Group group in groupList)
            {
                Add(group);
            }
        }

        public void Remove(GroupList groupList)
        {
            foreach (Group group in groupList)
            {
                _groupList.Remove(group.GroupID);
                _modified = true;
            }
        }

        /// <summary>
        /// The groups with the given IDs; unknown IDs are skipped, so the result may be empty.
        /// </summary>
        public GroupList GetGroups(List<int> groupIDs)
        {
            return ToGroupList(_groupList.Values.Where(g => groupIDs.Contains(g.GroupID)));
        }

        /// <summary>
        /// Direct children only; a group is never its own child, so a tree walk always ends.
        /// </summary>
        public GroupList GetChildren(int parentId)
        {
            return ToGroupList(_groupList.Values.Where(g => g.ParentGroupID == parentId && g.GroupID != parentId));
        }

        // Groups of this list equal (all fields) to one in other; the result shares instances
        public GroupList Intersection(GroupList other)
        {
            return ToGroupList(_groupList.Values.Intersect(other));
        }

        // Groups of this list with no equal group in other, so an edited group counts as different
        public GroupList Difference(GroupList other)
        {
            return ToGroupList(_groupList.Values.Except(other));
        }

        // A new list with the groups of both; for a shared ID the group of second wins
        public GroupList UnionGroupList(GroupList second)
        {
            GroupList list = ToGroupList(_groupList.Values);
            if (second != null)
            {
                list.Add(second);
            }
            return list;
        }

        private static GroupList ToGroupList(IEnumerable<Group> groups)
        {
            GroupList list = new GroupList();
            foreach (Group group in groups)
            {
                list.Add(group);
            }
            return list;
        }

        public IEnumerator<Group> GetEnumerator()
        {
            return _groupList.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
