/*
 * Runs one media server per test on a free port and drives it over loopback like a UPnP client.
 * The client sends an SSDP search over UDP, fetches the description and SCPDs, calls
 * ContentDirectory and ConnectionManager actions over SOAP, and downloads the announced resource
 * over HTTP. The helpers form a chain: Browse builds the arguments, Answer demands a 200 reply and
 * flattens the response element into a dictionary, Soap builds the envelope and posts it to the
 * service's control URL, and Http does the raw request. Every helper that needs the device base
 * URL reads it by reflection from private fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using OpenSource.UPnP;
using UPnP_MediaServer;
using Xunit;

namespace BackEnd.Tests.UPnP
{
    // The media server as MainWindow starts it: new UPnP_MediaServer(port), SetRecording for a
    // client, then a UPnP client's requests over loopback.
    [Collection("Global")]
    public class MediaServerTests : IDisposable
    {
        /// <summary>
        /// Service type URNs. They locate each service's SCPD and control URL and serve as the
        /// namespace of SOAP request and response elements.
        /// </summary>
        const string CD = "urn:schemas-upnp-org:service:ContentDirectory:1";
        const string CM = "urn:schemas-upnp-org:service:ConnectionManager:1";
        static readonly XNamespace Dev = "urn:schemas-upnp-org:device-1-0";
        static readonly XNamespace Scpd = "urn:schemas-upnp-org:service-1-0";
        static readonly XNamespace Didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        static readonly XNamespace DC = "http://purl.org/dc/elements/1.1/";

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder, port and
        /// server.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "upnp_" + Guid.NewGuid().ToString("N"));
        readonly int port = Utils.UtilsEnv.FreePort();
        readonly UPnP_MediaServer.UPnP_MediaServer server;
        // The key both servers file a loopback client under: whatever the MAC lookup gives for it.
        readonly string mac = UPnP_MediaServer.UPnP_MediaServer.RequestMACAddress(IPAddress.Parse("127.0.0.1"));

        public MediaServerTests()
        {
            Directory.CreateDirectory(dir);
            server = new UPnP_MediaServer.UPnP_MediaServer(port);
        }

        public void Dispose()
        {
            server.StopSever();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MSearchOnLoopbackGetsUnicastReplyWithDescriptionUrl()
        {
            // Other devices of this process may answer too; ours is the one at its description URL.
            var ours = MSearch("urn:schemas-upnp-org:device:MediaServer:1", DescriptionUrl().ToString());
            Assert.Equal("urn:schemas-upnp-org:device:MediaServer:1", ours["ST"]);
            Assert.EndsWith("::urn:schemas-upnp-org:device:MediaServer:1", ours["USN"]);
            // The reply announces the loopback address the search came in on.
            Assert.Equal("127.0.0.1", new Uri(ours["LOCATION"]).Host);
        }

        [Fact]
        public void DescriptionGivesMediaServerWithContentDirectoryAndConnectionManagerScpds()
        {
            XElement device = XElement.Parse(Get(DescriptionUrl())).Element(Dev + "device");
            Assert.Equal("urn:schemas-upnp-org:device:MediaServer:1", device.Element(Dev + "deviceType").Value);
            // The empty product name leaves the machine name alone, without a leading " - ".
            Assert.Equal(Environment.MachineName, device.Element(Dev + "friendlyName").Value);

            // Maps each service type to its SCPD URL. A service type listed twice would make
            // ToDictionary throw.
            var services = device.Element(Dev + "serviceList").Elements(Dev + "service")
                .ToDictionary(s => s.Element(Dev + "serviceType").Value, s => s.Element(Dev + "SCPDURL").Value);
            // The keys are sorted ordinally, so the check does not depend on the order in the
            // description.
            Assert.Equal(new[] { CM, CD }, services.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(new[] { "Browse", "GetSearchCapabilities", "GetSortCapabilities", "GetSystemUpdateID", "Search", "X_BrowseByLetter" }, Actions(services[CD]));
            Assert.Equal(new[] { "GetCurrentConnectionIDs", "GetCurrentConnectionInfo", "GetProtocolInfo" }, Actions(services[CM]));

            XElement scpd = XElement.Parse(Get(new Uri(DescriptionUrl(), services[CD])));
            XElement objectId = scpd.Descendants(Scpd + "argument").First(a => a.Element(Scpd + "name").Value == "ObjectID");
            Assert.Equal("A_ARG_TYPE_ObjectID", objectId.Element(Scpd + "relatedStateVariable").Value);
            XElement browseFlag = scpd.Descendants(Scpd + "stateVariable").Single(v => v.Element(Scpd + "name").Value == "A_ARG_TYPE_BrowseFlag");
            Assert.Equal(new[] { "BrowseMetadata", "BrowseDirectChildren" }, browseFlag.Descendants(Scpd + "allowedValue").Select(v => v.Value));
        }

        [Fact]
        public void BrowseOfRootAndItemGivesTheClientsRecording()
        {
            string file = Write("Tom & Jerry.ts", 1000);
            // The recording is filed under the loopback MAC key, so requests from this test client
            // see it.
            server.SetRecording(mac, "Tom & Jerry", new List<string> { file }, "", "", "user", new byte[376], UPnP_FileFormat.TS, "t", "d", "g", "a");

            // Listing the root's children and reading the item's own metadata must both describe
            // the same item, id 1 under parent 0.
            foreach (var browse in new[] { Browse("0", "BrowseDirectChildren"), Browse("1", "BrowseMetadata") })
            {
                Assert.Equal("1", browse["NumberReturned"]);
                Assert.Equal("1", browse["TotalMatches"]);
                XElement item = XElement.Parse(browse["Result"]).Element(Didl + "item");
                Assert.Equal("1", item.Attribute("id").Value);
                Assert.Equal("0", item.Attribute("parentID").Value);
                // The ampersand in the title must survive DIDL escaping and parsing.
                Assert.Equal("Tom & Jerry", item.Element(DC + "title").Value);
                XElement res = item.Element(Didl + "res");
                Assert.Equal("1000", res.Attribute("size").Value);
                // A TS recording is announced with a DLNA MPEG_TS profile. Only the prefix is
                // checked.
                Assert.StartsWith("http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS", res.Attribute("protocolInfo").Value);
                Assert.Equal(port, new Uri(res.Value).Port);
                // The resource path is fixed and does not contain the name of the file written
                // above.
                Assert.Equal("/virtual_recording.ts", new Uri(res.Value).AbsolutePath);
            }
        }

        [Fact]
        public void BrowseRulesForNoRecordingRootMetadataPagingAndUnknownIds()
        {
            // No recording for this client: a placeholder folder instead of the item.
            XElement placeholder = XElement.Parse(Browse("0", "BrowseDirectChildren")["Result"]).Element(Didl + "container");
            Assert.Equal("1", placeholder.Attribute("id").Value);
            Assert.Equal("Kein Titel für dieses Gerät gewählt", placeholder.Element(DC + "title").Value);

            server.SetRecording(mac, "rec", new List<string> { Write("rec.ts", 10) }, "", "", "user", new byte[376], UPnP_FileFormat.TS, "t", "d", "g", "a");
            XElement root = XElement.Parse(Browse("0", "BrowseMetadata")["Result"]).Element(Didl + "container");
            Assert.Equal("0", root.Attribute("id").Value);
            Assert.Equal("-1", root.Attribute("parentID").Value);

            // The one child sits at index 0; from index 1 on nothing is returned.
            var page2 = Browse("0", "BrowseDirectChildren", startingIndex: 1);
            // TotalMatches still counts the one child, while NumberReturned counts only what the
            // page holds.
            Assert.Equal("0", page2["NumberReturned"]);
            Assert.Equal("1", page2["TotalMatches"]);
            Assert.False(XElement.Parse(page2["Result"]).HasElements);

            // The item has no children.
            var children = Browse("1", "BrowseDirectChildren");
            Assert.Equal("0", children["NumberReturned"]);
            Assert.False(XElement.Parse(children["Result"]).HasElements);

            // This call goes through Soap directly because Answer would fail on the non-200
            // status. The fault must carry error code 701 for the unknown object id 7.
            var reply = Soap(CD, "Browse", BrowseArgs("7", "BrowseMetadata", 0));
            Assert.Equal(HttpStatusCode.InternalServerError, reply.Item1);
            Assert.Equal("701", reply.Item2.Descendants().Single(e => e.Name.LocalName == "errorCode").Value);
        }

        [Fact]
        public void ConnectionManagerAndContentDirectoryQueriesAnswer()
        {
            var protocols = Answer(CM, "GetProtocolInfo");
            Assert.Contains("http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_EU_ISO;DLNA.ORG_OP=01;DLNA.ORG_FLAGS=01700000000000000000000000000000", protocols["Source"].Split(','));
            Assert.Contains("http-get:*:video/x-matroska:*", protocols["Source"].Split(','));
            // Source lists exactly six comma-separated protocols, and Sink is empty.
            Assert.Equal(6, protocols["Source"].Split(',').Length);
            Assert.Equal("", protocols["Sink"]);

            // Only connection 0 exists, and its info is fixed.
            Assert.Equal("0", Answer(CM, "GetCurrentConnectionIDs")["ConnectionIDs"]);
            var info = Answer(CM, "GetCurrentConnectionInfo", Tuple.Create("ConnectionID", "0"));
            Assert.Equal("Output", info["Direction"]);
            Assert.Equal("OK", info["Status"]);
            Assert.Equal("-1", info["AVTransportID"]);

            Assert.Contains("dc:title", Answer(CD, "GetSearchCapabilities")["SearchCaps"].Split(','));
            Assert.Contains("dc:title", Answer(CD, "GetSortCapabilities")["SortCaps"].Split(','));
            Assert.Equal("1", Answer(CD, "GetSystemUpdateID")["Id"]);
        }

        [Fact]
        public void ResUrlStreamsTheRecordingFromTheWebServer()
        {
            string file = Write("film.mpg", 5000);
            server.SetRecording(mac, "film", new List<string> { file }, "", "", "user", new byte[376], UPnP_FileFormat.MPG, "t", "d", "g", "a");
            Uri res = new Uri(XElement.Parse(Browse("1", "BrowseMetadata")["Result"]).Element(Didl + "item").Element(Didl + "res").Value);

            // The URL names this machine's LAN address; the same server answers on loopback.
            var body = Http("GET", new Uri("http://127.0.0.1:" + res.Port + res.PathAndQuery), null, null);
            Assert.Equal(HttpStatusCode.OK, body.Item1);
            // The downloaded body must match all 5000 written bytes exactly.
            Assert.Equal(File.ReadAllBytes(file), body.Item2);
        }

        Uri DescriptionUrl()
        {
            // Reads the private _upnpServer field and then that object's device field. Renaming
            // either field breaks every helper that needs the base URL.
            object device = typeof(UPnP_MediaServer.UPnP_MediaServer).GetField("_upnpServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            var upnp = (UPnPDevice)device.GetType().GetField("device", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
            return upnp.BaseURL;
        }

        string[] Actions(string scpdUrl)
        {
            XElement scpd = XElement.Parse(Get(new Uri(DescriptionUrl(), scpdUrl)));
            // Action names are sorted ordinally, which is the order the expected arrays above use.
            return scpd.Element(Scpd + "actionList").Elements(Scpd + "action").Select(a => a.Element(Scpd + "name").Value).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        Dictionary<string, string> Browse(string id, string flag, int startingIndex = 0)
        {
            return Answer(CD, "Browse", BrowseArgs(id, flag, startingIndex));
        }

        static Tuple<string, string>[] BrowseArgs(string id, string flag, int startingIndex)
        {
            // RequestedCount 0 asks ContentDirectory for all matches, and SortCriteria is left
            // empty.
            return new[] { Tuple.Create("ObjectID", id), Tuple.Create("BrowseFlag", flag), Tuple.Create("Filter", "*"),
                Tuple.Create("StartingIndex", startingIndex.ToString()), Tuple.Create("RequestedCount", "0"), Tuple.Create("SortCriteria", "") };
        }

        Dictionary<string, string> Answer(string service, string action, params Tuple<string, string>[] args)
        {
            var reply = Soap(service, action, args);
            Assert.Equal(HttpStatusCode.OK, reply.Item1);
            // The response element is named after the action plus "Response", in the service
            // namespace. Single throws if it is missing or repeated.
            XElement response = reply.Item2.Descendants(XNamespace.Get(service) + (action + "Response")).Single();
            // Child elements become name-to-value pairs by local name. A repeated name would make
            // ToDictionary throw.
            return response.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
        }

        Tuple<HttpStatusCode, XElement> Soap(string service, string action, Tuple<string, string>[] args)
        {
            XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace u = service;
            // The u prefix is declared explicitly so the action element is written as u:action.
            // The argument elements have no namespace.
            var envelope = new XElement(s + "Envelope", new XElement(s + "Body",
                new XElement(u + action, new XAttribute(XNamespace.Xmlns + "u", service), args.Select(a => new XElement(a.Item1, a.Item2)))));
            // The description is fetched again on every call to find the service's control URL.
            // Single requires the service type to appear exactly once.
            XElement description = XElement.Parse(Get(DescriptionUrl()));
            string control = description.Descendants(Dev + "service").Single(x => x.Element(Dev + "serviceType").Value == service).Element(Dev + "controlURL").Value;
            // The SOAPACTION header carries service#action in double quotes.
            var reply = Http("POST", new Uri(DescriptionUrl(), control), envelope.ToString(), "\"" + service + "#" + action + "\"");
            // The body is parsed as XML whether it holds a response or a fault.
            return Tuple.Create(reply.Item1, XElement.Parse(Encoding.UTF8.GetString(reply.Item2)));
        }

        static string Get(Uri url)
        {
            var reply = Http("GET", url, null, null);
            Assert.Equal(HttpStatusCode.OK, reply.Item1);
            return Encoding.UTF8.GetString(reply.Item2);
        }

        static Tuple<HttpStatusCode, byte[]> Http(string method, Uri url, string body, string soapAction)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Ten seconds per request. KeepAlive is off, so each request opens and closes its own
            // connection.
            request.Timeout = 10000;
            request.KeepAlive = false;
            if (body != null)
            {
                request.ContentType = "text/xml; charset=utf-8";
                request.Headers.Add("SOAPACTION", soapAction);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream s = request.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            // An error status raises a WebException, and its response is used instead. Callers
            // therefore see a 500 fault as status plus body. Exceptions without a response, such
            // as timeouts, still propagate.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException exc) when (exc.Response != null) { response = (HttpWebResponse)exc.Response; }
            using (response)
            using (var content = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(content);
                return Tuple.Create(response.StatusCode, content.ToArray());
            }
        }

        /// <summary>The reply that gives this location; fails when none comes within 3 s.</summary>
        static Dictionary<string, string> MSearch(string searchTarget, string location)
        {
            // Bound to an ephemeral loopback port, where the unicast reply arrives.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Receive throws after 3 s without a datagram, which fails the test.
                udp.Client.ReceiveTimeout = 3000;
                byte[] request = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 1\r\nST: " + searchTarget + "\r\n\r\n");
                // Sent to the SSDP port on loopback, not to the multicast group named in HOST.
                udp.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, UPnPDevice.SsdpPort));
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    // Empty entries are dropped, so the blank line ending the headers adds no
                    // entry.
                    string[] lines = Encoding.ASCII.GetString(udp.Receive(ref from)).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    Assert.Equal("HTTP/1.1 200 OK", lines[0]);
                    // Each header is split at its first colon, and names are kept as sent, so
                    // lookups are case-sensitive. A repeated header would make ToDictionary throw.
                    var reply = lines.Skip(1).ToDictionary(l => l.Substring(0, l.IndexOf(':')), l => l.Substring(l.IndexOf(':') + 1).Trim());
                    // Replies from other devices are read and skipped until the location matches.
                    if (reply["LOCATION"] == location) return reply;
                }
            }
        }

        string Write(string name, int length)
        {
            string path = Path.Combine(dir, name);
            // The bytes are i × 7 truncated to a byte: 0, 7, 14 … 252, then 3 for i = 37.
            // Neighbouring bytes differ, so a shifted read would not match.
            File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }
    }
}
