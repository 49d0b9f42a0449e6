using System.ComponentModel;
using System.Runtime.Serialization;

namespace SelriRix.Scheduler.Triggers
{
    /// <summary>
    /// Kind of schedule that starts a task; the description is what the Trigger column shows.
    /// Serialized by name.
    /// </summary>
    [DataContract]
    public enum TriggerType
    {
        [Description("One Time")]
        [EnumMember]
        OneTime,
        [Description("Daily")]
        [EnumMember]
        Daily,
        [Description("Weekly")]
        [EnumMember]
        Weekly,
        [Description("Monthly")]
        [EnumMember]
        Monthly,
        [Description("Performance Counter")]
        [EnumMember]
        PerformanceCounter
    }
}
