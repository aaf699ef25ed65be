// Stand-in for the OpenSource.UPnP device stack (outside code, not served by a registry): the SSDP
// part. One UDP socket per process, bound to UPnPDevice.BindAddress and UPnPDevice.SsdpPort while a
// device runs, answers each M-SEARCH ("ssdp:discover") by unicast to the asker, once per running
// device and matching search target. No NOTIFY is sent and no multicast group is joined.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OpenSource.UPnP
{
    internal static class SsdpResponder
    {
        private static readonly List<UPnPDevice> Devices = new List<UPnPDevice>();
        private static UdpClient _socket;

        internal static void Add(UPnPDevice device)
        {
            lock (Devices)
            {
                Devices.Add(device);
                if (_socket != null) return;
                try
                {
                    _socket = new UdpClient(new IPEndPoint(UPnPDevice.BindAddress, UPnPDevice.SsdpPort));
                }
                catch (SocketException exc)
                {
                    Console.WriteLine("SSDP: port {0} not available: {1}", UPnPDevice.SsdpPort, exc.Message);
                    return;
                }
                UdpClient socket = _socket;
                new Thread(() => Listen(socket)) { IsBackground = true, Name = "UPnP SSDP" }.Start();
            }
        }

        internal static void Remove(UPnPDevice device)
        {
            lock (Devices)
            {
                Devices.Remove(device);
                if (Devices.Count > 0 || _socket == null) return;
                _socket.Close();
                _socket = null;
            }
        }

        private static void Listen(UdpClient socket)
        {
            while (true)
            {
                IPEndPoint asker = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try
                {
                    datagram = socket.Receive(ref asker);
                }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                try
                {
                    foreach (byte[] reply in Replies(Encoding.ASCII.GetString(datagram)))
                        socket.Send(reply, reply.Length, asker);
                }
                catch (Exception exc)
                {
                    Console.WriteLine("SSDP: {0}", exc.Message);
                }
            }
        }

        /// <summary>The unicast answers to one datagram: none unless it is an M-SEARCH ssdp:discover.</summary>
        private static List<byte[]> Replies(string request)
        {
            List<byte[]> replies = new List<byte[]>();
            string[] lines = request.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (!lines[0].StartsWith("M-SEARCH * HTTP/1.1", StringComparison.OrdinalIgnoreCase)) return replies;
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string man, st;
            if (!headers.TryGetValue("MAN", out man) || man.Trim('"') != "ssdp:discover") return replies;
            if (!headers.TryGetValue("ST", out st)) return replies;
            lock (Devices)
            {
                foreach (UPnPDevice device in Devices)
                {
                    foreach (KeyValuePair<string, string> target in device.SearchTargets())
                    {
                        if (st != "ssdp:all" && st != target.Key) continue;
                        string reply = "HTTP/1.1 200 OK\r\n"
                            + "CACHE-CONTROL: max-age=" + device.ValidityInSeconds + "\r\n"
                            + "DATE: " + DateTime.UtcNow.ToString("r") + "\r\n"
                            + "EXT:\r\n"
                            + "LOCATION: " + device.BaseURL + "\r\n"
                            + "SERVER: " + UPnPDevice.ServerString + "\r\n"
                            + "ST: " + target.Key + "\r\n"
                            + "USN: " + target.Value + "\r\n\r\n";
                        replies.Add(Encoding.ASCII.GetBytes(reply));
                    }
                }
            }
            return replies;
        }
    }
}
