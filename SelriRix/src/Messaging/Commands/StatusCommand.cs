using System;
using System.Runtime.Serialization;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// The scheduler status sent to the desktop client: [0] next task, [1] wake-up, [2] performance tasks.
    /// </summary>
    [DataContract]
    public class StatusCommand : CommandBase
    {
        public StatusCommand(string[] status) : base(RequestType.Status)
        {
            Status = status;
            ExecutionTargetEnum = ExecutionTargetEnum.Client;
        }

        [DataMember]
        public string[] Status { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", base.ToString(), Status == null ? string.Empty : string.Join("; ", Status));
        }
    }
}
