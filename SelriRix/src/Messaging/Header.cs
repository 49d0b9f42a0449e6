using System;
using System.Runtime.Serialization;

namespace SelriRix.Messaging
{
    /// <summary>
    /// Routing of a message. A non-empty To names one client, or all clients when "*"; an empty To
    /// sends to the members of GroupId.
    /// </summary>
    [DataContract]
    public class Header
    {
        public Header(string from, string to)
        {
            From = from;
            To = to;
        }

        [DataMember]
        public string From { get; set; }

        [DataMember]
        public string To { get; set; }

        [DataMember]
        public int GroupId { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(To)
                ? string.Format("From: {0}, GroupId: {1}", From, GroupId)
                : string.Format("From: {0}, To: {1}", From, To);
        }
    }
}
