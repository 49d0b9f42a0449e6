using System;
using System.Runtime.Serialization;

namespace SelriRix.Commands.Management.Share
{
    // How hard a power function pushes past applications that do not close.
    // Yes (the UI's check box) is the same value as Force, so a forced request from the UI is forced.
    [DataContract]
    public enum Force
    {
        [EnumMember]
        No = 0,
        [EnumMember]
        Force = 1,
        Yes = 1,
        [EnumMember]
        ForceIfHung = 2
    }
}
