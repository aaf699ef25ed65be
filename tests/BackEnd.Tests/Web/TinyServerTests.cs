/*
 * Runs a TinyServerMediaServer on a free loopback port with a fresh temporary web root for each
 * test. Request talks raw HTTP to it: it sends one request, reads until the server closes, and
 * splits head from body. Plain files are served from the web root with byte ranges. The virtual_
 * paths serve the recording, cover images and info text set for a client with
 * SetRecodingForClient, keyed by the MAC the lookup gives for 127.0.0.1. Packet and Payload build
 * 188-byte transport stream packets so the tests can predict each byte, including the PAT and PMT
 * the server puts before each segment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TinyServerLib;
using UPnP_MediaServer;
using global::Utils;
using Xunit;

namespace BackEnd.Tests.Web
{
    /// <summary>
    /// In the shared collection, as one test changes Preferences.Settings.ImageFolder and
    /// ErrorEvent is static.
    /// </summary>
    [Collection("Global")]
    public class TinyServerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and server.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "web_" + Guid.NewGuid().ToString("N"));
        readonly TinyServerMediaServer server = new TinyServerMediaServer();
        // The key the server files a loopback client under: whatever the MAC lookup gives for it.
        readonly string mac = UPnP_MediaServer.UPnP_MediaServer.RequestMACAddress(IPAddress.Parse("127.0.0.1"));

        public TinyServerTests()
        {
            Directory.CreateDirectory(dir);
            // Port and web root are set before Run. WaitUntil then blocks until a connection is
            // accepted, for at most ten seconds.
            server.Port = Utils.UtilsEnv.FreePort();
            server.WebRootPath = dir;
            server.Run();
            WaitUntil(() => Connects(server.Port));
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WebRootServesFilesAndIndexAndGives404()
        {
            File.WriteAllText(Path.Combine(dir, "index.html"), "<html>index</html>");
            File.WriteAllText(Path.Combine(dir, "a.txt"), "hello");

            // GET / serves index.html of the web root.
            var index = Request("GET / HTTP/1.1");
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", index.Head);
            Assert.Equal("<html>index</html>", Encoding.ASCII.GetString(index.Body));

            // HEAD gives the length the body would have, 5 for "hello", and sends no body.
            var head = Request("HEAD /a.txt HTTP/1.1");
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", head.Head);
            Assert.Contains("Content-Length: 5\r\n", head.Head);
            Assert.Empty(head.Body);
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", Request("HEAD / HTTP/1.1").Head);

            // A missing file gives 404 with an empty body, for both GET and HEAD.
            var missing = Request("GET /missing.txt HTTP/1.1");
            Assert.StartsWith("HTTP/1.1 404 File Not Found\r\n", missing.Head);
            Assert.Empty(missing.Body);
            Assert.StartsWith("HTTP/1.1 404 File Not Found\r\n", Request("HEAD /missing.txt HTTP/1.1").Head);

            // bytes=2- on the five-byte file gives 206, Content-Range 2-4/5, and the last three
            // bytes.
            var part = Request("GET /a.txt HTTP/1.1", "Range: bytes=2-");
            Assert.StartsWith("HTTP/1.1 206 Partial Content\r\n", part.Head);
            Assert.Contains("Content-Range: bytes 2-4/5\r\n", part.Head);
            Assert.Equal("llo", Encoding.ASCII.GetString(part.Body));
            // A range the server does not read (here a suffix range) gives the whole file.
            var suffix = Request("GET /a.txt HTTP/1.1", "Range: bytes=-2");
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", suffix.Head);
            Assert.Equal("hello", Encoding.ASCII.GetString(suffix.Body));
            // A .ts under the web root is a plain file, though no recording is set for the client.
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "sub", "clip.ts"), "clip");
            var clip = Request("GET /sub/clip.ts HTTP/1.1");
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", clip.Head);
            Assert.Equal("clip", Encoding.ASCII.GetString(clip.Body));
            // An unknown extension such as .tsx is sent as text/html.
            File.WriteAllText(Path.Combine(dir, "x.tsx"), "x");
            Assert.Contains("Content-Type: text/html", Request("GET /x.tsx HTTP/1.1").Head);
        }

        [Fact]
        public void RecordingStreamsBothSegmentsWithPatPmtAndHonoursRange()
        {
            // seg1 is a PAT packet, a PMT packet and 10 payload packets, 12 × 188 = 2256 bytes.
            // seg2 is 10 payload packets, 1880 bytes.
            byte[] seg1 = Concat(Packet(0x000, 0x00, 5), Packet(0x100, 0x02, 5), Payload(10, 1));
            byte[] seg2 = Payload(10, 2);
            SetRecording(Write("s1.ts", seg1), Write("s2.ts", seg2));
            // Injected before each segment: the file's PAT and PMT with the continuity counter reset.
            byte[] patPmt = Concat(seg1.Take(376).ToArray());
            patPmt[3] = 0x10;
            patPmt[191] = 0x10;
            // Content-Length and Content-Range count only the segment bytes, 2256 + 1880 = 4136,
            // although the body also holds two copies of the 376 table bytes.
            long total = seg1.Length + seg2.Length;

            var all = Request("GET /virtual_recording.ts HTTP/1.1");
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", all.Head);
            Assert.Contains("Content-Length: " + total + "\r\n", all.Head);
            Assert.Contains("Content-Range: bytes 0-" + (total - 1) + "/" + total + "\r\n", all.Head);
            Assert.Equal(Concat(patPmt, seg1, patPmt, seg2), all.Body);
            // The request records the user name as streaming a recording.
            Assert.Equal(new List<string> { "user" }, server.ActivUsersRecordStreaming());

            // 2256 + 2 × 188 + 10 = 2642, which lies 386 bytes into seg2, ten bytes into its third
            // packet. The reply is 206 with length 4136 − 2642 = 1494 and range 2642-4135/4136.
            long from = seg1.Length + 2 * 188 + 10;
            var rest = Request("GET /virtual_recording.ts HTTP/1.1", "Range: bytes=" + from + "-");
            Assert.StartsWith("HTTP/1.1 206 Partial Content\r\n", rest.Head);
            Assert.Contains("Content-Length: " + (total - from) + "\r\n", rest.Head);
            Assert.Contains("Content-Range: bytes " + from + "-" + (total - 1) + "/" + total + "\r\n", rest.Head);
            // The bytes up to the next packet start, then PAT/PMT, then the packets that follow.
            Assert.Equal(Concat(seg2.Skip(386).Take(178).ToArray(), patPmt, seg2.Skip(564).ToArray()), rest.Body);
        }

        [Fact]
        public void CoverImagesAndInfoTextAreServed()
        {
            // The same file is passed for both cover arguments, so the plain image URL returns its
            // bytes unchanged.
            string cover = Cover();
            // PAT/PMT are injected into the recording only, never into the cover.
            server.SetRecodingForClient(mac, new List<string> { Write("s1.ts", Payload(2, 1)) }, cover, cover, "user", Concat(Packet(0, 0, 5), Packet(0x100, 2, 5)),
                UPnP_FileFormat.TS, "Überfall", "one\r\ntwo", "|Drama|Krimi|", "A|B");

            var image = Request("GET /virtual_image.jpg HTTP/1.1");
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", image.Head);
            Assert.Equal(File.ReadAllBytes(cover), image.Body);
            byte[] scaled = null;
            // Each height comes back as a JPEG scaled from the 300 × 400 cover. The 720 image is
            // kept for the range check below.
            foreach (int height in new[] { 1080, 720 }) {
                scaled = Request("GET /virtual_image" + height + ".jpg HTTP/1.1").Body;
                using (var img = Image.FromStream(new MemoryStream(scaled))) {
                    Assert.Equal(height, img.Height);
                    Assert.Equal(ImageFormat.Jpeg.Guid, img.RawFormat.Guid);
                }
            }
            // The range applies to the scaled bytes, from 100 to the end of the 720 image.
            var part = Request("GET /virtual_image720.jpg HTTP/1.1", "Range: bytes=100-");
            Assert.Contains("Content-Range: bytes 100-" + (scaled.Length - 1) + "/" + scaled.Length + "\r\n", part.Head);
            Assert.Equal(scaled.Skip(100).ToArray(), part.Body);

            var info = Request("GET /virtual_info.txt HTTP/1.1");
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", info.Head);
            // Line breaks in the description become a space, and the pipes of |Drama|Krimi| and
            // A|B become ", " with the outer pipes dropped. Each line ends in \n, and windows-1252
            // makes Ü one byte.
            Assert.Equal(Encoding.GetEncoding("windows-1252").GetBytes("TS\nÜberfall\none two\nDrama, Krimi\nA, B\n"), info.Body);

            // Without a cover both URLs give the placeholder, written to an image folder not yet made.
            Preferences.Settings.ImageFolder = Path.Combine(dir, "img");
            // The body is compared with noCover.png in dir/img after the request, so the server
            // must have written that file by the time it replies.
            server.SetRecodingForClient(mac, new List<string> { Write("s1.ts", Payload(2, 1)) }, "", "", "user", new byte[376], UPnP_FileFormat.TS, "", "", "", "");
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "img", "noCover.png")), Request("GET /virtual_image.jpg HTTP/1.1").Body);
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", Request("GET /virtual_image720.jpg HTTP/1.1").Head);
        }

        [Fact]
        public void StreamingStateIsKeptAndCancelRemoveStopAndRunWork()
        {
            // Big enough that the server is still writing when the watch time is first counted (30 s).
            SetRecording(Write("s1.ts", Payload(80000, 1)), Write("s2.ts", Payload(2, 2)));
            // A small receive buffer and a read every 100 ms slow the transfer, so the
            // 80000-packet segment of about 15 MB is far from sent when the watch time appears.
            var client = new TcpClient { ReceiveBufferSize = 16384 };
            client.Connect(IPAddress.Loopback, server.Port);
            var stream = client.GetStream();
            byte[] req = Encoding.ASCII.GetBytes("GET /virtual_recording.ts HTTP/1.1\r\n\r\n");
            stream.Write(req, 0, req.Length);
            var buf = new byte[16384];
            var watch = Stopwatch.StartNew();
            // Reads until userWatchTime has an entry for the user, for at most 60 seconds. Each
            // read must return data, showing the server is still sending.
            while (!WatchTimeOf("user").HasValue && watch.Elapsed.TotalSeconds < 60) {
                Assert.True(stream.Read(buf, 0, buf.Length) > 0);
                Thread.Sleep(100);
            }
            // The first counted watch time lies between 29 and 60 seconds.
            Assert.InRange(WatchTimeOf("user").Value.TotalSeconds, 29, 60);
            Assert.True(server.IsActivRecordStreaming());
            Assert.True(server.IsUserActive("user"));
            Assert.False(server.AreOtherUsersActive("user"));
            Assert.Equal(new List<string> { "user" }, server.ActivUsersRecordStreaming());
            // lastNetwortAccess is keyed by the client's MAC and must have been updated within the
            // last five seconds.
            Assert.InRange((DateTime.Now - server.lastNetwortAccess[mac]).TotalSeconds, 0, 5);
            // The one open connection has already moved its position forward.
            Assert.True(server.openConnections.Single().CurPosition > 0);

            // Cancelling ends the user's activity at once, before the connection has closed.
            server.CancelUserRecording("user");
            Assert.False(server.IsUserActive("user"));
            // The server closes the stream: what it had sent drains, then the read ends well before the timeout.
            client.ReceiveTimeout = 10000;
            watch.Restart();
            try {
                while (stream.Read(buf, 0, buf.Length) > 0) { }
            } catch (IOException) {
            }
            // The drain must finish within nine seconds, below the ten-second receive timeout, so
            // the end comes from the server closing the stream. An IOException from the closing
            // socket also ends the loop.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 9);
            client.Close();

            // RemoveUserRecording returns the MAC the recording was stored under, then null once
            // nothing is left. After that the recording URL gives 404.
            Assert.Equal(mac, server.RemoveUserRecording("user"));
            Assert.Null(server.RemoveUserRecording("user"));
            Assert.StartsWith("HTTP/1.1 404 File Not Found\r\n", Request("GET /virtual_recording.ts HTTP/1.1").Head);

            // After Stop the port refuses connections. Run on the same instance serves again, and
            // index.html is read fresh for each of two requests in a row.
            server.Stop();
            Assert.False(server.Running);
            Assert.False(Connects(server.Port));
            File.WriteAllText(Path.Combine(dir, "index.html"), "again");
            server.Run();
            WaitUntil(() => Connects(server.Port));
            Assert.Equal("again", Encoding.ASCII.GetString(Request("GET / HTTP/1.1").Body));
            Assert.Equal("again", Encoding.ASCII.GetString(Request("GET / HTTP/1.1").Body));
            // Without a port Run throws to its caller.
            Assert.Throws<TinyServerException>(() => new TinyServerMediaServer().Run());
        }

        [Fact]
        public void FailingRequestsLeaveTheServerServing()
        {
            File.WriteAllText(Path.Combine(dir, "index.html"), "ok");
            var errors = new List<string>();
            // The handler records the user and status code of each reported error.
            TinyServerMediaServer.ErrorEventHandler onError = (s, user, file, code) => errors.Add(user + " " + code);

            // No recording set for this client yet.
            Assert.StartsWith("HTTP/1.1 404 File Not Found\r\n", Request("GET /virtual_recording.ts HTTP/1.1").Head);
            Assert.StartsWith("HTTP/1.1 404 File Not Found\r\n", Request("GET /virtual_info.txt HTTP/1.1").Head);
            Assert.StartsWith("HTTP/1.1 404 File Not Found\r\n", Request("GET /virtual_image720.jpg HTTP/1.1").Head);

            // A missing first segment is reported, with or without a listener.
            server.SetRecodingForClient(mac, new List<string> { Path.Combine(dir, "gone.ts") }, Cover(), Cover(), "user", new byte[376],
                UPnP_FileFormat.TS, "", "", "", "");
            TinyServerMediaServer.ErrorEvent += onError;
            try {
                Assert.StartsWith("HTTP/1.1 404 File Not Found\r\n", Request("GET /virtual_recording.ts HTTP/1.1").Head);
            } finally {
                TinyServerMediaServer.ErrorEvent -= onError;
            }
            // Only the request made while the handler was attached shows up, with status 404.
            Assert.Equal(new List<string> { "user 404" }, errors);

            // A missing later segment ends only its own request.
            SetRecording(Write("s1.ts", Payload(3, 1)), Path.Combine(dir, "gone.ts"));
            Assert.Equal("", Request("GET /virtual_recording.ts HTTP/1.1").Head);

            Assert.Equal("ok", Encoding.ASCII.GetString(Request("GET / HTTP/1.1").Body));
        }

        [Fact]
        public void DataFromTheClientWhileAFileStreamsKeepsTheTransferGoing()
        {
            // An 8,000,000-byte file keeps the server sending long enough for the second write to
            // arrive mid-transfer.
            Write("big.bin", new byte[8000000]);
            using (var client = new TcpClient { ReceiveBufferSize = 16384 }) {
                client.Connect(IPAddress.Loopback, server.Port);
                client.ReceiveTimeout = 10000;
                var stream = client.GetStream();
                byte[] req = Encoding.ASCII.GetBytes("GET /big.bin HTTP/1.1\r\n\r\n");
                stream.Write(req, 0, req.Length);
                // The first byte shows the transfer has started before the client writes again.
                Assert.NotEqual(-1, stream.ReadByte());
                // More data from the client while the server is still sending the file.
                stream.Write(req, 0, req.Length);
                var buf = new byte[65536];
                long got = 0;
                int read;
                try {
                    // At least 2,000,000 bytes must still arrive after the extra data. A read
                    // error ends the loop, and the count decides.
                    while (got < 2000000 && (read = stream.Read(buf, 0, buf.Length)) > 0)
                        got += read;
                } catch (IOException) {
                }
                Assert.True(got >= 2000000, got + " bytes");
            }
        }

        void SetRecording(params string[] segments)
        {
            // Registers the given segments for the loopback client under the user name "user",
            // with a real cover and 376 zero bytes as the table argument.
            server.SetRecodingForClient(mac, segments.ToList(), Cover(), Cover(), "user", new byte[376], UPnP_FileFormat.TS, "t", "d", "g", "a");
        }

        // A cover that exists, so that no placeholder is written to the image folder.
        string Cover()
        {
            // Each call rewrites the same cover.jpg as a 300 × 400 JPEG.
            string cover = Path.Combine(dir, "cover.jpg");
            using (var bmp = new Bitmap(300, 400))
                bmp.Save(cover, ImageFormat.Jpeg);
            return cover;
        }

        TimeSpan? WatchTimeOf(string user)
        {
            // Null while the server has not yet counted any watch time for the user.
            return server.userWatchTime.TryGetValue(user, out TimeSpan t) ? t : (TimeSpan?)null;
        }

        string Write(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        static byte[] Packet(int pid, byte tableId, int cc)
        {
            // A 188-byte packet filled with 0xFF: sync byte 0x47, then the payload start bit 0x40
            // with the high bits of the PID, the PID's low byte, 0x10 (payload only) with the
            // continuity counter, pointer field 0, and the table id. For example, Packet(0x100,
            // 0x02, 5) starts 47 41 00 15 00 02.
            byte[] p = Enumerable.Repeat((byte)0xFF, 188).ToArray();
            p[0] = 0x47;
            p[1] = (byte)(0x40 | (pid >> 8));
            p[2] = (byte)pid;
            p[3] = (byte)(0x10 | cc);
            p[4] = 0;
            p[5] = tableId;
            return p;
        }

        static byte[] Payload(int count, byte seed)
        {
            // Fills the packets with bytes that vary with position and seed, for example byte 189
            // with seed 1 is 189 + 1 = 190. Each packet's first three bytes are then set to 0x47
            // 0x01 0x01, so every 188-byte block starts with the sync byte.
            var data = new byte[count * 188];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * seed + i / 188);
            for (int i = 0; i < count; i++) {
                data[i * 188] = 0x47;
                data[i * 188 + 1] = 0x01;
                data[i * 188 + 2] = 0x01;
            }
            return data;
        }

        static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        class Reply
        {
            public string Head;
            public byte[] Body;
        }

        Reply Request(string requestLine, params string[] headers)
        {
            using (var client = new TcpClient()) {
                client.Connect(IPAddress.Loopback, server.Port);
                client.ReceiveTimeout = 10000;
                var stream = client.GetStream();
                // The request line, then each header, each ending in CRLF, then the empty line
                // that ends the head.
                byte[] req = Encoding.ASCII.GetBytes(requestLine + "\r\n" + string.Concat(headers.Select(h => h + "\r\n")) + "\r\n");
                stream.Write(req, 0, req.Length);
                var all = new MemoryStream();
                try {
                    // Reads until the server closes. A reset or timeout raises IOException, and
                    // whatever arrived by then is kept.
                    stream.CopyTo(all);
                } catch (IOException) {
                }
                byte[] bytes = all.ToArray();
                // ISO-8859-1 maps each byte to one character, so the index of the blank line in
                // the text is also its byte offset.
                string text = Encoding.GetEncoding("iso-8859-1").GetString(bytes);
                int end = text.IndexOf("\r\n\r\n");
                if (end < 0)
                    return new Reply { Head = text, Body = null };
                // Head keeps the CRLF of its last line, and the body starts after the four bytes
                // of the blank line. Without a blank line the whole text is the head and Body is
                // null; an empty reply gives Head "".
                return new Reply { Head = text.Substring(0, end + 2), Body = bytes.Skip(end + 4).ToArray() };
            }
        }

        /// <summary>
        /// True as soon as a connection on the port is accepted.
        /// </summary>
        static bool Connects(int port)
        {
            try {
                using (var c = new TcpClient()) {
                    c.Connect(IPAddress.Loopback, port);
                    return true;
                }
            } catch (SocketException) {
                return false;
            }
        }

        static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Checks every 50 ms for up to ten seconds, then asserts the condition once more.
            while (!condition() && watch.Elapsed.TotalSeconds < 10)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
