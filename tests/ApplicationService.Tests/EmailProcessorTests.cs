/*
 * Runs EmailProcessor against FakeMailServer, a POP3 and SMTP server on ephemeral loopback ports,
 * with settings built in memory and two known clients. The first test reads three mails, expects
 * exactly one Wake-on-LAN packet on a UDP socket the test binds, three SMTP replies and an empty
 * mailbox; the second keeps the mail and exercises Stop and Start. FakeMailServer gives every
 * connection its own background thread. The sessions and the test share Mailbox and Sent under
 * lock(this), and POP3 deletions only take effect when a session ends with QUIT.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SelriRix.ApplicationService.Processing;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using Xunit;

namespace ApplicationService.Tests
{
    /// <summary>
    /// AS13: the e-mail processor reads a POP3 mailbox on loopback, answers by SMTP, wakes known PCs
    /// and deletes the processed mail. The mail servers are small fakes run by the test.
    /// </summary>
    [Collection("ApplicationStatic")]
    public class EmailProcessorTests
    {
        private const int WolPort = 247; // the port is the number after "Port" in the subject
        /// <summary>
        /// Compared against bytes 6 to 11 of the packet formatted by BitConverter.ToString, which
        /// writes uppercase hex, so this value must be 12 uppercase hex digits.
        /// </summary>
        private const string PC1Mac = "001122AABBCC";

        /// <summary>
        /// Both mail ports come from the server's OS-assigned listeners. deleteProcessed becomes
        /// "True" or "False" through bool.ToString. SecureID matches the first body line of the
        /// mails that are meant to be accepted.
        /// </summary>
        private static SettingManager Settings(FakeMailServer server, bool deleteProcessed)
        {
            var values = new Dictionary<string, string>
            {
                { "ProcessEmails", "true" }, { "ProcessEmailInterval", "0" }, { "HeartbeatInterval", "30000" },
                { "EmailProtocol", "POP3" }, { "POP3Server", "127.0.0.1" }, { "POP3Username", "upm" },
                { "POP3Password", "6zqEAQAhQIP0z7XtAu+1kr==" /* pop-pw */ }, { "POP3Port", server.Pop3Port.ToString() },
                { "POP3UseSSL", "false" }, { "POP3DeleteProcessed", deleteProcessed.ToString() },
                { "SMTPServer", "127.0.0.1" }, { "SMTPUsername", "upm" }, { "SMTPPassword", "C+OrHK2NE0s+8Agwv8yjNI==" /* smtp-pw */ },
                { "SMTPPort", server.SmtpPort.ToString() }, { "SMTPUseSSL", "false" }, { "SMTPResponse", "true" },
                { "SecureIDEnabled", "true" }, { "SecureID", "S3CRET" },
            };
            var sm = new SettingManager();
            foreach (var kv in values) sm.Add(new Setting(kv.Key, kv.Value, ""));
            return sm;
        }

        /// <summary>
        /// Two clients with no callback channel, each on loopback with its own MAC. Clients is
        /// replaced and the group lists are emptied, so name lookups can only find PC1 and PC2.
        /// </summary>
        private static void KnownPCs()
        {
            var clients = new Clients();
            foreach (var pc in new[] { Tuple.Create("PC1", PC1Mac), Tuple.Create("PC2", "00AA00AA00AA") })
            {
                var client = new Client(pc.Item1, null, PlatformID.Unix, new Version(6, 1), 0, true);
                client.ActiveNIC = new NIC { IPAddress = IPAddress.Loopback, SubnetMask = IPAddress.Parse("255.0.0.0"), MAC = pc.Item2 };
                clients.AddClientOnly(client);
            }
            ApplicationStatic.Clients = clients;
            ApplicationStatic.GroupList = new GroupList();
            ApplicationStatic.GroupsClients = new GroupClients();
        }

        /// <summary>
        /// Headers and body are separated by an empty CRLF line. A new Guid in Message-ID keeps
        /// every mail text different, so Pop3Session derives a different UID from each one's hash.
        /// </summary>
        private static string Mail(string subject, string body) =>
            "From: Alice <alice@example.test>\r\nTo: UPM <upm@example.test>\r\nSubject: " + subject +
            "\r\nMessage-ID: <" + Guid.NewGuid() + "@example.test>\r\n\r\n" + body + "\r\n";

        [Fact]
        public void HelpAndWolMailsAreAnsweredWakeKnownPcAndAreDeleted()
        {
            using (var server = new FakeMailServer("upm", "pop-pw", "smtp-pw"))
            using (var wol = new UdpClient(new IPEndPoint(IPAddress.Loopback, WolPort)))
            {
                server.Mailbox.Add(Mail("HELP", "S3CRET"));
                // The body names PC1, which is known, and "nobody", which is not; only PC1's MAC
                // should appear in a packet.
                server.Mailbox.Add(Mail("WOL IP Directed Port 247", "S3CRET\r\nPC1, nobody"));
                server.Mailbox.Add(Mail("WOL IP Port 247", "PC2")); // no SecureID: ignored, still deleted
                ApplicationStatic.SettingManager = Settings(server, true);
                KnownPCs();

                // The test never calls Start here: with ProcessEmails "true" the constructor
                // begins processing.
                var processor = new EmailProcessor();
                try
                {
                    wol.Client.ReceiveTimeout = 10000;
                    IPEndPoint from = null;
                    byte[] packet = wol.Receive(ref from);
                    // A magic packet is 6 bytes of 0xFF followed by the 6-byte MAC 16 times: 6 +
                    // 16 × 6 = 102.
                    Assert.Equal(102, packet.Length);
                    Assert.True(packet.Take(6).All(b => b == 0xFF));
                    Assert.Equal(PC1Mac, BitConverter.ToString(packet, 6, 6).Replace("-", ""));

                    // Waits under the server's lock for an empty mailbox and at least three
                    // replies. The pause that follows lets any extra reply arrive before the exact
                    // count is checked.
                    Assert.True(server.WaitFor(() => server.Mailbox.Count == 0 && server.Sent.Count >= 3, 10000));
                    Thread.Sleep(300);
                    Assert.Equal(3, server.Sent.Count); // HELP: help text + receipt; WOL: receipt
                    Assert.All(server.Sent, m => Assert.Contains("RCPT TO:<alice@example.test>", m));
                    Assert.Contains(server.Sent, m => m.Contains("Subject: RE: HELP") && m.Contains("Remote WOL"));
                    Assert.Contains(server.Sent, m => m.Contains("Subject: RE: WOL IP Directed Port 247") && m.Contains("Request Processed"));
                    Assert.True(server.LoggedIn);

                    // Receive throws SocketException when the shorter timeout expires, which shows
                    // that no second packet, for PC2, was sent.
                    wol.Client.ReceiveTimeout = 500;
                    Assert.Throws<SocketException>(() => wol.Receive(ref from)); // PC2 was not woken
                }
                finally
                {
                    // Stop runs even when an assert fails, so the processor does not keep polling
                    // a server that has been disposed.
                    processor.Stop();
                }
            }
        }

        [Fact]
        public void KeptMailIsReadAgainAndStopNeedsNoRunningThread()
        {
            using (var server = new FakeMailServer("upm", "pop-pw", "smtp-pw"))
            {
                server.Mailbox.Add(Mail("Hello", "S3CRET"));
                ApplicationStatic.SettingManager = Settings(server, false);
                KnownPCs();

                var processor = new EmailProcessor();
                // With deletion off the mail stays in the mailbox and is read again, so two
                // receipts mean at least two rounds.
                Assert.True(server.WaitFor(() => server.Sent.Count >= 2, 10000)); // an invalid subject still gets a receipt, every round
                processor.Stop();
                Assert.Single(server.Mailbox);

                // A processor built while ProcessEmails is "false" is never started, and Stop must
                // still return; the setting is restored before the first processor is restarted.
                ApplicationStatic.SettingManager["ProcessEmails"] = new Setting("ProcessEmails", "false", "");
                new EmailProcessor().Stop(); // never started: must not throw
                ApplicationStatic.SettingManager["ProcessEmails"] = new Setting("ProcessEmails", "true", "");
                processor.Start(); // restart after Stop
                Assert.True(processor.Running);
                processor.Stop();
            }
        }
    }

    /// <summary>
    /// A loopback POP3 (USER/PASS, UIDL, RETR, DELE committed at QUIT) and SMTP (AUTH PLAIN) server.
    /// </summary>
    public sealed class FakeMailServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port; Pop3Port and SmtpPort read the chosen ports back
        /// once Start has run.
        /// </summary>
        private readonly TcpListener _pop3 = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpListener _smtp = new TcpListener(IPAddress.Loopback, 0);
        private readonly string _user, _popPassword, _smtpPassword;
        /// <summary>
        /// Written by Dispose and read by the accept threads, hence volatile.
        /// </summary>
        private volatile bool _stopped;

        /// <summary>
        /// Shared by the test and the session threads. Sessions and WaitFor touch the two lists
        /// under lock(this); LoggedIn is set without the lock.
        /// </summary>
        public readonly List<string> Mailbox = new List<string>();
        public readonly List<string> Sent = new List<string>();
        public bool LoggedIn;

        public FakeMailServer(string user, string popPassword, string smtpPassword)
        {
            _user = user; _popPassword = popPassword; _smtpPassword = smtpPassword;
            // The listeners start before the accept threads, so the ports can be read as soon as
            // the constructor returns.
            _pop3.Start(); _smtp.Start();
            Accept(_pop3, Pop3Session);
            Accept(_smtp, SmtpSession);
        }

        public int Pop3Port => ((IPEndPoint)_pop3.LocalEndpoint).Port;
        public int SmtpPort => ((IPEndPoint)_smtp.LocalEndpoint).Port;

        /// <summary>
        /// Evaluates the condition under the same lock the sessions use, polling every 50 ms, and
        /// returns false on timeout instead of asserting.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int ms)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (DateTime.UtcNow < end)
            {
                lock (this) if (condition()) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        private void Accept(TcpListener listener, Action<StreamReader, StreamWriter> session)
        {
            // One background thread per listener accepts in a loop. AcceptTcpClient throws once
            // Dispose stops the listener, which ends the loop.
            new Thread(() =>
            {
                while (!_stopped)
                {
                    TcpClient tcp;
                    try { tcp = listener.AcceptTcpClient(); } catch { return; }
                    new Thread(() =>
                    {
                        try
                        {
                            using (tcp)
                            using (var stream = tcp.GetStream())
                            {
                                // A read with no data for 5000 ms throws IOException, which ends
                                // that session quietly, as does a closed connection. AutoFlush
                                // sends each reply at once, and the CRLF NewLine is what both
                                // protocols use for line ends.
                                tcp.ReceiveTimeout = 5000;
                                var reader = new StreamReader(stream, Encoding.ASCII);
                                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                                session(reader, writer);
                            }
                        }
                        catch (IOException) { }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Pop3Session(StreamReader reader, StreamWriter writer)
        {
            List<string> drop;
            // The session works on a snapshot of the mailbox taken at connect. Masking the hash
            // with 0x7fffffff keeps it non-negative, so a UID looks like "U" followed by digits.
            lock (this) drop = new List<string>(Mailbox);
            var uids = drop.Select(m => "U" + (m.GetHashCode() & 0x7fffffff)).ToList();
            var deleted = new HashSet<int>();
            string user = null;
            writer.WriteLine("+OK POP3 ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] p = line.Split(' ');
                string cmd = p[0].ToUpperInvariant();
                // The numeric argument defaults to 0 when it is missing or not a number. POP3
                // numbers messages from 1, so message n is drop[n - 1].
                int n = p.Length > 1 && int.TryParse(p[1], out var v) ? v : 0;
                switch (cmd)
                {
                    case "CAPA": writer.Write("+OK\r\nUSER\r\nUIDL\r\nTOP\r\n.\r\n"); break;
                    case "USER": user = p[1]; writer.WriteLine("+OK"); break;
                    case "PASS":
                        // The password is the whole rest of the line after "PASS ", so it may
                        // contain spaces.
                        if (user == _user && line.Substring(5) == _popPassword) { LoggedIn = true; writer.WriteLine("+OK"); }
                        else writer.WriteLine("-ERR invalid login");
                        break;
                    // STAT counts the whole snapshot, including messages marked deleted in this
                    // session.
                    case "STAT": writer.WriteLine("+OK {0} {1}", drop.Count, drop.Sum(m => m.Length)); break;
                    case "LIST":
                    case "UIDL":
                        // With a number the reply is a single line; without one it is a multi-line
                        // list that skips marked messages and ends with ".".
                        if (n > 0) { writer.WriteLine("+OK {0} {1}", n, cmd == "LIST" ? drop[n - 1].Length.ToString() : uids[n - 1]); break; }
                        writer.WriteLine("+OK");
                        for (int i = 0; i < drop.Count; i++)
                            if (!deleted.Contains(i)) writer.WriteLine("{0} {1}", i + 1, cmd == "LIST" ? drop[i].Length.ToString() : uids[i]);
                        writer.WriteLine(".");
                        break;
                    case "RETR":
                    case "TOP":
                        writer.WriteLine("+OK");
                        // TOP ignores its line count and sends the whole message, like RETR. Any
                        // line that starts with "." is doubled, so it cannot be read as the
                        // terminating "." line.
                        foreach (var l in drop[n - 1].Replace("\r\n", "\n").Split('\n')) writer.WriteLine(l.StartsWith(".") ? "." + l : l);
                        writer.WriteLine(".");
                        break;
                    // DELE only marks the index; nothing leaves Mailbox until QUIT.
                    case "DELE": deleted.Add(n - 1); writer.WriteLine("+OK"); break;
                    case "QUIT":
                        // Mails are removed by text from the shared list, so a session that ends
                        // without QUIT deletes nothing.
                        lock (this) foreach (int i in deleted) Mailbox.Remove(drop[i]);
                        writer.WriteLine("+OK bye");
                        return;
                    case "NOOP":
                    case "RSET": writer.WriteLine("+OK"); break;
                    default: writer.WriteLine("-ERR unknown"); break;
                }
            }
        }

        private void SmtpSession(StreamReader reader, StreamWriter writer)
        {
            // Collects the MAIL line, the RCPT lines and the message body; MAIL clears it, so each
            // entry in Sent holds a single message.
            var envelope = new StringBuilder();
            writer.WriteLine("220 localhost ESMTP");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string cmd = line.Split(' ')[0].ToUpperInvariant();
                switch (cmd)
                {
                    // Advertises only AUTH PLAIN, so clients authenticate with that mechanism.
                    case "EHLO": writer.Write("250-localhost\r\n250 AUTH PLAIN\r\n"); break;
                    case "HELO": writer.WriteLine("250 localhost"); break;
                    case "AUTH":
                        string[] p = line.Split(' ');
                        // The AUTH PLAIN token is taken from the same line if present, otherwise
                        // from the next line after a 334 prompt. It decodes to
                        // authzid\0user\0password, so the split puts the user at [1] and the
                        // password at [2].
                        string b64 = p.Length > 2 ? p[2] : null;
                        if (b64 == null) { writer.WriteLine("334 "); b64 = reader.ReadLine(); }
                        string[] creds = Encoding.UTF8.GetString(Convert.FromBase64String(b64)).Split('\0');
                        writer.WriteLine(creds[1] == _user && creds[2] == _smtpPassword ? "235 ok" : "535 denied");
                        break;
                    case "MAIL": envelope.Clear().AppendLine(line); writer.WriteLine("250 ok"); break;
                    case "RCPT": envelope.AppendLine(line); writer.WriteLine("250 ok"); break;
                    case "DATA":
                        writer.WriteLine("354 go");
                        while ((line = reader.ReadLine()) != null && line != ".") envelope.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        // Stored under the lock, because WaitFor reads Sent from the test thread.
                        lock (this) Sent.Add(envelope.ToString());
                        writer.WriteLine("250 queued");
                        break;
                    case "QUIT": writer.WriteLine("221 bye"); return;
                    // Any other command, such as RSET or NOOP, is simply accepted.
                    default: writer.WriteLine("250 ok"); break;
                }
            }
        }

        public void Dispose()
        {
            // Stopping the listeners makes the pending AcceptTcpClient calls throw; open sessions
            // run on background threads and end with their connections.
            _stopped = true;
            _pop3.Stop();
            _smtp.Stop();
        }
    }
}
