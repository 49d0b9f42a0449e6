using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelriRix.ApplicationService.Share;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// The hour's statistics, broadcast to subscribed admin clients.
    /// </summary>
    [DataContract]
    public class HourlyStatsCommand : CommandBase
    {
        public HourlyStatsCommand() : base(RequestType.HourlyStats)
        {
        }

        [DataMember]
        public IList<HourlyStatItem> HourlyStats { get; set; }
    }
}
