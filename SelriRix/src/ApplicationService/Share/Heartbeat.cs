/*
 * Carries one client heartbeat as a serializable record. The full constructor fills every data
 * member, and IsActive compares the stored Time against the current clock to tell whether the
 * client is still sending. The parameterless constructor lets the serializer create an instance
 * and set the members afterwards.
 */
using System;
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// The last heartbeat a client sent, as passed to IApplicationServer.HeartBeat.
    /// </summary>
    [DataContract]
    public class Heartbeat
    {
        public Heartbeat()
        {
        }

        /// <summary>
        /// The parameters follow the order in which HeartbeatManager.HeartbeatRecieved passes them,
        /// and each is copied to the property of the same meaning.
        /// </summary>
        public Heartbeat(string domain, string clientID, string username, DateTimeOffset time, float cpuUsage, float availableRAM,
            bool desktopClientConnected, bool keepActive, DateTime keepActiveTime)
        {
            Domain = domain;
            ClientID = clientID;
            Username = username;
            Time = time;
            CpuUsage = cpuUsage;
            AvailableRAM = availableRAM;
            DesktopClientConnected = desktopClientConnected;
            KeepActive = keepActive;
            KeepActiveTime = keepActiveTime;
        }

        #region Properties

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public string ClientID { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public DateTimeOffset Time { get; set; }

        [DataMember]
        public float CpuUsage { get; set; }

        [DataMember]
        public float AvailableRAM { get; set; }

        [DataMember]
        public bool DesktopClientConnected { get; set; }

        [DataMember]
        public bool KeepActive { get; set; }

        [DataMember]
        public DateTime KeepActiveTime { get; set; }

        #endregion

        /// <summary>
        /// True when the heartbeat is no older than the interval, in milliseconds (the unit the
        /// senders sleep between heartbeats).
        /// </summary>
        public bool IsActive(int heartbeatInterval)
        {
            // DateTimeOffset subtraction compares instants whatever their offsets. With an
            // interval of 5000 and a Time 3 seconds ago, 3 s <= 5 s gives true; a Time in the
            // future gives a negative difference and also counts as active.
            return DateTimeOffset.Now - Time <= TimeSpan.FromMilliseconds(heartbeatInterval);
        }
    }
}
