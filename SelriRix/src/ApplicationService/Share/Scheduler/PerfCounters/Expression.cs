/*
 * Comparison operators, each with display text in Description and marked EnumMember so it crosses
 * the service boundary by name.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share.Scheduler.PerfCounters
{
    [DataContract]
    public enum Expression
    {
        [Description("Less Than")]
        [EnumMember]
        LessThan,
        [EnumMember]
        [Description("Greater Than")]
        GreaterThan,
        [Description("Equal")]
        [EnumMember]
        Equal,
        [EnumMember]
        [Description("Greater Than or Equal")]
        GreaterThanEqual
    }
}
