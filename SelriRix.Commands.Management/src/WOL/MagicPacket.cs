using System;
using System.Net;
using System.Net.Sockets;

namespace SelriRix.Commands.Management.WOL
{
    /// <summary>
    /// Sends Wake-on-LAN magic packets: 6 bytes of 0xFF followed by the MAC address 16 times,
    /// over UDP.
    /// </summary>
    public class MagicPacket
    {
        public const int PacketLength = 102;

        // Parse a MAC address written as 12 hex digits, with or without ':', '-' or '.' separators
        public static byte[] ParseMac(string mac)
        {
            string hex = mac.Replace(":", "").Replace("-", "").Replace(".", "").Trim();
            byte[] bytes = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        // Build the 102 byte packet for a MAC address
        public static byte[] Create(byte[] mac)
        {
            byte[] packet = new byte[PacketLength];
            for (int i = 0; i < 6; i++)
            {
                packet[i] = 0xFF;
            }
            for (int i = 1; i <= 16; i++)
            {
                Buffer.BlockCopy(mac, 0, packet, i * 6, 6);
            }
            return packet;
        }

        // Address the packet goes to for the request type
        public static IPAddress GetTarget(WOLRequest request, IPAddress ipAddress, IPAddress subnetMask)
        {
            switch (request)
            {
                case WOLRequest.DirectedIP:
                    return ipAddress;

                case WOLRequest.DirectedSubnet:
                    byte[] ip = ipAddress.GetAddressBytes();
                    byte[] mask = subnetMask.GetAddressBytes();
                    for (int i = 0; i < ip.Length; i++)
                    {
                        ip[i] = (byte)(ip[i] | ~mask[i]);
                    }
                    return new IPAddress(ip);

                default:
                    return IPAddress.Broadcast;
            }
        }

        // Send a magic packet for mac
        public static void Send(string mac, WOLRequest request, IPAddress ipAddress, IPAddress subnetMask, int port)
        {
            IPAddress target = GetTarget(request, ipAddress, subnetMask);
            using (UdpClient client = new UdpClient())
            {
                client.EnableBroadcast = true;
                byte[] packet = Create(ParseMac(mac));
                client.Send(packet, packet.Length, new IPEndPoint(target, port));
            }
        }
    }
}
