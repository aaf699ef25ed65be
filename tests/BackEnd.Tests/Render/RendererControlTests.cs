/*
 * Exercises the media server's renderer control against MediaRenderer instances run in this
 * process on 127.0.0.1. Each test makes renderers with Renderer and publishes their description
 * URLs in an environment variable through SetDescriptionUrls. It then builds the server on a free
 * port in Start, so the URLs must be set before the server exists. Devices and reports show up
 * only after construction, so tests poll with WaitUntil before acting, and they address every
 * renderer by the single loopback MAC. Dispose stops the server, then the renderers, clears the
 * variable and deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ManagedUPnP;
using Renderer;
using TinyServerLib;
using UPnP_MediaServer;
using Xunit;

namespace BackEnd.Tests.Render
{
    /// <summary>
    /// The renderer control of UPnP_MediaServer against stand-in renderers on 127.0.0.1, found
    /// through the description URLs of the setting UPNP_DESCRIPTION_URLS.
    /// </summary>
    [Collection("Global")]
    public class RendererControlTests : IDisposable
    {
        // Every renderer here sits on 127.0.0.1, so all share the MAC the lookup gives for it.
        readonly string mac = UPnP_MediaServer.UPnP_MediaServer.RequestMACAddress(IPAddress.Parse("127.0.0.1"));
        /// <summary>
        /// A new folder for each test instance, since xUnit constructs the class once per test;
        /// Recording writes into it and Dispose removes it with its contents.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "render_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every renderer made by Renderer, so Dispose stops each of them even when a test fails
        /// before its end.
        /// </summary>
        readonly List<MediaRenderer> renderers = new List<MediaRenderer>();
        /// <summary>
        /// Entries of the form "name mac ip" from FoundHsUPnPPlayer; the handler adds them under a
        /// lock on this list.
        /// </summary>
        readonly List<string> found = new List<string>();
        /// <summary>
        /// Set by Start or directly by a test; it stays null if a test fails first, which the null
        /// check in Dispose allows for.
        /// </summary>
        UPnP_MediaServer.UPnP_MediaServer server;
        /// <summary>
        /// The free port given to the server in Start, used again to build the expected stream
        /// URLs.
        /// </summary>
        int port;

        public RendererControlTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            server?.StopSever();
            renderers.ForEach(r => r.Stop());
            // The variable is process-wide, so it is cleared for the next test; the Global
            // collection keeps these tests from running in parallel with others in it.
            Environment.SetEnvironmentVariable(AutoEventedDiscoveryServices<Service>.DescriptionUrlsSetting, null);
            // Recursive delete; the folder exists from the constructor even when Recording was
            // never called.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DiscoveryListsRenderersAndReportsHsPlayers()
        {
            Start(Renderer("Living Room TV"), Renderer("HS UPnP Player Kitchen"));
            // Waits for both renderers in both lists and at least one HS-player report.
            WaitUntil(() => server.RenderDevices.Count == 2 && server.ControlDevices.Count == 2 && found.Count > 0);

            // Both entries are the same MAC because both renderers sit on loopback.
            Assert.Equal(new[] { mac, mac }, server.RenderDevices);
            Assert.Equal(new[] { mac, mac }, server.ControlDevices);
            // AllDevices reads the device list by reflection; the names are sorted so the
            // assertion does not depend on discovery order.
            Assert.Equal(new[] { "HS UPnP Player Kitchen", "Living Room TV" }, AllDevices().Select(d => d.FriendlyName).OrderBy(n => n));
            // Only the renderer named as an HS player is reported, and Distinct allows the same
            // report to arrive more than once.
            Assert.Equal(new[] { "HS UPnP Player Kitchen " + mac + " 127.0.0.1" }, found.Distinct());
        }

        [Fact]
        public void RenderersAreFoundThoughTheWebServerCannotStart()
        {
            // URLs set without Start, so no handler is attached and the port stays 0.
            SetDescriptionUrls(Renderer("Living Room TV"));
            // No port set: the web server's start throws.
            server = new UPnP_MediaServer.UPnP_MediaServer(0);
            // Discovery still fills RenderDevices although the web server did not start.
            WaitUntil(() => server.RenderDevices.Count == 1);
            Assert.True(server.ReScanUPnP());
        }

        [Fact]
        public void ReScanFindsNewRenderersAndDropsGoneOnes()
        {
            MediaRenderer tv = Renderer("Living Room TV");
            Start(tv);
            WaitUntil(() => AllDevices().Count == 1);
            MediaRenderer player = Renderer("HS UPnP Player Kitchen");
            // The list now names both, and the TV is stopped before the rescan, so the rescan can
            // only reach the player.
            SetDescriptionUrls(tv, player);
            tv.Stop();

            Assert.True(server.ReScanUPnP());
            // Waits until the TV has been dropped and the player added, leaving one device.
            WaitUntil(() => AllDevices().Count == 1 && AllDevices()[0].FriendlyName == "HS UPnP Player Kitchen");
            Assert.Single(server.RenderDevices);
            Assert.Single(server.ControlDevices);
            // The player is reported once, after the rescan found it.
            WaitUntil(() => found.Count == 1);
        }

        [Fact]
        public void PlayRecordingSetsUriAndMetadataAndPlays()
        {
            MediaRenderer tv = Renderer("Living Room TV");
            StartAndPlay(tv, TimeSpan.Zero);

            Assert.Equal("PLAYING", tv.AVTransport.TransportState);
            // Expected prefix built from the server's own address and port; the URI has more text
            // between this prefix and its closing ".ts".
            string url = "http://" + server.LocalIPAddress + ":" + port + "/virtual_recording.ts_";
            Assert.StartsWith(url, tv.AVTransport.CurrentURI);
            Assert.EndsWith(".ts", tv.AVTransport.CurrentURI);
            // The metadata is matched after each '|' is turned into '"'.
            Assert.Contains("<dc:title>Tatort</dc:title>", tv.AVTransport.CurrentURIMetaData.Replace('|', '"'));
            Assert.Contains("/virtual_recording.ts</res>", tv.AVTransport.CurrentURIMetaData);

            // Played again from a position: stopped, the new URI set, played, then sought there.
            string first = tv.AVTransport.CurrentURI;
            // Second play of the same recording, from 5 minutes.
            server.PlayRecordingOnRenderer(mac, TimeSpan.FromMinutes(5));
            Assert.Equal("PLAYING", tv.AVTransport.TransportState);
            Assert.NotEqual(first, tv.AVTransport.CurrentURI);
            // The range of 5 to 5.2 minutes leaves 12 seconds for the renderer to advance after
            // the seek.
            Assert.InRange(tv.AVTransport.Position, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5.2));
        }

        [Fact]
        public void HsPlayerIsSoughtBeforePlay()
        {
            MediaRenderer player = Renderer("HS UPnP Player Kitchen");
            StartAndPlay(player, TimeSpan.FromMinutes(5));
            Assert.Equal("PLAYING", player.AVTransport.TransportState);
            // The position lands in 5 to 5.1 minutes, a tighter bound than the TV test's 5.2.
            Assert.InRange(player.AVTransport.Position, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5.1));
        }

        [Fact]
        public void PlayNextRecordingStartsTheNextUriAndKeepsTheControls()
        {
            MediaRenderer tv = Renderer("Living Room TV");
            StartAndPlay(tv, TimeSpan.Zero);
            string first = tv.AVTransport.CurrentURI;

            // The next URI replaces the current one directly: the URI changes and NextURI stays
            // empty, so nothing is queued on the renderer.
            server.PlayNextRecordingOnRenderer(mac, TimeSpan.Zero);
            Assert.Equal("PLAYING", tv.AVTransport.TransportState);
            Assert.NotEqual(first, tv.AVTransport.CurrentURI);
            Assert.StartsWith("http://" + server.LocalIPAddress + ":" + port + "/virtual_recording.ts_", tv.AVTransport.CurrentURI);
            Assert.Equal("", tv.AVTransport.NextURI);

            // Pause still reaches the renderer after the switch.
            server.SendControlPause(mac);
            Assert.Equal("PAUSED_PLAYBACK", tv.AVTransport.TransportState);
        }

        [Fact]
        public void TransportControlsPauseResumeSeekAndStop()
        {
            MediaRenderer tv = Renderer("Living Room TV");
            StartAndPlay(tv, TimeSpan.Zero);

            server.SendControlPause(mac);
            Assert.Equal("PAUSED_PLAYBACK", tv.AVTransport.TransportState);
            // While paused the position reads as null.
            Assert.Null(server.GetPlaybackPosition(mac));
            server.SendControlPlay(mac);
            Assert.Equal("PLAYING", tv.AVTransport.TransportState);

            // 120 from near zero lands in 120 to 125 s; the following -60 lands near 60 s, 60 s
            // before that point.
            server.SendControlSeekPosition(mac, 120);
            Assert.InRange(server.GetPlaybackPosition(mac).Value, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(125));
            server.SendControlSeekPosition(mac, -60);
            Assert.InRange(tv.AVTransport.Position, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(65));
            // The recording's metadata gives no duration, so the renderer reports zero.
            Assert.Equal(TimeSpan.Zero, server.GetPlaybackDuration(mac));

            server.SendControlStop(mac);
            Assert.Equal("STOPPED", tv.AVTransport.TransportState);
            // After stop both position and duration read as null, unlike the zero duration while
            // playing.
            Assert.Null(server.GetPlaybackPosition(mac));
            Assert.Null(server.GetPlaybackDuration(mac));
        }

        [Fact]
        public void VolumeStepsAndMuteToggles()
        {
            MediaRenderer tv = Renderer("Living Room TV");
            Start(tv);
            WaitUntil(() => server.ControlDevices.Count == 1);
            // Start volume read from the renderer, so the steps are checked relative to it.
            ushort volume = tv.RenderingControl.Volume;

            server.SendControlVolumeUp(mac);
            Assert.Equal(volume + 1, tv.RenderingControl.Volume);
            server.SendControlVolumeDown(mac);
            server.SendControlVolumeDown(mac);
            // One up and two downs end one below the start, so each call moves the volume by
            // exactly one.
            Assert.Equal(volume - 1, tv.RenderingControl.Volume);
            server.SendControlMute(mac);
            // Each mute call toggles the state.
            Assert.True(tv.RenderingControl.Mute);
            server.SendControlMute(mac);
            Assert.False(tv.RenderingControl.Mute);
        }

        [Fact]
        public void ControlsOfARendererNeverPlayedOrUnknownDoNothing()
        {
            MediaRenderer tv = Renderer("Living Room TV");
            Start(tv);
            WaitUntil(() => server.RenderDevices.Count == 1);

            // No play id yet: transport controls are dropped, position and duration read as failed.
            server.SendControlPlay(mac);
            Assert.Equal("NO_MEDIA_PRESENT", tv.AVTransport.TransportState);
            // A known renderer that was never played gives a fixed 17-hour value from both reads,
            // not null.
            Assert.Equal(TimeSpan.FromHours(17), server.GetPlaybackPosition(mac));
            Assert.Equal(TimeSpan.FromHours(17), server.GetPlaybackDuration(mac));

            // A MAC no renderer has.
            server.SetRecording("00-11-22-33-44-55", "Tatort", new List<string> { Recording() }, "", "", "user", new byte[376], UPnP_FileFormat.TS, "t", "d", "g", "a");
            server.PlayRecordingOnRenderer("00-11-22-33-44-55", TimeSpan.Zero);
            Assert.Equal("NO_MEDIA_PRESENT", tv.AVTransport.TransportState);
            Assert.Null(server.GetPlaybackPosition("00-11-22-33-44-55"));
            // For the unknown MAC the percent is 0 and the playback does not count as ended.
            Assert.Equal(0f, server.GetPlaybackPercent("00-11-22-33-44-55"));
            Assert.False(server.DevicePlaybackEnded("00-11-22-33-44-55"));
        }

        [Fact]
        public void PlaybackPercentAndEndFollowTheStreamOfTheRenderer()
        {
            MediaRenderer tv = Renderer("Living Room TV");
            StartAndPlay(tv, TimeSpan.Zero);
            Assert.False(server.DevicePlaybackEnded(mac));

            // The TV reads the stream from the URI it was given (here over loopback).
            UriBuilder uri = new UriBuilder(tv.AVTransport.CurrentURI) { Host = "127.0.0.1" };
            using (WebClient client = new WebClient())
                Assert.NotEmpty(client.DownloadData(uri.Uri));

            TinyServerMediaServer http = server.HttpServer;
            // openConnections is read directly; the download left exactly one entry for this MAC.
            TinyServerMediaServer.ConnectionInfo ci = http.openConnections.Single(c => c.ClientMac == mac);
            // A current position of a quarter of FileSize gives 0.25 from GetPlaybackPercent.
            ci.CurPosition = ci.FileSize / 4;
            Assert.Equal(0.25f, server.GetPlaybackPercent(mac));

            Assert.False(server.DevicePlaybackEnded(mac));
            // The download left a recent access time, so the playback is not ended; an access 6 s
            // in the past makes the server report the end.
            http.lastNetwortAccess[mac] = DateTime.Now.AddSeconds(-6);
            Assert.True(server.DevicePlaybackEnded(mac));
        }

        [Fact]
        public void LocalAddressAndMacLookup()
        {
            IPAddress local = UPnP_MediaServer.UPnP_MediaServer.GetDefaultLocalIP();
            // No default address may be found, so these checks run only when one is.
            if (local != null)
            {
                Assert.Equal(AddressFamily.InterNetwork, local.AddressFamily);
                Assert.False(IPAddress.IsLoopback(local));
                Assert.Contains(local, NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address));
            }
            // Start with no renderers sets the URL list to an empty string.
            Start();
            // Without a default address the server uses 127.0.0.1.
            Assert.Equal(local ?? IPAddress.Parse("127.0.0.1"), server.LocalIPAddress);

            Assert.NotNull(mac);
            // An IPv6 address has no IPv4 value to look up.
            Assert.Equal(string.Empty, UPnP_MediaServer.UPnP_MediaServer.RequestMACAddress(IPAddress.IPv6Loopback));
        }

        MediaRenderer Renderer(string name)
        {
            // The renderer is started before it is returned, so its DescriptionUrl can be
            // published at once.
            MediaRenderer renderer = new MediaRenderer(name);
            renderer.Start();
            renderers.Add(renderer);
            return renderer;
        }

        void SetDescriptionUrls(params MediaRenderer[] list)
        {
            // URLs joined with ';'; an empty list gives an empty string.
            Environment.SetEnvironmentVariable(AutoEventedDiscoveryServices<Service>.DescriptionUrlsSetting,
                string.Join(";", list.Select(r => r.DescriptionUrl.ToString())));
        }

        void Start(params MediaRenderer[] list)
        {
            SetDescriptionUrls(list);
            port = Utils.UtilsEnv.FreePort();
            server = new UPnP_MediaServer.UPnP_MediaServer(port);
            // Subscribed after construction, so a report raised before this line is not recorded;
            // tests wait on found instead of reading it at once.
            server.FoundHsUPnPPlayer += (name, foundMac, ip) => { lock (found) found.Add(name + " " + foundMac + " " + ip); };
        }

        void StartAndPlay(MediaRenderer renderer, TimeSpan position)
        {
            Start(renderer);
            // Plays only after the renderer is known, since play looks the renderer up by MAC.
            WaitUntil(() => server.RenderDevices.Count == 1);
            // The recording is the one file from Recording, titled Tatort, which the metadata
            // assertions look for.
            server.SetRecording(mac, "Tatort", new List<string> { Recording() }, "", "", "user", new byte[376], UPnP_FileFormat.TS, "Tatort", "d", "g", "a");
            server.PlayRecordingOnRenderer(mac, position);
        }

        string Recording()
        {
            string file = Path.Combine(dir, "rec.ts");
            // 20 packets of 188 bytes, 3760 bytes in all, each starting with the sync byte 0x47
            // and otherwise zero.
            byte[] bytes = new byte[188 * 20];
            for (int i = 0; i < bytes.Length; i += 188)
                bytes[i] = 0x47;
            // Same path on every call, so a second call overwrites the file.
            File.WriteAllBytes(file, bytes);
            return file;
        }

        List<Device> AllDevices()
        {
            // Reads the private _upnpRender field and its AllDevices property; renaming either
            // breaks this helper at run time, not at compile time.
            object render = typeof(UPnP_MediaServer.UPnP_MediaServer).GetField("_upnpRender", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            // ToList returns a copy of the list.
            return ((List<Device>)render.GetType().GetProperty("AllDevices").GetValue(render)).ToList();
        }

        static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 50 ms for up to 10 s.
            while (watch.Elapsed.TotalSeconds < 10)
            {
                try
                {
                    // An InvalidOperationException, such as from a collection modified during
                    // enumeration, counts as not yet true.
                    if (condition()) return;
                }
                catch (InvalidOperationException) { }
                Thread.Sleep(50);
            }
            // One last check after the timeout, so a condition that never held fails through
            // Assert.True; an exception here propagates.
            Assert.True(condition());
        }
    }
}
