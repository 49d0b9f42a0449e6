/*
 * Data-contract enums for messaging: answers to task warnings, where a command runs, and the kind
 * of each request. Every member carries EnumMember, so it is serialized by name and renaming one
 * breaks the other side.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using SelriRix.ApplicationService.Share;

namespace SelriRix.Messaging
{
    /// <summary>
    /// Answers to a warning; Stop and Postpone match TaskState's stopped-by-user and postponed
    /// states.
    /// </summary>
    [DataContract]
    public enum WarningResponseEnum
    {
        [EnumMember]
        RunNow,
        [EnumMember]
        Stop,
        [EnumMember]
        Postpone,
        [EnumMember]
        ExecutionCompleted
    }

    [DataContract]
    public enum ExecutionTargetEnum
    {
        [EnumMember]
        Service,
        [EnumMember]
        Client,
        /// <summary>
        /// Obsolete, so new uses draw a compiler warning, yet still an EnumMember, so data holding
        /// Both still deserializes.
        /// </summary>
        [EnumMember]
        [System.Obsolete]
        Both,
        [EnumMember]
        Auto
    }

    /// <summary>
    /// Kinds of request; only some members carry a Description for display text.
    /// </summary>
    [DataContract]
    public enum RequestType
    {
        [Description("Power Mangement")]
        [EnumMember]
        PowerMangement,
        [Description("Monitor Mangement")]
        [EnumMember]
        MonitorMangement,
        [Description("Power On")]
        [EnumMember]
        PowerOn,
        [EnumMember]
        [Description("Run Program")]
        RunProgram,
        [EnumMember]
        Status,
        [EnumMember]
        Chat,
        [EnumMember]
        ScheduleUpdate,
        [EnumMember]
        HeartBeat,
        [EnumMember]
        ConnectionEstablished,
        [EnumMember]
        Warning,
        [EnumMember]
        WarningResponse,
        [Description("Announcement")]
        [EnumMember]
        Announcement,
        [EnumMember]
        [Description("Script")]
        Script,
        [Description("Wake On LAN")]
        [EnumMember]
        WakeOnLAN,
        [EnumMember]
        [Description("WOL Listener")]
        WOLListener,
        [EnumMember]
        HeartbeatBroadcast,
        [EnumMember]
        Statistics,
        [EnumMember]
        HourlyStats,
        [EnumMember]
        EODStats,
        [EnumMember]
        RefreshScripts,
        [EnumMember]
        RefreshSettings
    }
}
