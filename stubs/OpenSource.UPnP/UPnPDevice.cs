// Stand-in for the OpenSource.UPnP device stack (outside code, not served by a registry): a root
// device. StartDevice serves the device description, the services' SCPDs and their SOAP control on
// an HTTP server bound to the address of the setting "UPnP.BindAddress" (appSettings; 127.0.0.1
// when not set), and answers SSDP M-SEARCH requests that reach the port of the setting
// "UPnP.SsdpPort" (1900) on that address, by unicast to the asker. It sends nothing to a multicast
// address and joins no multicast group, so only askers that address it directly find it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using OpenSource.Utilities;

namespace OpenSource.UPnP
{
    public class UPnPDevice
    {
        internal const string ServerString = "Linux/1.0 UPnP/1.0 OpenSource.UPnP-StandIn/1.0";

        private readonly List<UPnPService> _services = new List<UPnPService>();
        private HttpServer _http;

        private UPnPDevice(int validityInSeconds, double version, string infoUrl)
        {
            ValidityInSeconds = validityInSeconds;
            UniqueDeviceName = Guid.NewGuid().ToString();
        }

        public static UPnPDevice CreateRootDevice(int validityInSeconds, double version, string infoUrl)
        {
            return new UPnPDevice(validityInSeconds, version, infoUrl);
        }

        /// <summary>The address the device's HTTP server binds to (setting "UPnP.BindAddress").</summary>
        public static IPAddress BindAddress
        {
            get { return IPAddress.Parse(ConfigurationManager.AppSettings["UPnP.BindAddress"] ?? "127.0.0.1"); }
        }

        /// <summary>The UDP port M-SEARCH requests are answered on (setting "UPnP.SsdpPort").</summary>
        public static int SsdpPort
        {
            get { return int.Parse(ConfigurationManager.AppSettings["UPnP.SsdpPort"] ?? "1900"); }
        }

        public int ValidityInSeconds { get; private set; }
        public string UniqueDeviceName { get; set; }
        public string FriendlyName { get; set; }
        public string Manufacturer { get; set; }
        public string ManufacturerURL { get; set; }
        public string ModelName { get; set; }
        public string ModelDescription { get; set; }
        public string ModelNumber { get; set; }
        public bool HasPresentation { get; set; }
        public string DeviceURN { get; set; }
        public Image Icon { get; set; }
        public Image Icon2 { get; set; }

        public UPnPService[] Services { get { return _services.ToArray(); } }

        /// <summary>The description URL while the device runs.</summary>
        public Uri BaseURL { get; private set; }

        /// <summary>The end point of the device's HTTP server while it runs.</summary>
        public IPEndPoint RemoteEndPoint { get; private set; }

        /// <summary>The IP address (text) of the latest HTTP request the device got.</summary>
        public string LastRemoteIp { get; private set; }

        public void AddService(UPnPService service)
        {
            _services.Add(service);
        }

        /// <summary>Adds the service of a wrapper that hands it out by GetUPnPService() (IUPnPService).</summary>
        public void AddService(object serviceWrapper)
        {
            AddService((UPnPService)serviceWrapper.GetType().GetMethod("GetUPnPService", Type.EmptyTypes).Invoke(serviceWrapper, null));
        }

        public void StartDevice()
        {
            if (_http != null) return;
            _http = new HttpServer(BindAddress, Handle);
            _http.Start();
            RemoteEndPoint = _http.LocalEndPoint;
            BaseURL = new Uri("http://" + RemoteEndPoint + "/");
            SsdpResponder.Add(this);
        }

        public void StopDevice()
        {
            if (_http == null) return;
            SsdpResponder.Remove(this);
            _http.Stop();
            _http = null;
        }

        /// <summary>The search targets this device answers to, each with its USN.</summary>
        internal IEnumerable<KeyValuePair<string, string>> SearchTargets()
        {
            string uuid = "uuid:" + UniqueDeviceName;
            yield return new KeyValuePair<string, string>("upnp:rootdevice", uuid + "::upnp:rootdevice");
            yield return new KeyValuePair<string, string>(uuid, uuid);
            yield return new KeyValuePair<string, string>(DeviceURN, uuid + "::" + DeviceURN);
            foreach (string urn in _services.Select(s => s.ServiceURN).Distinct())
                yield return new KeyValuePair<string, string>(urn, uuid + "::" + urn);
        }

        private HttpReply Handle(HttpRequest request)
        {
            LastRemoteIp = request.Remote.Address.ToString();
            string path = request.Path;
            if (path == "/" && (request.Method == "GET" || request.Method == "HEAD"))
                return HttpReply.Xml(200, "OK", DescriptionXml());
            if (path == "/icon.png" && Icon != null) return IconReply(Icon);
            if (path == "/icon2.png" && Icon2 != null) return IconReply(Icon2);
            foreach (UPnPService service in _services)
            {
                string prefix = "/" + service.ShortName + "/";
                if (path == prefix + "scpd.xml" && request.Method != "POST")
                    return HttpReply.Xml(200, "OK", service.ScpdXml());
                if (path == prefix + "control" && request.Method == "POST")
                    return service.HandleControl(request);
            }
            return new HttpReply(404, "Not Found", "text/plain", new byte[0]);
        }

        private static HttpReply IconReply(Image icon)
        {
            using (MemoryStream png = new MemoryStream())
            {
                lock (icon) icon.Save(png, ImageFormat.Png);
                return new HttpReply(200, "OK", "image/png", png.ToArray());
            }
        }

        private string DescriptionXml()
        {
            XNamespace ns = "urn:schemas-upnp-org:device-1-0";
            XElement device = new XElement(ns + "device",
                new XElement(ns + "deviceType", DeviceURN),
                new XElement(ns + "friendlyName", FriendlyName),
                new XElement(ns + "manufacturer", Manufacturer),
                new XElement(ns + "manufacturerURL", ManufacturerURL),
                new XElement(ns + "modelDescription", ModelDescription),
                new XElement(ns + "modelName", ModelName),
                new XElement(ns + "modelNumber", ModelNumber),
                new XElement(ns + "UDN", "uuid:" + UniqueDeviceName));
            XElement icons = new XElement(ns + "iconList");
            if (Icon != null) icons.Add(IconElement(ns, Icon, "/icon.png"));
            if (Icon2 != null) icons.Add(IconElement(ns, Icon2, "/icon2.png"));
            if (icons.HasElements) device.Add(icons);
            device.Add(new XElement(ns + "serviceList", _services.Select(s => new XElement(ns + "service",
                new XElement(ns + "serviceType", s.ServiceURN),
                new XElement(ns + "serviceId", s.ServiceID),
                new XElement(ns + "SCPDURL", "/" + s.ShortName + "/scpd.xml"),
                new XElement(ns + "controlURL", "/" + s.ShortName + "/control"),
                new XElement(ns + "eventSubURL", "/" + s.ShortName + "/event")))));
            if (HasPresentation) device.Add(new XElement(ns + "presentationURL", "/"));
            XElement root = new XElement(ns + "root",
                new XElement(ns + "specVersion", new XElement(ns + "major", "1"), new XElement(ns + "minor", "0")),
                new XElement(ns + "URLBase", BaseURL.ToString()),
                device);
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + root.ToString(SaveOptions.DisableFormatting);
        }

        private static XElement IconElement(XNamespace ns, Image icon, string url)
        {
            return new XElement(ns + "icon",
                new XElement(ns + "mimetype", "image/png"),
                new XElement(ns + "width", icon.Width),
                new XElement(ns + "height", icon.Height),
                new XElement(ns + "depth", "32"),
                new XElement(ns + "url", url));
        }
    }
}
