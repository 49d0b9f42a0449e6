using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// Heartbeats keyed by client ID, one per client.
    /// </summary>
    [DataContract]
    public class HeartbeatList : IEnumerable<Heartbeat>
    {
        [DataMember]
        Dictionary<string, Heartbeat> _heartbeats = new Dictionary<string, Heartbeat>();

        public HeartbeatList()
        {
        }

        public int Count
        {
            get { return _heartbeats.Count; }
        }

        /// <summary>
        /// Null for a client with no heartbeat.
        /// </summary>
        public Heartbeat this[string clientID]
        {
            get
            {
                Heartbeat heartbeat;
                lock (_heartbeats)
                {
                    _heartbeats.TryGetValue(clientID, out heartbeat);
                }
                return heartbeat;
            }
        }

        /// <summary>
        /// Replaces the client's previous heartbeat. Lookups and adds lock the map, so clients can
        /// be checked while heartbeats arrive.
        /// </summary>
        public void Add(Heartbeat heartbeat)
        {
            lock (_heartbeats)
            {
                _heartbeats[heartbeat.ClientID] = heartbeat;
            }
        }

        public void Add(HeartbeatList heartbeatList)
        {
            foreach (Heartbeat heartbeat in heartbeatList)
            {
                Add(heartbeat);
            }
        }

        public void Clear()
        {
            _heartbeats.Clear();
        }

        /// <summary>
        /// Splits the list into packets of at most perBroadcast heartbeats.
        /// </summary>
        public List<HeartbeatList> GetHeartbeatBroadcastSets(int perBroadcast)
        {
            List<HeartbeatList> sets = new List<HeartbeatList>();
            HeartbeatList set = null;

            foreach (Heartbeat heartbeat in _heartbeats.Values)
            {
                if (set == null || set.Count >= perBroadcast)
                {
                    set = new HeartbeatList();
                    sets.Add(set);
                }
                set.Add(heartbeat);
            }

            return sets;
        }

        public IEnumerator<Heartbeat> GetEnumerator()
        {
            return _heartbeats.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
