/*
 * Accepts one SMTP connection, greets with 220 and answers each command with 250. DATA gets 354
 * and turns on body mode until a line of a single dot, and QUIT gets 221 and ends the session.
 * Every line received, body included, is appended and returned, so tests can search it.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Quavelix.Tests
{
    /// <summary>Answers one SMTP session on loopback and returns what the client sent.</summary>
    internal static class FakeSmtpServer
    {
        public static string ReceiveOne(TcpListener listener)
        {
            var received = new StringBuilder();
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                // A stalled client makes ReadLine fail after 5 s instead of blocking forever.
                stream.ReadTimeout = 5000;
                var reader = new StreamReader(stream, Encoding.ASCII);
                // SMTP replies end in CRLF, and AutoFlush sends each reply before the next read.
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 localhost");
                bool inData = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    received.AppendLine(line);
                    if (inData)
                    {
                        if (line == ".") { inData = false; writer.WriteLine("250 OK"); }
                    }
                    else if (line.StartsWith("DATA")) { inData = true; writer.WriteLine("354 go"); }
                    else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 OK");
                }
            }
            return received.ToString();
        }
    }
}
