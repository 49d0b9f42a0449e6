/*
 * Lists the monitor operations a command can request, each tagged with the text the UI shows for
 * it; the DataContract and EnumMember attributes let the values cross the service boundary.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SelriRix.Commands.Management.Share
{
    // Monitor functions of a MonitorCommands, listed in the UI by description
    [DataContract]
    public enum MonitorFunctionTypes
    {
        /// <summary>
        /// The first three members change the monitor power state; the other four change the
        /// display topology.
        /// </summary>
        [EnumMember]
        [Description("Monitor On")]
        MonitorOn,
        [EnumMember]
        [Description("Monitor Power Off")]
        MonitorPowerOff,
        [EnumMember]
        [Description("Monitor Low Power")]
        MonitorLowPower,
        [EnumMember]
        [Description("Duplicate Display")]
        MonitorDuplicate,
        [EnumMember]
        [Description("Extend Display")]
        MonitorExtend,
        [EnumMember]
        [Description("Internal Display Only")]
        MonitorInternal,
        /// <summary>
        /// Members are numbered from 0 in declaration order, so this one is 6.
        /// </summary>
        [EnumMember]
        [Description("External Display Only")]
        MonitorExternal
    }
}
