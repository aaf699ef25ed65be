using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using global::Utils;
using Xunit;

namespace BackEnd.Tests.Utils
{
    /// <summary>
    /// In the shared collection because both tests change the global mail server and port.
    /// </summary>
    [Collection("Global")]
    public class MailTests
    {
        /// <summary>
        /// A loopback SMTP server for one session; the message it receives ends up in the result.
        /// </summary>
        static Thread Receive(TcpListener listener, StringBuilder message)
        {
            // The session follows the client's lead: a greeting first, then one reply per command.
            // EHLO, DATA and QUIT are recognised in any case, and any other command is answered
            // with 250.
            var thread = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                {
                    // Each wait for a line from the client is bounded to ten seconds.
                    client.ReceiveTimeout = 10000;
                    writer.WriteLine("220 localhost ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var command = line.ToUpperInvariant();
                        if (command.StartsWith("EHLO"))
                            writer.WriteLine("250 localhost");
                        else if (command.StartsWith("DATA"))
                        {
                            writer.WriteLine("354 go ahead");
                            // Headers and body alike go into the message, up to the line holding
                            // only a dot, which is not kept.
                            while ((line = reader.ReadLine()) != null && line != ".")
                                message.AppendLine(line);
                            writer.WriteLine("250 queued");
                        }
                        else if (command.StartsWith("QUIT"))
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        else
                            writer.WriteLine("250 ok");
                    }
                }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Runs the test with the mail settings pointing at the loopback port.
        /// </summary>
        static void WithServerAt(int port, Action test)
        {
            // The old server and port are saved first and restored in finally, even when the test
            // throws.
            var settings = Preferences.Settings;
            string oldServer = settings.MailServer;
            int oldPort = settings.MailPort;
            settings.MailServer = "127.0.0.1";
            settings.MailPort = port;
            try
            {
                test();
            }
            finally
            {
                settings.MailServer = oldServer;
                settings.MailPort = oldPort;
            }
        }

        [Fact]
        public void AMailWithAnAttachmentIsDeliveredToTheServer()
        {
            // Port 0 lets the system pick a free port, which is read back for the settings. The
            // listener is stopped in finally.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                WithServerAt(((IPEndPoint)listener.LocalEndpoint).Port, () =>
                {
                    var attachment = Path.Combine(UtilsEnv.TempFolder(), "report.txt");
                    File.WriteAllText(attachment, "attached text");
                    var message = new StringBuilder();
                    // The server thread starts only after the attachment is written, and it
                    // accepts a single connection.
                    var server = Receive(listener, message);

                    Assert.True(Mail.SendMail("admin@example.org", "Server report", "The body", attachment), Mail.GetLastErr());
                    // A join within ten seconds means the session ended, and only then is the
                    // StringBuilder read.
                    Assert.True(server.Join(10000));
                    var text = message.ToString();
                    Assert.Contains("Subject: Server report", text);
                    Assert.Contains("To: admin@example.org", text);
                    Assert.Contains("From: " + Mail.GetFrom(), text);
                    Assert.Contains("report.txt", text);
                    // The attachment travels base64-encoded, so the test looks for the encoded
                    // form of its text.
                    Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("attached text")), text);
                });
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AWrongServerGivesFalseAndTheReason()
        {
            // FreePort gives a port nothing listens on, so the connection itself fails.
            WithServerAt(UtilsEnv.FreePort(), () =>
            {
                Assert.False(Mail.SendMail("admin@example.org", "Server report", "The body"));
                Assert.False(string.IsNullOrEmpty(Mail.GetLastErr()));
            });
        }
    }
}
