/*
 * Listens on a UDP port on a dedicated thread and hands each received datagram to PacketArrived
 * subscribers as text: the sender's address and port, then the bytes in hexadecimal. Port must be
 * set before Start, since Listen binds to it when the thread begins. Stop clears _active, closes
 * the socket so a blocked Receive ends, and aborts the thread. Any exception ends listening, and
 * only a new Start listens again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Reflection;

using log4net;

namespace DesktopClient
{
    public class WOLListener
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private UdpClient _receivingUdpClient;
        private int _port;

        private Thread _listenerThread;
        private bool _active;

        // Event Members
        public delegate void PacketArrivedHandler(string message);
        public event PacketArrivedHandler PacketArrived;

        public WOLListener(){}

        #region Properties...
        public int Port 
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        #endregion

        public void Start()
        {
            // Not marked as a background thread, so it keeps the process running until it ends.
            _listenerThread = new Thread(Listen);
            _listenerThread.Name = "Sniffer Thread";

            _active = true;
            _listenerThread.Start();
        }

        public void Stop()
        {
            _active = false;

            if (_receivingUdpClient != null)
            {
                // Closing the socket makes a blocked Receive throw; Listen logs that and leaves
                // its loop.
                _receivingUdpClient.Close();
            }

            if (_listenerThread != null)
            {
                _listenerThread.Abort();
            }
        }

        private void Listen()
        {
            log.DebugFormat("Wake On LAN Listner started using port: {0}", _port);

            // Receive overwrites this endpoint with each sender's address and port.
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

            try
            {
                // listen on port _port
                _receivingUdpClient = new UdpClient(_port);

                while (_active)
                {
                    // Blocks until a message returns on this socket from a remote host.
                    Byte[] receiveBytes = _receivingUdpClient.Receive(ref remoteEndPoint);
                    // Subscribers run on the listener thread, so a slow handler delays the next
                    // Receive.
                    DataRecieved(receiveBytes, remoteEndPoint.Address.ToString(), remoteEndPoint.Port);
                }
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Exception listening for WOL Packets {0}", cE.ToString());
            }
            finally
            {
                if (_receivingUdpClient != null)
                {
                    _receivingUdpClient.Close();
                }
            }
        }

        private void DataRecieved(byte[] receiveBytes, string remoteIP, int remotePort)
        {
            try
            {
                System.Text.StringBuilder output = new System.Text.StringBuilder();

                // Receive packet details...
                output.Append(string.Format("Source IP {0}:{1}", remoteIP, remotePort));
                output.Append("\r\n");

                // Append raw data as hex
                output.Append(string.Format("Raw data ({0} bytes)\r\n", receiveBytes.Length));
                for (int i = 0; i < receiveBytes.Length; i++)
                {
                    // Each byte becomes two uppercase hex digits and a space: bytes 255 and 10
                    // give "FF 0A ".
                    output.Append(string.Format("{0:X2} ", receiveBytes[i]));
                }

                output.Append("\r\n");
                output.Append("\r\n");

                if (PacketArrived != null)
                {
                    PacketArrived(output.ToString());
                }
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Exception formatting WOL Packet {0}", cE.ToString());
            }
        }
    }
}
