using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelriRix.ApplicationService.Share;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// The day's statistics and group summary, broadcast to subscribed admin clients.
    /// </summary>
    [DataContract]
    public class EODStatsCommand : CommandBase
    {
        public EODStatsCommand() : base(RequestType.EODStats)
        {
        }

        [DataMember]
        public IList<EODStatItem> EODStats { get; set; }

        [DataMember]
        public IList<SummaryStatItem> GroupSummary { get; set; }
    }
}
