using System;
using System.Runtime.Serialization;

namespace SelriRix.Messaging
{
    /// <summary>
    /// A command with its routing header; the only payload sent between the services and clients.
    /// </summary>
    [DataContract]
    public class Message
    {
        public Message()
        {
        }

        public Message(Header header, CommandBase command)
        {
            Header = header;
            Command = command;
        }

        [DataMember]
        public Header Header { get; set; }

        [DataMember]
        public CommandBase Command { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Header, Command);
        }
    }
}
