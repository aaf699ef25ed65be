// Stand-in for ManagedUPnP, the outside .NET library that wraps Windows' UPnP COM control point
// (no registry serves it). Written from the calls in 012 UPnP_MediaServer and UPnPRenderService2:
// discovery of services with its events, Service.InvokeAction as a real SOAP call over HTTP,
// Device.FriendlyName/RootHostAddresses and WindowsFirewall.CheckUPnPFirewallRules.
// No SSDP multicast is sent from this machine: discovery reads the device description URLs
// listed, separated by ';', in the setting (environment variable) UPNP_DESCRIPTION_URLS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ManagedUPnP
{
    /// <summary>A UPnP device (root or embedded) found by discovery.</summary>
    public class Device
    {
        internal string UniqueDeviceName;

        public string FriendlyName { get; internal set; }

        /// <summary>Addresses of the host of the root device; empty unless resolved.</summary>
        public IPAddress[] RootHostAddresses { get; internal set; }

        public override bool Equals(object obj)
        {
            return obj is Device d && d.UniqueDeviceName == UniqueDeviceName;
        }

        public override int GetHashCode()
        {
            return UniqueDeviceName.GetHashCode();
        }
    }

    /// <summary>A service of a device; its actions are called by SOAP on its control URL.</summary>
    public class Service
    {
        internal string ServiceType;
        internal Uri ControlUrl;
        internal Uri ScpdUrl;
        private XElement _scpd;

        public string Id { get; internal set; }

        public Device Device { get; internal set; }

        public override bool Equals(object obj)
        {
            return obj is Service s && s.Id == Id && s.Device.Equals(Device);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ Device.GetHashCode();
        }

        /// <summary>
        /// Calls the action with the in arguments in the order of the service description and
        /// returns the out arguments in that order, typed after their state variables.
        /// A UPnP error reply throws.
        /// </summary>
        public object[] InvokeAction(string actionName, object[] inArgs)
        {
            if (_scpd == null)
                _scpd = Http.GetXml(ScpdUrl).Root;
            XNamespace ns = _scpd.Name.Namespace;
            XElement action = _scpd.Descendants(ns + "action").FirstOrDefault(a => (string)a.Element(ns + "name") == actionName);
            if (action == null)
                throw new ArgumentException(String.Format("Service {0} has no action {1}", Id, actionName));
            List<XElement> args = action.Descendants(ns + "argument").ToList();
            List<XElement> ins = args.Where(a => ((string)a.Element(ns + "direction")).Trim() == "in").ToList();
            List<XElement> outs = args.Where(a => ((string)a.Element(ns + "direction")).Trim() == "out").ToList();
            if ((inArgs ?? new object[0]).Length != ins.Count)
                throw new ArgumentException(String.Format("Action {0} takes {1} in arguments", actionName, ins.Count));

            XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace u = ServiceType;
            XElement call = new XElement(u + actionName, new XAttribute(XNamespace.Xmlns + "u", ServiceType));
            for (int i = 0; i < ins.Count; i++)
                call.Add(new XElement((string)ins[i].Element(ns + "name"), ToUPnP(inArgs[i])));
            XDocument envelope = new XDocument(new XElement(s + "Envelope", new XAttribute(XNamespace.Xmlns + "s", s.NamespaceName),
                new XAttribute(s + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"), new XElement(s + "Body", call)));

            XElement body = Http.PostSoap(ControlUrl, ServiceType + "#" + actionName, envelope.Declaration + envelope.ToString(SaveOptions.DisableFormatting))
                .Root.Element(s + "Body");
            XElement fault = body.Element(s + "Fault");
            if (fault != null)
            {
                XElement error = fault.Descendants().FirstOrDefault(e => e.Name.LocalName == "UPnPError");
                string code = error?.Elements().FirstOrDefault(e => e.Name.LocalName == "errorCode")?.Value;
                string desc = error?.Elements().FirstOrDefault(e => e.Name.LocalName == "errorDescription")?.Value;
                throw new InvalidOperationException(String.Format("UPnP error {0} in {1}: {2}", code, actionName, desc));
            }
            List<XElement> returned = body.Elements().First().Elements().ToList();
            object[] result = new object[outs.Count];
            for (int i = 0; i < outs.Count; i++)
            {
                string name = (string)outs[i].Element(ns + "name");
                XElement value = returned.FirstOrDefault(e => e.Name.LocalName == name);
                result[i] = FromUPnP(value?.Value, StateVariableType(ns, (string)outs[i].Element(ns + "relatedStateVariable")));
            }
            return result;
        }

        private string StateVariableType(XNamespace ns, string stateVariable)
        {
            XElement sv = _scpd.Descendants(ns + "stateVariable").FirstOrDefault(v => (string)v.Element(ns + "name") == stateVariable);
            return sv == null ? "string" : ((string)sv.Element(ns + "dataType")).Trim();
        }

        private static string ToUPnP(object value)
        {
            if (value is bool b)
                return b ? "1" : "0";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromUPnP(string text, string dataType)
        {
            if (text == null)
                return null;
            switch (dataType)
            {
                case "boolean": return text == "1" || text.ToLower() == "true" || text.ToLower() == "yes";
                case "ui1": return Byte.Parse(text, CultureInfo.InvariantCulture);
                case "ui2": return UInt16.Parse(text, CultureInfo.InvariantCulture);
                case "ui4": return UInt32.Parse(text, CultureInfo.InvariantCulture);
                case "i1": return SByte.Parse(text, CultureInfo.InvariantCulture);
                case "i2": return Int16.Parse(text, CultureInfo.InvariantCulture);
                case "i4":
                case "int": return Int32.Parse(text, CultureInfo.InvariantCulture);
                default: return text;
            }
        }
    }

    /// <summary>
    /// Finds the services of the devices whose description URLs the setting lists, asks the owner
    /// by events whether and how to take each one and reports added and removed ones.
    /// </summary>
    public class AutoEventedDiscoveryServices<T> where T : class
    {
        public const string DescriptionUrlsSetting = "UPNP_DESCRIPTION_URLS";

        public enum NotifyAction { ServiceAdded, ServiceRemoved }

        public class CanCreateServiceForEventArgs : EventArgs
        {
            public Service Service { get; internal set; }
            public bool CanCreate { get; set; }
        }

        public class CreateServiceForEventArgs : EventArgs
        {
            public Service Service { get; internal set; }
            public T CreatedAutoService { get; set; }
        }

        public class StatusNotifyActionEventArgs : EventArgs
        {
            public NotifyAction NotifyAction { get; internal set; }
            /// <summary>The created service (T).</summary>
            public object Data { get; internal set; }
        }

        public delegate void CanCreateServiceForEventHandler(object sender, CanCreateServiceForEventArgs a);
        public delegate void CreateServiceForEventHandler(object sender, CreateServiceForEventArgs a);
        public delegate void StatusNotifyActionEventHandler(object sender, StatusNotifyActionEventArgs a);

        public event CanCreateServiceForEventHandler CanCreateServiceFor;
        public event CreateServiceForEventHandler CreateServiceFor;
        public event StatusNotifyActionEventHandler StatusNotifyAction;

        private readonly string _searchServiceType;
        private readonly object _searchLock = new object();
        private Dictionary<Service, T> _known = new Dictionary<Service, T>();

        /// <summary>searchServiceType null finds every service.</summary>
        public AutoEventedDiscoveryServices(string searchServiceType)
        {
            _searchServiceType = searchServiceType;
        }

        /// <summary>Fills Device.RootHostAddresses from the host of the description URL.</summary>
        public bool ResolveNetworkInterfaces { get; set; }

        public bool AsyncRunning { get; private set; }

        /// <summary>Starts a new search in the background; true when it was started.</summary>
        public bool ReStartAsync()
        {
            Thread search = new Thread(Search);
            search.IsBackground = true;
            search.Start();
            AsyncRunning = true;
            return true;
        }

        private void Search()
        {
            lock (_searchLock)
            {
                try
                {
                    Report(Find());
                }
                catch (Exception exc)
                {
                    // The search runs on its own thread: an error in a handler must not end the process.
                    Console.WriteLine("ManagedUPnP: search failed: {0}", exc);
                }
            }
        }

        private List<Service> Find()
        {
            List<Service> found = new List<Service>();
            string urls = Environment.GetEnvironmentVariable(DescriptionUrlsSetting) ?? "";
            foreach (string url in urls.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    found.AddRange(ReadDescription(new Uri(url.Trim())));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("ManagedUPnP: no device at {0}: {1}", url, exc.Message);
                }
            }
            return found;
        }

        /// <summary>
        /// A restarted search reports every service it finds again; those no longer found are
        /// reported removed.
        /// </summary>
        private void Report(List<Service> found)
        {
            Dictionary<Service, T> previous = _known;
            _known = new Dictionary<Service, T>();
            foreach (KeyValuePair<Service, T> gone in previous.Where(k => !found.Contains(k.Key)))
                Notify(NotifyAction.ServiceRemoved, gone.Value);
            foreach (Service service in found.Distinct())
            {
                CanCreateServiceForEventArgs can = new CanCreateServiceForEventArgs { Service = service };
                CanCreateServiceFor?.Invoke(this, can);
                if (!can.CanCreate)
                    continue;
                CreateServiceForEventArgs create = new CreateServiceForEventArgs { Service = service };
                CreateServiceFor?.Invoke(this, create);
                if (create.CreatedAutoService == null)
                    continue;
                _known[service] = create.CreatedAutoService;
                Notify(NotifyAction.ServiceAdded, create.CreatedAutoService);
            }
        }

        private void Notify(NotifyAction action, object data)
        {
            StatusNotifyAction?.Invoke(this, new StatusNotifyActionEventArgs { NotifyAction = action, Data = data });
        }

        private List<Service> ReadDescription(Uri descriptionUrl)
        {
            XElement root = Http.GetXml(descriptionUrl).Root;
            XNamespace ns = root.Name.Namespace;
            string urlBase = (string)root.Element(ns + "URLBase");
            Uri baseUrl = String.IsNullOrEmpty(urlBase) ? descriptionUrl : new Uri(urlBase);
            IPAddress[] hostAddresses = new IPAddress[0];
            if (ResolveNetworkInterfaces)
            {
                IPAddress ip;
                hostAddresses = IPAddress.TryParse(descriptionUrl.Host, out ip) ? new[] { ip } : Dns.GetHostAddresses(descriptionUrl.Host);
            }

            List<Service> services = new List<Service>();
            foreach (XElement dev in root.Descendants(ns + "device"))
            {
                Device device = new Device
                {
                    UniqueDeviceName = (string)dev.Element(ns + "UDN"),
                    FriendlyName = (string)dev.Element(ns + "friendlyName"),
                    RootHostAddresses = hostAddresses
                };
                XElement list = dev.Element(ns + "serviceList");
                if (list == null)
                    continue;
                foreach (XElement svc in list.Elements(ns + "service"))
                {
                    string type = ((string)svc.Element(ns + "serviceType")).Trim();
                    if (_searchServiceType != null && type != _searchServiceType)
                        continue;
                    services.Add(new Service
                    {
                        Id = ((string)svc.Element(ns + "serviceId")).Trim(),
                        ServiceType = type,
                        Device = device,
                        ScpdUrl = new Uri(baseUrl, ((string)svc.Element(ns + "SCPDURL")).Trim()),
                        ControlUrl = new Uri(baseUrl, ((string)svc.Element(ns + "controlURL")).Trim())
                    });
                }
            }
            return services;
        }
    }

    /// <summary>Windows Firewall's UPnP rules; this machine has no Windows Firewall to block them.</summary>
    public static class WindowsFirewall
    {
        public static bool CheckUPnPFirewallRules(System.Windows.Forms.IWin32Window dialogOwner)
        {
            // Always true in this stub, and dialogOwner is ignored; ManagedUPnP checks the
            // firewall's UPnP rules here.
            return true;
        }
    }

    internal static class Http
    {
        private const int TimeoutMs = 5000;

        internal static XDocument GetXml(Uri url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = TimeoutMs;
            request.Proxy = null;
            request.KeepAlive = false;
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
                return XDocument.Load(stream);
        }

        /// <summary>Posts a SOAP envelope; an error reply (HTTP 500) is returned as well.</summary>
        internal static XDocument PostSoap(Uri url, string soapAction, string envelope)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = TimeoutMs;
            request.Proxy = null;
            request.KeepAlive = false;
            request.ServicePoint.Expect100Continue = false;
            request.ContentType = "text/xml; charset=\"utf-8\"";
            request.Headers.Add("SOAPACTION", "\"" + soapAction + "\"");
            byte[] bytes = Encoding.UTF8.GetBytes(envelope);
            using (Stream body = request.GetRequestStream())
                body.Write(bytes, 0, bytes.Length);
            WebResponse response;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException exc) when (exc.Response != null)
            {
                response = exc.Response;
            }
            using (response)
            using (Stream stream = response.GetResponseStream())
                return XDocument.Load(stream);
        }
    }
}
