using System;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// Keeps the last heartbeat of every client. One instance per process; the server calls it
    /// from many threads at once.
    /// </summary>
    public class HeartbeatManager
    {
        private static readonly HeartbeatManager _instance = new HeartbeatManager();

        private readonly HeartbeatList _allHeartbeats = new HeartbeatList();

        private HeartbeatManager()
        {
        }

        public static HeartbeatManager Instance()
        {
            return _instance;
        }

        /// <summary>
        /// The live list; lock on it to enumerate.
        /// </summary>
        public HeartbeatList AllHeartbeats
        {
            get { return _allHeartbeats; }
        }

        public void HeartbeatRecieved(string domain, string clientID, string username, DateTimeOffset time, float cpu, float availableRAM,
            bool desktopClientConnected, bool keepActive, DateTime keepActiveTime)
        {
            Heartbeat heartbeat = new Heartbeat(domain, clientID, username, time, cpu, availableRAM, desktopClientConnected, keepActive, keepActiveTime);
            lock (_allHeartbeats)
            {
                _allHeartbeats.Add(heartbeat);
            }
        }

        /// <summary>
        /// A new list holding the latest heartbeat of each client; the caller may clear it.
        /// </summary>
        public HeartbeatList GetLatestHeartbeats()
        {
            HeartbeatList heartbeats = new HeartbeatList();
            lock (_allHeartbeats)
            {
                heartbeats.Add(_allHeartbeats);
            }
            return heartbeats;
        }
    }
}
