using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelriRix.Messaging;
using SelriRix.Scheduler.PreConditions;
using SelriRix.Scheduler.Triggers;
using SelriRix.Scheduler.XmlConfig;
using SelriRix.Share;
using SelriRix.Share.Network;

namespace SelriRix.Scheduler
{
    /// <summary>
    /// Signatures for handlers that receive one task or a batch of tasks.
    /// </summary>
    public delegate void ScheduledTaskHandler(Task task);

    public delegate void ScheduledTaskListHandler(List<Task> tasks);

    /// <summary>
    /// Serialized by name; the description text is for display and does not travel with the value.
    /// </summary>
    [DataContract]
    public enum TaskState
    {
        [Description("Waiting for conditions")]
        [EnumMember]
        WaitingForPreConditions,
        [Description("Warning sent")]
        [EnumMember]
        WarningSentToClient,
        [Description("Execution stopped by user")]
        [EnumMember]
        ExecutionStoppedByUser,
        [EnumMember]
        [Description("Execution postponed by user")]
        ExecutionPostponed,
        [Description("Execution started")]
        [EnumMember]
        ExecutionStarted,
        [EnumMember]
        [Description("Execution completed")]
        ExecutionCompleted
    }
}
