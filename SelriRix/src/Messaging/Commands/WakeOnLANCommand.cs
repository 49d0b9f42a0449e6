using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using log4net;
using SelriRix.Commands.Management.WOL;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// Sends a Wake-on-LAN magic packet to each added client. The clients are either added by the
    /// sender (ClientsLoaded) or looked up from GroupIdList by the desktop service before Execute.
    /// </summary>
    [DataContract]
    public class WakeOnLANCommand : CommandBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public WakeOnLANCommand() : base(RequestType.WakeOnLAN)
        {
            Port = SelriRix.Share.Share.DEFAULT_WOL_PORT;
            GroupIdList = new List<int>();
            _clients = new List<WOLClient>();
        }

        [DataMember]
        public WOLRequest WolRequest { get; set; }

        [DataMember]
        public int Port { get; set; }

        // True when the clients to wake have been added already
        [DataMember]
        public bool ClientsLoaded { get; set; }

        // Groups whose clients are woken
        [DataMember]
        public List<int> GroupIdList { get; set; }

        [DataMember]
        private List<WOLClient> _clients;

        // Add a client to wake by the address, mask and MAC of its active NIC
        public void AddClient(IPAddress ipAddress, IPAddress subnetMask, string mac)
        {
            if (_clients == null)
            {
                _clients = new List<WOLClient>();
            }
            _clients.Add(new WOLClient
            {
                IPAddress = ipAddress == null ? null : ipAddress.ToString(),
                SubnetMask = subnetMask == null ? null : subnetMask.ToString(),
                MAC = mac
            });
        }

        public override void Execute()
        {
            if (_clients == null)
            {
                return;
            }
            foreach (WOLClient client in _clients)
            {
                // One failed client does not stop the others
                try
                {
                    MagicPacket.Send(client.MAC, WolRequest,
                        client.IPAddress == null ? null : IPAddress.Parse(client.IPAddress),
                        client.SubnetMask == null ? null : IPAddress.Parse(client.SubnetMask), Port);
                    log.DebugFormat("Magic packet sent to {0} ({1}, {2}) on port {3}", client.MAC, client.IPAddress, WolRequest, Port);
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Error sending magic packet to {0}: {1}", client.MAC, e.ToString());
                }
            }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}, port {2}", base.ToString(), WolRequest, Port);
        }

        // A client to wake
        [DataContract]
        private class WOLClient
        {
            [DataMember]
            public string IPAddress { get; set; }

            [DataMember]
            public string SubnetMask { get; set; }

            [DataMember]
            public string MAC { get; set; }
        }
    }
}
