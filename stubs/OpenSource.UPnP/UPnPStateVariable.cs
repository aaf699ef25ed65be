// Stand-in for the OpenSource.UPnP device stack (outside code, not served by a registry): the state
// variables of a service. They hold a typed value, tell OnModified of each change, name the action
// arguments they are associated with, and describe themselves in the service description (SCPD).
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace OpenSource.UPnP
{
    public class UPnPStateVariable
    {
        public delegate void ModifiedHandler(UPnPStateVariable sender, object NewValue);
        public event ModifiedHandler OnModified;

        internal readonly List<KeyValuePair<string, string>> Associations = new List<KeyValuePair<string, string>>();
        private object _value;

        public UPnPStateVariable(string name, Type type, bool sendEvents)
        {
            Name = name;
            ValueType = type;
            SendEvent = sendEvents;
            _value = type == typeof(string) ? string.Empty : (type.IsValueType ? Activator.CreateInstance(type) : null);
        }

        public string Name { get; private set; }
        public Type ValueType { get; private set; }
        public bool SendEvent { get; private set; }
        public string[] AllowedStringValues { get; set; }

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                ModifiedHandler handler = OnModified;
                if (handler != null) handler(this, value);
            }
        }

        public void AddAssociation(string actionName, string argumentName)
        {
            Associations.Add(new KeyValuePair<string, string>(actionName, argumentName));
        }

        internal bool IsAssociatedWith(string actionName, string argumentName)
        {
            return Associations.Contains(new KeyValuePair<string, string>(actionName, argumentName));
        }

        internal XElement ToScpd(XNamespace ns)
        {
            XElement sv = new XElement(ns + "stateVariable", new XAttribute("sendEvents", SendEvent ? "yes" : "no"),
                new XElement(ns + "name", Name),
                new XElement(ns + "dataType", UPnPService.DataTypeName(ValueType)));
            if (AllowedStringValues != null)
            {
                XElement list = new XElement(ns + "allowedValueList");
                foreach (string allowed in AllowedStringValues) list.Add(new XElement(ns + "allowedValue", allowed));
                sv.Add(list);
            }
            return sv;
        }
    }

    /// <summary>
    /// A state variable whose events may be moderated; the accumulator and the period are kept for
    /// their callers (this stand-in sends no events).
    /// </summary>
    public class UPnPModeratedStateVariable : UPnPStateVariable
    {
        public interface IAccumulator
        {
        }

        public UPnPModeratedStateVariable(string name, Type type, bool sendEvents) : base(name, type, sendEvents)
        {
        }

        public IAccumulator Accumulator { get; set; }
        public double ModerationPeriod { get; set; }
    }
}
