using System;
using System.Runtime.Serialization;
using SelriRix.ApplicationService.Share;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// The latest heartbeats, broadcast to subscribed admin clients.
    /// </summary>
    [DataContract]
    public class HeartbeatBroadcastCommand : CommandBase
    {
        public HeartbeatBroadcastCommand() : base(RequestType.HeartbeatBroadcast)
        {
        }

        [DataMember]
        public HeartbeatList HeartbeatList { get; set; }
    }
}
