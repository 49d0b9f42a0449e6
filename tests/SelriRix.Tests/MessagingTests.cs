/*
 * Sends commands through DataContractSerializer round trips and then executes the copies. A
 * Wake-on-LAN command wrapped in a Message must send a magic packet to a local UDP receiver. A
 * script command must run a PowerShell script from its ScriptList and raise CommandExited with its
 * TaskId.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using SelriRix.Commands.Management.WOL;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Share.Scripts;
using Xunit;

namespace SelriRix.Tests
{
    public class MessagingTests
    {
        /// <summary>
        /// Serialises into memory, rewinds to the start and deserialises, so the result is a
        /// separate object graph built only from what the contract carries.
        /// </summary>
        private static T RoundTrip<T>(T obj)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void WakeOnLANCommand_SentInAMessageSendsAMagicPacket()
        {
            // Binding to port 0 lets the system choose a free port, which the command is then
            // given.
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // If no packet arrives, Receive throws after five seconds instead of blocking
                // forever.
                receiver.Client.ReceiveTimeout = 5000;
                WakeOnLANCommand wol = new WakeOnLANCommand
                {
                    WolRequest = WOLRequest.DirectedIP,
                    Port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port,
                    ClientsLoaded = true
                };
                wol.AddClient(IPAddress.Loopback, IPAddress.Parse("255.0.0.0"), "00-1A-2B-3C-4D-5E");

                // The command travels to the desktop service as a Message
                Message received = RoundTrip(new Message(new Header("EmailProcessor", "PC1"), wol));
                Assert.Equal("PC1", received.Header.To);
                received.Command.Execute();

                IPEndPoint from = null;
                byte[] packet = receiver.Receive(ref from);
                // A magic packet is 6 bytes of 0xFF followed by the MAC repeated 16 times: 6 + 16
                // × 6 = 102, and the last repetition starts at 6 + 15 × 6 = 96.
                Assert.Equal(102, packet.Length);
                for (int i = 0; i < 6; i++)
                {
                    Assert.Equal(0xFF, packet[i]);
                }
                Assert.Equal(new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E }, new ArraySegment<byte>(packet, 96, 6));
            }
        }

        [Fact]
        public void ScriptCommand_RunsTheScriptAndRaisesCommandExited()
        {
            string file = Path.Combine(Path.GetTempPath(), "selririx-script-" + Guid.NewGuid().ToString("N") + ".txt");
            ScriptList scripts = new ScriptList();
            scripts.Add(5, "write", "", "param($path) Set-Content -Path $path -Value ('ran ' + (2 + 3))", DateTime.Today, SelriRix.Share.Share.POWERSHELL_SCRIPT);

            // The command is round-tripped empty, so the list filled next must exist after
            // deserialisation.
            ScriptCommand command = RoundTrip(new ScriptCommand { TaskId = "task-5" });
            command.RunScriptInfoList.Add(new RunScriptInfo { ScriptID = 5, Args = file });
            command.ScriptSourceList = scripts;
            string exited = null;
            command.CommandExited += id => exited = id;
            try
            {
                command.Execute();
                // Both checks run right after Execute returns, so the script has finished and the
                // event has fired by then.
                Assert.Equal("task-5", exited);
                Assert.Equal("ran 5", File.ReadAllText(file).Trim());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
