/*
 * Keeps program settings in one Settings.xml file under Preferences.DataFolder.
 * GetSection(SettingsSection) creates the file when it is missing, loads it and hands its root
 * element to the section. The public methods take that root plus a section, given as a node or as
 * a path that SelectSingleNode resolves under the root. Getters read one attribute and parse it,
 * and fall back to the caller's default when the section, the attribute or a parsable value is
 * missing. Setters create the section when needed, set the attribute and write the whole document
 * back at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Utils
{
    /// <summary>
    /// Values in the XML settings file: each section is a child element of the root, each value an
    /// attribute of its section. Every change is saved to the file at once.
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// Loads the settings file (created empty when missing) into the section's Root.
        /// </summary>
        internal static SettingsSection GetSection(SettingsSection section)
        {
            var file = Path.Combine(Preferences.DataFolder, "Settings.xml");
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(Preferences.DataFolder);
                // A bare root element is enough for Load to succeed on first run; sections are
                // added under it later.
                File.WriteAllText(file, "<Settings />");
            }
            var doc = new XmlDocument();
            // Each call reads the file into a new XmlDocument, so the returned root reflects the
            // file as it is at this moment.
            doc.Load(file);
            section.Root = doc.DocumentElement;
            return section;
        }

        private static void Save(XmlNode root)
        {
            // The target path comes from the document's BaseURI, which Load sets to the file's
            // URI; LocalPath turns that URI back into a file system path. This means the root must
            // belong to a document loaded from a file, as GetSection(SettingsSection) does.
            root.OwnerDocument.Save(new Uri(root.OwnerDocument.BaseURI).LocalPath);
        }

        /// <summary>
        /// The section's node; created when missing.
        /// </summary>
        public static XmlNode GetSection(XmlNode root, string section)
        {
            // The section string is an XPath relative to root, so a plain name matches the first
            // child element of that name.
            var node = root.SelectSingleNode(section);
            if (node == null)
                node = root.AppendChild(root.OwnerDocument.CreateElement(section));
            return node;
        }

        public static List<XmlNode> GetSectionNodes(XmlNode root, string section)
        {
            var nodes = new List<XmlNode>();
            // The list takes every child node of the first match, including text or comment nodes.
            // It is empty when the section is absent, and the file is not touched.
            var node = root.SelectSingleNode(section);
            if (node != null)
                foreach (XmlNode child in node.ChildNodes)
                    nodes.Add(child);
            return nodes;
        }

        public static XmlNode CreateSection(XmlNode root, XmlNode parent, string name)
        {
            // Root serves only for its document and for saving; the parent can be any node of that
            // same document.
            var node = parent.AppendChild(root.OwnerDocument.CreateElement(name));
            Save(root);
            return node;
        }

        public static void CreateValue(XmlNode root, XmlNode node, string key, string value)
        {
            ((XmlElement)node).SetAttribute(key, value);
            Save(root);
        }

        public static void DeleteSection(XmlNode root, XmlNode node)
        {
            node.ParentNode.RemoveChild(node);
            Save(root);
        }

        /// <summary>
        /// Removes every node of the section.
        /// </summary>
        public static void ForceDeleteSection(XmlNode root, string section)
        {
            // SelectNodes returns every match, and RemoveChild on root only accepts direct
            // children of root, which holds for a plain element name. The file is saved even when
            // nothing matched.
            foreach (XmlNode node in root.SelectNodes(section))
                root.RemoveChild(node);
            Save(root);
        }

        private static string GetValue(XmlNode node, string key)
        {
            // A null node or a missing attribute both give null, so callers can fall back with ??.
            // An attribute that is present but empty gives "" instead.
            var attribute = node?.Attributes?[key];
            return attribute?.Value;
        }

        public static string GetStringValue(XmlNode root, string section, string key, string defaultValue)
        {
            return GetValue(root.SelectSingleNode(section), key) ?? defaultValue;
        }

        public static void SetStringValue(XmlNode root, string section, string key, string value)
        {
            // Going through GetSection means the first set of a value in a new section also
            // creates that section, and CreateValue then saves both.
            CreateValue(root, GetSection(root, section), key, value);
        }

        public static bool GetBoolValue(XmlNode root, string section, string key, bool defaultValue)
        {
            bool value;
            // bool.TryParse accepts "True" or "false" in any case; SetBoolValue writes the
            // "True"/"False" form it reads back.
            return bool.TryParse(GetStringValue(root, section, key, null), out value) ? value : defaultValue;
        }

        public static void SetBoolValue(XmlNode root, string section, string key, bool value)
        {
            SetStringValue(root, section, key, value.ToString());
        }

        public static int GetIntValue(XmlNode root, string section, string key, int defaultValue)
        {
            return GetIntValue(root, root.SelectSingleNode(section), key, defaultValue);
        }

        public static int GetIntValue(XmlNode root, XmlNode node, string key, int defaultValue)
        {
            int value;
            // Invariant culture with NumberStyles.Integer allows a sign and surrounding blanks.
            // "1.5" or a number beyond int range gives the default.
            return int.TryParse(GetValue(node, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void SetIntValue(XmlNode root, string section, string key, int value)
        {
            SetIntValue(root, GetSection(root, section), key, value);
        }

        public static void SetIntValue(XmlNode root, string section, string key, long value)
        {
            // The value is stored after a cast to int, so only values inside the int range keep
            // their number.
            SetIntValue(root, section, key, (int)value);
        }

        public static void SetIntValue(XmlNode root, XmlNode node, string key, int value)
        {
            CreateValue(root, node, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static float GetFloatValue(XmlNode root, string section, string key, float defaultValue)
        {
            float value;
            // Parsing with the invariant culture reads "1.5" whatever the machine's decimal
            // separator. SetFloatValue writes with the same culture, so the value round-trips
            // across cultures.
            return float.TryParse(GetStringValue(root, section, key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void SetFloatValue(XmlNode root, string section, string key, float value)
        {
            SetStringValue(root, section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static TimeSpan GetTimeSpanValue(XmlNode root, string section, string key, TimeSpan defaultValue)
        {
            TimeSpan value;
            return TimeSpan.TryParse(GetStringValue(root, section, key, null), CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void SetTimeSpanValue(XmlNode root, string section, string key, TimeSpan value)
        {
            // TimeSpan.ToString() writes the invariant form, such as "01:30:00", which the
            // invariant TryParse above reads back.
            SetStringValue(root, section, key, value.ToString());
        }

        /// <summary>
        /// A relative path is taken from the program's data folder when relativeToDataFolder is set.
        /// </summary>
        public static string GetFolderPath(XmlNode root, string section, string key, string defaultValue, bool relativeToDataFolder = false)
        {
            var path = GetStringValue(root, section, key, defaultValue);
            // An empty path stays empty, and rooted paths are kept. A relative "Logs" becomes
            // "Logs" inside Preferences.DataFolder.
            if (relativeToDataFolder && path != "" && !Path.IsPathRooted(path))
                path = Path.Combine(Preferences.DataFolder, path);
            return path;
        }

        public static string GetEncryptedStringValue(XmlNode root, string section, string key, string defaultValue)
        {
            var value = GetStringValue(root, section, key, null);
            // A missing or empty stored value gives the default without calling Decrypt.
            return string.IsNullOrEmpty(value) ? defaultValue : Crypto.Decrypt(value);
        }

        public static void SetEncryptedStringValue(XmlNode root, string section, string key, string value)
        {
            // Only the encrypted form reaches the file; GetEncryptedStringValue reverses it.
            SetStringValue(root, section, key, Crypto.Encrypt(value));
        }
    }
}
