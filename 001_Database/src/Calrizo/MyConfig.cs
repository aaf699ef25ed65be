using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Calrizo
{
    /// <summary>
    /// The program's own settings file, MyConfig.xml beside the program. Section "Paths" holds the
    /// sqlite3 folder, the command shell and the sqlite3 batch that build a new database's schema.
    /// </summary>
    public static class MyConfig
    {
        public static Config config = new Config(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MyConfig.xml"));

        /// <summary>
        /// Working folder of the schema scripts, where the sqlite3 program lives.
        /// </summary>
        public static string sqlite3Dir
        {
            get { return config.configHandler.Get("Paths", "sqlite3Dir") ?? AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// The command shell that runs the batch; "cmd" is looked up on PATH.
        /// </summary>
        public static string Path_cmd
        {
            get { return config.configHandler.Get("Paths", "cmd") ?? "cmd"; }
        }

        public static string Path_sqlite3_exe_batPath
        {
            get { return config.configHandler.Get("Paths", "sqlite3_exe_bat") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DB", "sqlite3_exe.bat"); }
        }
    }

    public class Config
    {
        public ConfigHandler configHandler;

        /// <summary>
        /// The code location that last used the configuration.
        /// </summary>
        public string location;

        public Config(string path)
        {
            configHandler = new ConfigHandler(path);
        }

        public bool setlocation(string location)
        {
            this.location = location;
            return true;
        }
    }

    /// <summary>
    /// Values by section and key, kept in an XML file: &lt;config&gt;&lt;section name=".."&gt;&lt;key
    /// name=".."&gt;value&lt;/key&gt;... Every Set writes the file.
    /// </summary>
    public class ConfigHandler
    {
        private readonly string path;

        private readonly object locker = new object();

        public ConfigHandler(string path)
        {
            this.path = path;
        }

        private XDocument Load()
        {
            return File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("config"));
        }

        private static XElement Find(XElement parent, string tag, string name)
        {
            return parent?.Elements(tag).FirstOrDefault(e => (string)e.Attribute("name") == name);
        }

        public bool ContainsSection(string section)
        {
            lock (locker) return Find(Load().Root, "section", section) != null;
        }

        public bool ContainsKey(string section, string key)
        {
            lock (locker) return Find(Find(Load().Root, "section", section), "key", key) != null;
        }

        /// <summary>
        /// Null when the section or key is missing.
        /// </summary>
        public string Get(string section, string key)
        {
            lock (locker) return (string)Find(Find(Load().Root, "section", section), "key", key);
        }

        public void Set(string section, string key, string value)
        {
            lock (locker)
            {
                XDocument doc = Load();
                XElement sec = Find(doc.Root, "section", section);
                if (sec == null)
                {
                    doc.Root.Add(sec = new XElement("section", new XAttribute("name", section)));
                }
                XElement k = Find(sec, "key", key);
                if (k == null)
                {
                    sec.Add(k = new XElement("key", new XAttribute("name", key)));
                }
                k.Value = value ?? "";
                doc.Save(path);
            }
        }
    }
}
