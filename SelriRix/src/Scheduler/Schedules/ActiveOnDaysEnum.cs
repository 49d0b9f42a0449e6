/*
 * Ordinal choices, First through Forth plus Last, that a schedule can be active on; serialized by
 * member name.
 */
using System.Runtime.Serialization;

namespace SelriRix.Scheduler.Schedules
{
    [DataContract]
    public enum ActiveOnDaysEnum
    {
        [EnumMember]
        First,
        [EnumMember]
        Second,
        [EnumMember]
        Third,
        [EnumMember]
        Forth,
        [EnumMember]
        Last
    }
}
