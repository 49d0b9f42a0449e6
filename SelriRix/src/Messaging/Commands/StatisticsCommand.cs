using System;
using System.Runtime.Serialization;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// The count of active clients, broadcast to subscribed admin clients.
    /// </summary>
    [DataContract]
    public class StatisticsCommand : CommandBase
    {
        public StatisticsCommand() : base(RequestType.Statistics)
        {
        }

        [DataMember]
        public int ActiveClientCount { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1} active", base.ToString(), ActiveClientCount);
        }
    }
}
