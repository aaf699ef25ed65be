// Stand-in for the OpenSource.UPnP device stack (outside code, not served by a registry): a service
// of a device. Its actions are the public methods of the service object, bound by name (AddMethod);
// the in and out (by-ref) parameters are the action's arguments, and the state variables associated
// with them give their types. It writes its SCPD and answers SOAP control requests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using OpenSource.Utilities;

namespace OpenSource.UPnP
{
    public class UPnPCustomException : Exception
    {
        public UPnPCustomException(int errorCode, string errorDescription) : base(errorDescription)
        {
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
        }

        public int ErrorCode { get; private set; }
        public string ErrorDescription { get; private set; }
    }

    public class UPnPArgument
    {
        public UPnPArgument(string name, string direction, Type type)
        {
            Name = name;
            Direction = direction;
            DataType = type;
        }

        public string Name { get; private set; }
        /// <summary>"in" or "out".</summary>
        public string Direction { get; private set; }
        public Type DataType { get; private set; }
        public object DataValue { get; set; }
    }

    public class UPnPAction
    {
        internal MethodInfo Method;

        public string Name { get; internal set; }
        public UPnPArgument[] ArgumentList { get; internal set; }
    }

    public class UPnPService
    {
        private const string SoapEnvelope = "http://schemas.xmlsoap.org/soap/envelope/";

        [ThreadStatic] private static IPEndPoint _caller;
        [ThreadStatic] private static IPEndPoint _receiver;

        private readonly object _instance;
        private readonly List<UPnPStateVariable> _stateVariables = new List<UPnPStateVariable>();
        private readonly List<UPnPAction> _actions = new List<UPnPAction>();

        public UPnPService(double version, string serviceID, string serviceURN, bool isStandardService, object serviceInstance)
        {
            Version = version.ToString(CultureInfo.InvariantCulture);
            ServiceID = serviceID;
            ServiceURN = serviceURN;
            _instance = serviceInstance;
        }

        public string ServiceID { get; set; }
        public string ServiceURN { get; private set; }
        public string Version { get; private set; }

        /// <summary>The last part of the service id, used in the service's URLs.</summary>
        internal string ShortName { get { return ServiceID.Substring(ServiceID.LastIndexOf(':') + 1); } }

        public void AddStateVariable(UPnPStateVariable stateVariable)
        {
            _stateVariables.Add(stateVariable);
        }

        public void RemoveStateVariable(UPnPStateVariable stateVariable)
        {
            _stateVariables.Remove(stateVariable);
        }

        public UPnPStateVariable GetStateVariableObject(string name)
        {
            return _stateVariables.FirstOrDefault(sv => sv.Name == name);
        }

        public void SetStateVariable(string name, object value)
        {
            // This stub only stores the value. In the real stack, setting an evented state
            // variable also sends the new value as a GENA event to its subscribers.
            GetStateVariableObject(name).Value = value;
        }

        public object GetStateVariable(string name)
        {
            return GetStateVariableObject(name).Value;
        }

        /// <summary>Binds the action to the public method of that name on the service object.</summary>
        public void AddMethod(string methodName)
        {
            MethodInfo method = _instance.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
            if (method == null) throw new ArgumentException("No public method " + methodName + " on " + _instance.GetType().Name);
            _actions.Add(new UPnPAction { Name = methodName, Method = method });
        }

        public void RemoveMethod(string methodName)
        {
            _actions.RemoveAll(a => a.Name == methodName);
        }

        /// <summary>A fresh copy of the action with empty argument values, for InvokeSync.</summary>
        public UPnPAction GetAction(string actionName)
        {
            UPnPAction action = _actions.FirstOrDefault(a => a.Name == actionName);
            if (action == null) return null;
            return new UPnPAction
            {
                Name = action.Name,
                Method = action.Method,
                ArgumentList = action.Method.GetParameters().Select(p => new UPnPArgument(p.Name, p.ParameterType.IsByRef ? "out" : "in",
                    p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType)).ToArray()
            };
        }

        public UPnPAction[] Actions { get { return _actions.Select(a => GetAction(a.Name)).ToArray(); } }

        /// <summary>
        /// Runs the action on this service with the in values of the arguments and writes the out
        /// values back into them.
        /// </summary>
        public object InvokeSync(string actionName, UPnPArgument[] arguments)
        {
            UPnPAction action = GetAction(actionName);
            if (action == null) throw new UPnPCustomException(401, "Invalid Action");
            ParameterInfo[] parameters = action.Method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                UPnPArgument arg = arguments.FirstOrDefault(a => a.Name == parameters[i].Name);
                if (!parameters[i].ParameterType.IsByRef) values[i] = arg == null ? null : arg.DataValue;
            }
            object result = Call(action.Method, values);
            for (int i = 0; i < parameters.Length; i++)
            {
                UPnPArgument arg = arguments.FirstOrDefault(a => a.Name == parameters[i].Name);
                if (parameters[i].ParameterType.IsByRef && arg != null) arg.DataValue = values[i];
            }
            return result;
        }

        /// <summary>The remote end point of the control request being handled on this thread.</summary>
        public IPEndPoint GetCaller()
        {
            return _caller;
        }

        /// <summary>The local end point that received the control request being handled.</summary>
        public IPEndPoint GetReceiver()
        {
            return _receiver;
        }

        private object Call(MethodInfo method, object[] values)
        {
            try
            {
                return method.Invoke(_instance, values);
            }
            catch (TargetInvocationException exc)
            {
                throw exc.InnerException;
            }
        }

        internal static string DataTypeName(Type type)
        {
            if (type == typeof(uint)) return "ui4";
            if (type == typeof(int)) return "i4";
            if (type == typeof(ushort)) return "ui2";
            if (type == typeof(short)) return "i2";
            if (type == typeof(byte)) return "ui1";
            if (type == typeof(sbyte)) return "i1";
            if (type == typeof(bool)) return "boolean";
            if (type == typeof(double)) return "r8";
            if (type == typeof(float)) return "r4";
            if (type == typeof(DateTime)) return "dateTime";
            if (type == typeof(Uri)) return "uri";
            if (type == typeof(byte[])) return "bin.base64";
            return "string";
        }

        private UPnPStateVariable RelatedStateVariable(string actionName, string argumentName)
        {
            return _stateVariables.FirstOrDefault(sv => sv.IsAssociatedWith(actionName, argumentName));
        }

        internal string ScpdXml()
        {
            XNamespace ns = "urn:schemas-upnp-org:service-1-0";
            XElement actionList = new XElement(ns + "actionList");
            foreach (UPnPAction action in Actions)
            {
                XElement args = new XElement(ns + "argumentList");
                foreach (UPnPArgument arg in action.ArgumentList)
                {
                    UPnPStateVariable related = RelatedStateVariable(action.Name, arg.Name);
                    args.Add(new XElement(ns + "argument",
                        new XElement(ns + "name", arg.Name),
                        new XElement(ns + "direction", arg.Direction),
                        new XElement(ns + "relatedStateVariable", related != null ? related.Name : "A_ARG_TYPE_" + arg.Name)));
                }
                actionList.Add(new XElement(ns + "action", new XElement(ns + "name", action.Name), args));
            }
            XElement scpd = new XElement(ns + "scpd",
                new XElement(ns + "specVersion", new XElement(ns + "major", "1"), new XElement(ns + "minor", "0")),
                actionList,
                new XElement(ns + "serviceStateTable", _stateVariables.Select(sv => sv.ToScpd(ns))));
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + scpd.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Handles one SOAP control request: the action named in the body, its in arguments.</summary>
        internal HttpReply HandleControl(HttpRequest request)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(request.Body);
                XmlElement body = doc.DocumentElement == null ? null
                    : doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Body");
                XmlElement call = body == null ? null : body.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                UPnPAction action = call == null ? null : GetAction(call.LocalName);
                if (action == null) return Fault(401, "Invalid Action");

                ParameterInfo[] parameters = action.Method.GetParameters();
                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].ParameterType.IsByRef) continue;
                    XmlElement given = call.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == parameters[i].Name);
                    if (given == null) return Fault(402, "Invalid Args");
                    try { values[i] = FromText(given.InnerText, parameters[i].ParameterType); }
                    catch (FormatException) { return Fault(402, "Invalid Args"); }
                    catch (OverflowException) { return Fault(402, "Invalid Args"); }
                }

                _caller = request.Remote;
                _receiver = request.Local;
                try { Call(action.Method, values); }
                finally { _caller = null; _receiver = null; }

                XNamespace u = ServiceURN;
                XElement response = new XElement(u + (action.Name + "Response"), new XAttribute(XNamespace.Xmlns + "u", ServiceURN));
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].ParameterType.IsByRef) response.Add(new XElement(parameters[i].Name, ToText(values[i])));
                }
                return HttpReply.Xml(200, "OK", Envelope(response));
            }
            catch (XmlException)
            {
                return Fault(402, "Invalid Args");
            }
            catch (UPnPCustomException exc)
            {
                return Fault(exc.ErrorCode, exc.ErrorDescription);
            }
            catch (Exception exc)
            {
                return Fault(501, "Action Failed: " + exc.Message);
            }
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("yes", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(Uri)) return new Uri(text);
            if (type == typeof(byte[])) return Convert.FromBase64String(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string ToText(object value)
        {
            if (value == null) return string.Empty;
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is byte[]) return Convert.ToBase64String((byte[])value);
            if (value is DateTime) return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            IFormattable formattable = value as IFormattable;
            return formattable != null && !(value is Enum) ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private static string Envelope(XElement content)
        {
            XNamespace s = SoapEnvelope;
            XElement envelope = new XElement(s + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", SoapEnvelope),
                new XAttribute(s + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"),
                new XElement(s + "Body", content));
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting);
        }

        private static HttpReply Fault(int errorCode, string description)
        {
            XNamespace s = SoapEnvelope;
            XNamespace c = "urn:schemas-upnp-org:control-1-0";
            XElement fault = new XElement(s + "Fault",
                new XElement("faultcode", "s:Client"),
                new XElement("faultstring", "UPnPError"),
                new XElement("detail", new XElement(c + "UPnPError",
                    new XElement(c + "errorCode", errorCode),
                    new XElement(c + "errorDescription", description))));
            return HttpReply.Xml(500, "Internal Server Error", Envelope(fault));
        }
    }
}
