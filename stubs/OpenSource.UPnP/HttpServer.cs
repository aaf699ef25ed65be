// Stand-in for the OpenSource.UPnP device stack (outside code, not served by a registry): the small
// HTTP/1.1 server the device side of the stack serves its description, SCPDs and SOAP control on.
// One request per connection (Connection: close), bound to one address and a free port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OpenSource.Utilities
{
    public class HttpRequest
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body = string.Empty;
        public IPEndPoint Remote;
        public IPEndPoint Local;
    }

    public class HttpReply
    {
        public int Status = 200;
        public string Reason = "OK";
        public string ContentType = "text/xml; charset=utf-8";
        public byte[] Body = new byte[0];

        public HttpReply(int status, string reason, string contentType, byte[] body)
        {
            Status = status; Reason = reason; ContentType = contentType; Body = body ?? new byte[0];
        }

        public static HttpReply Xml(int status, string reason, string xml)
        {
            return new HttpReply(status, reason, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(xml));
        }
    }

    public class HttpServer
    {
        private readonly TcpListener _listener;
        private readonly Func<HttpRequest, HttpReply> _handler;
        private Thread _acceptThread;
        private volatile bool _running;

        public HttpServer(IPAddress address, Func<HttpRequest, HttpReply> handler)
        {
            _listener = new TcpListener(address, 0);
            _handler = handler;
        }

        public IPEndPoint LocalEndPoint { get { return (IPEndPoint)_listener.LocalEndpoint; } }

        public void Start()
        {
            _listener.Start();
            _running = true;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "UPnP HTTP" };
            _acceptThread.Start();
        }

        public void Stop()
        {
            _running = false;
            _listener.Stop();
        }

        private void AcceptLoop()
        {
            while (_running)
            {
                try
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
                }
                catch (Exception)
                {
                    if (!_running) return;
                }
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 10000;
                    NetworkStream ns = client.GetStream();
                    HttpRequest req = Read(ns);
                    if (req == null) return;
                    req.Remote = (IPEndPoint)client.Client.RemoteEndPoint;
                    req.Local = (IPEndPoint)client.Client.LocalEndPoint;
                    HttpReply reply;
                    try { reply = _handler(req); }
                    catch (Exception exc) { reply = new HttpReply(500, "Internal Server Error", "text/plain", Encoding.UTF8.GetBytes(exc.Message)); }
                    string head = "HTTP/1.1 " + reply.Status + " " + reply.Reason + "\r\n"
                        + "CONTENT-TYPE: " + reply.ContentType + "\r\n"
                        + "CONTENT-LENGTH: " + reply.Body.Length + "\r\n"
                        + "EXT:\r\n"
                        + "SERVER: " + UPnP.UPnPDevice.ServerString + "\r\n"
                        + "Connection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    ns.Write(headBytes, 0, headBytes.Length);
                    if (req.Method != "HEAD") ns.Write(reply.Body, 0, reply.Body.Length);
                    ns.Flush();
                }
                catch (IOException) { }
                catch (SocketException) { }
            }
        }

        private static HttpRequest Read(Stream s)
        {
            MemoryStream head = new MemoryStream();
            int b, matched = 0;
            while (matched < 4 && (b = s.ReadByte()) >= 0)
            {
                head.WriteByte((byte)b);
                matched = (b == (matched % 2 == 0 ? '\r' : '\n')) ? matched + 1 : (b == '\r' ? 1 : 0);
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] first = lines[0].Split(' ');
            if (first.Length < 3) return null;
            HttpRequest req = new HttpRequest { Method = first[0].ToUpperInvariant(), Path = first[1] };
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0) req.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            string lengthText;
            int length;
            if (req.Headers.TryGetValue("Content-Length", out lengthText) && int.TryParse(lengthText, out length) && length > 0)
            {
                byte[] body = new byte[length];
                int read = 0, n;
                while (read < length && (n = s.Read(body, read, length - read)) > 0) read += n;
                req.Body = Encoding.UTF8.GetString(body, 0, read);
            }
            return req;
        }
    }
}
