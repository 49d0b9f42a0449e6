/*
 * Lists the power operations a PC power command can request, each tagged with the text the UI
 * shows for it, and marked for data contract serialization.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SelriRix.Commands.Management.Share
{
    // Power functions of a PCPowerCommand, listed in the UI by description
    [DataContract]
    public enum PCPowerFunctionTypes
    {
        [EnumMember]
        [Description("Power Off")]
        PowerOff,
        /// <summary>
        /// The member named Wake is shown in the UI as "Sleep".
        /// </summary>
        [EnumMember]
        [Description("Sleep")]
        Wake,
        [EnumMember]
        [Description("Shutdown")]
        GracefulShutdown,
        [EnumMember]
        [Description("Reboot")]
        Reboot,
        [EnumMember]
        [Description("Log Off")]
        Logoff,
        /// <summary>
        /// Values count up from 0 in declaration order, so Hibernate is 5.
        /// </summary>
        [EnumMember]
        [Description("Hibernate")]
        Hibernate
    }
}
