using System;
using System.Runtime.Serialization;
using SelriRix.Messaging.Commands;
using SelriRix.Share;

namespace SelriRix.Messaging
{
    /// <summary>
    /// Base of every command sent in a Message or held by a scheduled Task. Request says what the
    /// command is; ExecutionTargetEnum says whether the desktop service or the desktop client runs it.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Command))]
    [KnownType(typeof(PCPowerCommand))]
    [KnownType(typeof(MonitorCommands))]
    [KnownType(typeof(PowerOnCommand))]
    [KnownType(typeof(WakeOnLANCommand))]
    [KnownType(typeof(RunProgramCommand))]
    [KnownType(typeof(ScriptCommand))]
    [KnownType(typeof(AnnouncementCommand))]
    [KnownType(typeof(StatusCommand))]
    [KnownType(typeof(WarningCommand))]
    [KnownType(typeof(WarningResponseCommand))]
    [KnownType(typeof(HeartbeatBroadcastCommand))]
    [KnownType(typeof(StatisticsCommand))]
    [KnownType(typeof(HourlyStatsCommand))]
    [KnownType(typeof(EODStatsCommand))]
    public abstract class CommandBase
    {
        // Raised with TaskId when a program or script started by Execute has ended
        public delegate void CommandExitedDelegate(string taskId);
        public event CommandExitedDelegate CommandExited;

        protected CommandBase(RequestType request)
        {
            Request = request;
            ExecutionTargetEnum = ExecutionTargetEnum.Service;
        }

        [DataMember]
        public RequestType Request { get; protected set; }

        [DataMember]
        public ExecutionTargetEnum ExecutionTargetEnum { get; set; }

        // ID of the task that runs this command, so its exit can be tied back to the task
        [DataMember]
        public string TaskId { get; set; }

        [DataMember]
        public string Description { get; set; }

        // Do the command's work on this machine
        public virtual void Execute()
        {
        }

        protected void OnCommandExited()
        {
            CommandExitedDelegate handler = CommandExited;
            if (handler != null)
            {
                handler(TaskId);
            }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Description) ? Request.GetDescription() : Description;
        }
    }

    // Raised by the request type editor when the user picks another request type
    public delegate void RequestTypeChanged(RequestType requestType);
}
