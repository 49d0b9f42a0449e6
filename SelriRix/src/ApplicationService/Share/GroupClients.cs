/*
 * Keeps a serializable map from integer group IDs to lists of client ID strings, plus a Modified
 * flag that the adding and removing methods raise. Add checks Exists so that no group holds a
 * client twice, and it creates a group's list on first use. Query methods list groups, a group's
 * clients, a client's groups, or clients across groups. Clone copies through a byte-array round
 * trip, whereas the indexer shares the stored list.
 */
#region using directives

using System.Collections.Generic;
using System.Runtime.Serialization;

using SelriRix.Share;

#endregion

namespace SelriRix.ApplicationService.Share
{
    [DataContract]
    public class GroupClients
    {
        private bool _modified;
        /// <summary>
        /// The private map itself is the data member, while _modified is serialized through the
        /// Modified property.
        /// </summary>
        [DataMember]
        Dictionary<int, List<string>> _groupsClients;

        public GroupClients()
        {
            _groupsClients = new Dictionary<int, List<string>>();
            _modified = false;
        }

        #region Properities

        [DataMember]
        public bool Modified
        {
            get { return _modified; }
            set { _modified = value; }
        }
        
        #endregion Properities

        #region Methods

        /// <summary>
        /// Returns false when the map is empty, when the group is absent or empty, or when the
        /// group has no entry equal to clientID.
        /// </summary>
        public bool Exists(int groupID, string clientID)
        {
            List<string> clients = null;

            if (_groupsClients == null || _groupsClients.Count == 0)
            {
                return false;
            }

            if (_groupsClients.ContainsKey(groupID) == true)
            {
                clients = _groupsClients[groupID];
            }

            if (clients == null || clients.Count == 0)
            {
                return false;
            }

            if (clients.IndexOf(clientID) < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns without change when the pair already exists, so calling Add(3, "x") twice leaves
        /// group 3 as ["x"] and sets Modified only once.
        /// </summary>
        public void Add(int groupID, string clientID)
        {
            List<string> clients = null;

            if (Exists(groupID, clientID) == false)
            {
                if (_groupsClients != null && _groupsClients.Count > 0)
                {
                    if (_groupsClients.ContainsKey(groupID))
                    {
                        clients = _groupsClients[groupID];
                    }
                }

                if (clients == null)
                {
                    clients = new List<string>();
                    _groupsClients.Add(groupID, clients);
                }

                clients.Add(clientID);
                _modified = true;
            }
        }

        /// <summary>
        /// Uses the single-pair Add, so duplicates are skipped, yet Modified is set even when
        /// nothing new was added.
        /// </summary>
        public void Add(GroupClients groupClients)
        {
            foreach (int group in groupClients.GetGroups())
            {
                foreach (string clientID in groupClients.GetClients(group))
                {
                    Add(group, clientID);
                }
            }

            _modified = true;
        }

        public void Remove(int groupID)
        {
            if (_groupsClients.ContainsKey(groupID) == true)
            {
                _groupsClients.Remove(groupID);
                _modified = true;
            }
        }

        /// <summary>
        /// Dictionary.Remove ignores missing IDs, so Modified is set for every listed group,
        /// whether it is present here or not.
        /// </summary>
        public void Remove(GroupList groupList)
        {
            foreach (Group group in groupList)
            {
                _groupsClients.Remove(group.GroupID);
                _modified = true;
            }
        }

        /// <summary>
        /// Indexes the map directly, so an unknown groupID throws KeyNotFoundException.
        /// </summary>
        public void Remove(int groupID, string clientID)
        {
            List<string> clients = _groupsClients[groupID];
            if (clients.Contains(clientID) == true)
            {
                clients.Remove(clientID);
                _modified = true;
            }
        }

        /// <summary>
        /// Enumerating Keys is allowed here because only the lists change, not the keys. Groups
        /// left empty stay in the map.
        /// </summary>
        public void Remove(string clientID)
        {
            foreach (int groupID in _groupsClients.Keys)
            {
                Remove(groupID, clientID);
            }
        }

        /// <summary>
        /// Counts groups, not clients.
        /// </summary>
        public int Count()
        {
            return _groupsClients.Count;
        }

        public int Count(int groupId)
        {
            int count = 0;
            if (_groupsClients.ContainsKey(groupId))
            {
                count = _groupsClients[groupId].Count;
            }
            return count;
        }
        
        /// <summary>
        /// Returns null for an unknown group. Otherwise it returns the stored list itself, so edits
        /// made through it change this instance without setting Modified.
        /// </summary>
        public List<string> GetClients(int groupID)
        {
            List<string> clients = null;

            if (_groupsClients == null || _groupsClients.ContainsKey(groupID) == false)
            {
                return clients;
            }

            clients = _groupsClients[groupID];
            return clients;
        }

        public List<int> GetGroups()
        {
            List<int> groups = new List<int>();

            foreach (int group in _groupsClients.Keys)
            {
                groups.Add(group);
            }

            return groups;
        }

        public List<int> GetGroups(string clientID)
        {
            List<int> groups = new List<int>();

            foreach (int group in _groupsClients.Keys)
            {
                if (IsMember(clientID, group))
                {
                    groups.Add(group);
                }
            }

            return groups;
        }

        private bool IsMember(string clientID, int groupID)
        {
            List<string> clients = _groupsClients[groupID];

            if (clients.Contains(clientID))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown group. The new instance holds the same list
        /// object, so client changes made through it also change this one.
        /// </summary>
        public GroupClients this[int groupID]
        {
            get
            {
                GroupClients group = new GroupClients();
                group._groupsClients[groupID] = _groupsClients[groupID];
                return group;
            }
        }

        /// <summary>
        /// Skips groups not in the map and keeps duplicates: with group 1 holding a and b and group
        /// 2 holding b and c, searching both gives a, b, b, c.
        /// </summary>
        public List<string> GetClientsInGroups(GroupList searchGroups)
        {
            List<string> searchClients = new List<string>();
            List<string> groupClients;

            foreach (Group group in searchGroups)
            {
                groupClients = GetClients(group.GroupID);
                if (groupClients != null)
                {
                    searchClients.AddRange(groupClients);
                }
            }

            return searchClients;
        }

        private bool IsGroupMember(Group findGroup, GroupList searchGroups)
        {
            foreach (Group group in searchGroups)
            {
                if (group.GroupID == findGroup.GroupID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The copy is rebuilt from serialized bytes rather than by sharing references, unlike the
        /// indexer.
        /// </summary>
        public GroupClients Clone()
        {
            // Serialize into a "byte array"
            byte[] serializedBytes = Copy.ConvertToByteArray<GroupClients>(this);

            // Deserialize back into a "reference" object
            GroupClients to = new GroupClients();
            Copy.FromByteArray<GroupClients>(serializedBytes, ref to);
            return to;
        }

        /// <summary>
        /// An unknown source group adds nothing, yet Modified is still set. Clients already in the
        /// destination are skipped by Add.
        /// </summary>
        public void DuplicateClients(int sourceGroupID, int destinationGroupID)
        {
            List<string> sourceClients = GetClients(sourceGroupID);

            if (sourceClients != null)
            {
                foreach (string clientID in sourceClients)
                {
                    Add(destinationGroupID, clientID);
                }
            }

            Modified = true;
        }

        /// <summary>
        /// Empties the map without touching Modified.
        /// </summary>
        public void Clear()
        {
            _groupsClients.Clear();
        }

        /// <summary>
        /// Each client appears once, in the order first met: groups 1 holding a and b and 2 holding
        /// b and c give a, b, c. Contains scans the result list for every client.
        /// </summary>
        public List<string> GetAllClientsInGroups()
        {
            List<string> clients = new List<string>();
            List<string> groupClients;

            foreach (int groupID in _groupsClients.Keys)
            {
                groupClients = GetClients(groupID);
                if (groupClients != null)
                {
                    foreach (string clientID in groupClients)
                    {
                        if (!clients.Contains(clientID))
                        {
                            clients.Add(clientID);
                        }
                    }
                }
            }

            return clients;
        }
        #endregion Methods
    }
}
