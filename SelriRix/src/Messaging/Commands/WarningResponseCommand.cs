using System;
using System.Runtime.Serialization;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// The desktop client's answer to a warning, or its notice that a task it ran has exited.
    /// </summary>
    [DataContract]
    public class WarningResponseCommand : CommandBase
    {
        public WarningResponseCommand() : base(RequestType.WarningResponse)
        {
        }

        // ID of the task answered
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public WarningResponseEnum WarningReponseType { get; set; }

        [DataMember]
        public TimeSpan PostponePeriod { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}, TaskId: {2}", base.ToString(), WarningReponseType, ID);
        }
    }
}
