using System;
using System.Reflection;
using System.Runtime.Serialization;
using log4net;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// A message for the logged-on user, shown (and spoken when Vocal) by the desktop client.
    /// </summary>
    [DataContract]
    public class AnnouncementCommand : CommandBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AnnouncementCommand() : base(RequestType.Announcement)
        {
            ExecutionTargetEnum = ExecutionTargetEnum.Client;
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public bool Vocal { get; set; }

        // Without a desktop client the announcement can only be logged
        public override void Execute()
        {
            log.InfoFormat("Announcement: {0}", Message);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", base.ToString(), Message);
        }
    }
}
