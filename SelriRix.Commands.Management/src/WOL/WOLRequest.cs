using System;
using System.Runtime.Serialization;

namespace SelriRix.Commands.Management.WOL
{
    // Where a magic packet is sent: the local broadcast address, the client's own IP,
    // or the broadcast address of the client's subnet
    [DataContract]
    public enum WOLRequest
    {
        [EnumMember]
        Broadcast,
        [EnumMember]
        DirectedIP,
        [EnumMember]
        DirectedSubnet
    }
}
