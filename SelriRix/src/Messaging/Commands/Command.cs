using System;
using System.Runtime.Serialization;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// A command that is only its request type, such as a schedule update or connection notice;
    /// the receiver acts on the request, so Execute does nothing.
    /// </summary>
    [DataContract]
    public class Command : CommandBase
    {
        public Command(RequestType requestType) : base(requestType)
        {
        }
    }
}
