using System;
using System.Runtime.Serialization;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// Warns the logged-on user that a task is about to run; the desktop client answers with a
    /// WarningResponseCommand for the same task ID.
    /// </summary>
    [DataContract]
    public class WarningCommand : CommandBase
    {
        public WarningCommand(string taskId, string warningMessage, TimeSpan warnPeriod, bool vocalWarning) : base(RequestType.Warning)
        {
            TaskId = taskId;
            WarningMessage = warningMessage;
            WarnPeriod = warnPeriod;
            VocalWarning = vocalWarning;
            ExecutionTargetEnum = ExecutionTargetEnum.Client;
        }

        [DataMember]
        public string WarningMessage { get; set; }

        // How long the user has to answer before the task runs
        [DataMember]
        public TimeSpan WarnPeriod { get; set; }

        [DataMember]
        public bool VocalWarning { get; set; }
    }
}
