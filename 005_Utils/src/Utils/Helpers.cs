namespace Utils
{
    #region Usings

    using System;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Configuration;
    using System.Management;
    using System.Windows;
    using System.Xml;
    using Utils.Properties;

    #endregion

    #region Settings - Config file

    /// <summary>
    /// Settings in the TorbenixUtils like webserver port, webroot etc.
    /// 
    /// This files uses the .Net deprecated App.Config feature. But there seems to be no real alternative for winforms etc.
    /// </summary>
    internal class SettingsSection : System.Configuration.ConfigurationSection
    {
        /// <summary>
        /// The root node of the XML settings file (see Xml.GetSection).
        /// </summary>
        internal XmlNode Root;

        /// <summary>
        /// The root folder to use (the main for the SharpTinyWebServer).
        /// </summary>
        [ConfigurationProperty("WebserverRoot", DefaultValue = "")]
        public string WebserverRoot
        {
            get
            {
                return ((string)this["WebserverRoot"]);
            }
            set
            {
                this["WebserverRoot"] = value;
            }
        }

        /// <summary>
        /// The port to use (normally 80).
        /// </summary>
        [ConfigurationProperty("WebserverPort", DefaultValue = 81)]
        public int WebserverPort
        {
            get
            {
                return ((int)this["WebserverPort"]);
            }
            set
            {
                this["WebserverPort"] = value;
            }
        }

        /// <summary>
        /// The folder or path to the database file to use.
        /// </summary>
        [ConfigurationProperty("DatabasePath", DefaultValue = "")]
        public string DatabasePath
        {
            get
            {
                return ((string)this["DatabasePath"]);
            }

            set
            {
                this["DatabasePath"] = value;
            }
        }

        /// <summary>
        /// The folder or path to the backup folder to use.
        /// </summary>
        [ConfigurationProperty("BackupPath", DefaultValue = "")]
        public string BackupPath
        {
            get
            {
                return ((string)this["BackupPath"]);
            }

            set
            {
                this["BackupPath"] = value;
            }
        }

        /// <summary>
        /// If true, then the message box will be shown when the web server starts for each browser (turn it off in the settings GUI).
        /// </summary>
        [ConfigurationProperty("ShowMsgWebServerActive", DefaultValue = true)]
        public bool ShowMsgWebServerActive
        {
            get
            {
                return ((bool)this["ShowMsgWebServerActive"]);
            }

            set
            {
                this["ShowMsgWebServerActive"] = value;
            }
        }

        /// <summary>
        /// If true, then the legal popup will be shown at starting the HSTV server.
        /// </summary>
        [ConfigurationProperty("ShowLegal", DefaultValue = true)]
        public bool ShowLegal
        {
            get
            {
                return ((bool)this["ShowLegal"]);
            }

            set
            {
                this["ShowLegal"] = value;
            }
        }

        /// <summary>
        /// If true, then the import optimization info will be shown.
        /// </summary>
        [ConfigurationProperty("ShowImportOptimizationInfo", DefaultValue = true)]
        public bool ShowImportOptimizationInfo
        {
            get
            {
                return ((bool)this["ShowImportOptimizationInfo"]);
            }

            set
            {
                this["ShowImportOptimizationInfo"] = value;
            }
        }

        #region Read only settings

        /// <summary>
        /// Product name of the application.
        /// </summary>
        public static String ProductName
        {
            get
            {
                // Version.Parse throws on a VersionString that is not in "major.minor" form, so a
                // malformed stored value makes this property fail.
                Version ver = Version.Parse(Settings.Default.VersionString);
                // An even minor number marks a final release and an odd one a beta, e.g. "1.00"
                // gives "Tiny Server Final" and "1.01" gives "Tiny Server Beta".
                String name = (ver.Minor % 2 == 0) ? "Final" : "Beta";
                return "Tiny Server " + name;
            }
        }

        /// <summary>
        /// Relativer Pfad zum ImageFolder im HSTV, in dem die generierten Bilder liegen.
        /// </summary>
        [ConfigurationProperty("ImageFolder", DefaultValue = "")]
        public string ImageFolder
        {
            get
            {
                return ((string)this["ImageFolder"]);
            }
            set
            {
                this["ImageFolder"] = value;
            }
        }

        /// <summary>
        /// Relativer Pfad zum DataFolder im HSTV, in dem die generierten Daten liegen.
        /// </summary>
        [ConfigurationProperty("DataFolder", DefaultValue = "")]
        public string DataFolder
        {
            get
            {
                // The stored "DataFolder" value is ignored here; the folder is always taken from
                // TorbenixToolset, and the property has no setter.
                return (TorbenixToolset.Instance.GetMainDataFolder());
            }
        }

        /// <summary>
        /// Relativer Pfad zum DocumentsFolder im HSTV, in dem die generierten Benutzer-Daten und Einstellungen liegen.
        /// </summary>
        [ConfigurationProperty("DocumentsFolder", DefaultValue = "")]
        public string DocumentsFolder
        {
            get
            {
                // Like DataFolder, the configured value is never read; the path always comes from
                // TorbenixToolset.
                return TorbenixToolset.Instance.GetMyDocumentsFolder();
            }
        }
        #endregion

        /// <summary>
        /// The port to use for MagicPakets (normally 55123).
        /// </summary>
        [ConfigurationProperty("MagicPaketPort", DefaultValue = 55123)]
        public int MagicPaketPort
        {
            get
            {
                return ((int)this["MagicPaketPort"]);
            }
            set
            {
                this["MagicPaketPort"] = value;
            }
        }

        /// <summary>
        /// The percentage value of watchtime from which the recordings will
        /// be resetted to non-watched.
        /// </summary>
        [ConfigurationProperty("WatchTimeResetAtPercent", DefaultValue = 0.9F)]
        public float WatchTimeResetAtPercent
        {
            get
            {
                // The cast requires the stored value to be a float; the default 0.9F means 90
                // percent of the watch time.
                return ((float)this["WatchTimeResetAtPercent"]);
            }
            set
            {
                this["WatchTimeResetAtPercent"] = value;
            }
        }

        /// <summary>
        /// The level of network operation timeout (the number of seconds multiplied by 5.
        /// Default type is "int" = 0.
        /// </summary>
        [ConfigurationProperty("NetworkTimeoutLevel", DefaultValue = 0)]
        public int NetworkTimeoutLevel
        {
            get
            {
                // Per the property description the level is multiplied by 5 to get seconds, e.g.
                // level 2 gives 10 seconds; the default 0 is level zero.
                return ((int)this["NetworkTimeoutLevel"]);
            }
            set
            {
                this["NetworkTimeoutLevel"] = value;
            }
        }

        /// <summary>
        /// The boot time work will be done is enabled ("true") or not (default: "false").
        /// </summary>
        [ConfigurationProperty("BootTimeEnabled", DefaultValue = false)]
        public bool BootTimeEnabled
        {
            get
            {
                return ((bool)this["BootTimeEnabled"]);
            }
            set
            {
                this["BootTimeEnabled"] = value;
            }
        }

        /// <summary>
        /// The cacheing usage is enabled ("true") or not (default: "true").
        /// </summary>
        [ConfigurationProperty("UseCacheing", DefaultValue = true)]
        public bool UseCacheing
        {
            get
            {
                return ((bool)this["UseCacheing"]);
            }
            set
            {
                this["UseCacheing"] = value;
            }
        }

        /// <summary>
        /// Testmode is enabled ("true") or not (default: "false").
        /// </summary>
        [ConfigurationProperty("InTestMode", DefaultValue = false)]
        public bool InTestMode
        {
            get
            {
                return ((bool)this["InTestMode"]);
            }
            set
            {
                this["InTestMode"] = value;
            }
        }

        /// <summary>
        /// Only used for test mode: If set to "true", then the TinyServer restores the live data.
        /// </summary>
        [ConfigurationProperty("ResetLiveData", DefaultValue = false)]
        public bool ResetLiveData
        {
            get
            {
                return ((bool)this["ResetLiveData"]);
            }
            set
            {
                this["ResetLiveData"] = value;
            }
        }

        /// <summary>
        /// The link to the khtml language list file.
        /// </summary>
        [ConfigurationProperty("LanguageListLink", DefaultValue = "http://www.torbenix-vendor.example/HS/downloads/_TorbenixProvider3/Lang/_langList.txt")]
        public string LanguageListLink
        {
            get
            {
                return ((string)this["LanguageListLink"]);
            }
            set
            {
                this["LanguageListLink"] = value;
            }
        }

        /// <summary>
        /// The language of the GUI (for instance "en" or "de").
        /// </summary>
        [ConfigurationProperty("LanguageGui", DefaultValue = "")]
        public string LanguageGui
        {
            get
            {
                return ((string)this["LanguageGui"]);
            }
            set
            {
                this["LanguageGui"] = value;
            }
        }

        /// <summary>
        /// The language of TMDb infos (for instance "en" or "de").
        /// </summary>
        [ConfigurationProperty("LanguageTmdb", DefaultValue = "de")]
        public string LanguageTmdb
        {
            get
            {
                return ((string)this["LanguageTmdb"]);
            }
            set
            {
                this["LanguageTmdb"] = value;
            }
        }

        /// <summary>
        /// The language version of the GUI (for instance "1.23").
        /// </summary>
        [ConfigurationProperty("LanguageGuiVersion", DefaultValue = "")]
        public string LanguageGuiVersion
        {
            get
            {
                return ((string)this["LanguageGuiVersion"]);
            }
            set
            {
                this["LanguageGuiVersion"] = value;
            }
        }

        /// <summary>
        /// The language folder (where to put the khtml files).
        /// </summary>
        [ConfigurationProperty("LanguageFolder")]
        public string LanguageFolder
        {
            get
            {
                return (string)this["LanguageFolder"];
            }
            set
            {
                this["LanguageFolder"] = value;
            }
        }

        /// <summary>
        /// True, if the compression is allowed, otherwise false.
        /// </summary>
        [ConfigurationProperty("UseCompression", DefaultValue = true)]
        public bool UseCompression
        {
            get
            {
                return (bool)this["UseCompression"];
            }
            set
            {
                this["UseCompression"] = value;
            }
        }

        /// <summary>
        /// Type of compression to use (deflate, gzip, none). 
        /// Normally each browser supports deflate, without deflate, they support nothing.
        /// </summary>
        [ConfigurationProperty("UseCompressionType", DefaultValue = "deflate")]
        public string UseCompressionType
        {
            get
            {
                return (string)this["UseCompressionType"];
            }
            set
            {
                this["UseCompressionType"] = value;
            }
        }

        /// <summary>
        /// Uhrzeit im Format 03h, 03h15 oder 03h15m13s zum L&ouml;schen von &auml;lteren Aufnahmen.
        /// </summary>
        [ConfigurationProperty("BootTime")]
        public TimeSpan BootTime
        {
            get
            {
                // No default is declared, so the value of an unset BootTime depends on how the
                // configuration system fills a missing TimeSpan.
                return (TimeSpan)this["BootTime"];
            }
            set
            {
                this["BootTime"] = value;
            }
        }

        /// <summary>
        /// Flag, ob Hinweis zum Importvorgang weiter angezeigt werden soll (nein wenn true).
        /// </summary>
        [ConfigurationProperty("ImportInfoDontShowAgain", DefaultValue = false)]
        public Boolean ImportInfoDontShowAgain
        {
            get
            {
                return (bool)this["ImportInfoDontShowAgain"];
            }
            set
            {
                this["ImportInfoDontShowAgain"] = value;
            }
        }

        /// <summary>
        /// Flag, ob Hinweis zum ISO-Mounter weiter angezeigt werden soll (nein wenn true).
        /// </summary>
        [ConfigurationProperty("IsoInfoDontShowAgain", DefaultValue = false)]
        public Boolean IsoInfoDontShowAgain
        {
            get
            {
                return (bool)this["IsoInfoDontShowAgain"];
            }
            set
            {
                this["IsoInfoDontShowAgain"] = value;
            }
        }

        /// <summary>
        /// Flag, ob nach dem Hinzufügen einer neuen Inbox zum HSTV gefragt werden soll, ob der Import gestartet oder verschoben werden soll.
        /// </summary>
        [ConfigurationProperty("RequestScanImportFolderOnAdd", DefaultValue = true)]
        public Boolean RequestScanImportFolderOnAdd
        {
            get
            {
                return (bool)this["RequestScanImportFolderOnAdd"];
            }
            set
            {
                this["RequestScanImportFolderOnAdd"] = value;
            }
        }

        /// <summary>
        /// Folder for temporary files.
        /// </summary>
        [ConfigurationProperty("TemporaryFolder")]
        public String TemporaryFolder
        {
            get
            {
                return (String)this["TemporaryFolder"];
            }
            set
            {
                this["TemporaryFolder"] = value;
            }
        }

        /// <summary>
        /// Folder to contain all logfiles.
        /// </summary>
        [ConfigurationProperty("LogfilesFolder")]
        public String LogfilesFolder
        {
            get
            {
                return (String)this["LogfilesFolder"];
            }
            set
            {
                this["LogfilesFolder"] = value;
            }
        }

        /// <summary>
        /// Name of the archive folder.
        /// </summary>
        [ConfigurationProperty("ArchiveFolder")]
        public String ArchiveFolder
        {
            get
            {
                return (String)this["ArchiveFolder"];
            }
            set
            {
                this["ArchiveFolder"] = value;
            }
        }

        /// <summary>
        /// The last folder to store a snapshot screenshot.
        /// </summary>
        [ConfigurationProperty("LastScreenshotFolder")]
        public String LastScreenshotFolder
        {
            get
            {
                return (String)this["LastScreenshotFolder"];
            }
            set
            {
                this["LastScreenshotFolder"] = value;
            }
        }

        /// <summary>
        /// How many times was TinyServer started since last update. This value will be used for smooth updating
        /// a new version.
        /// </summary>
        [ConfigurationProperty("StartsSinceLastUpdate", DefaultValue = 0L)]
        public Int64 StartsSinceLastUpdate
        {
            get
            {
                // The default is written as 0L so the stored type matches the Int64 cast; a plain
                // 0 would be boxed as int and this cast would throw.
                return (Int64)this["StartsSinceLastUpdate"];
            }
            set
            {
                this["StartsSinceLastUpdate"] = value;
            }
        }

        /// <summary>
        /// Hostnames as a list of strings seperated by ";" for which the
        /// Upnp media server will start HSMU and not the standard Upnp player.
        /// The string "$MySystem" will be replaced with the current system and is
        /// default. Thus this system will use HSMU.
        /// Empty string will result in using the local Upnp player.
        /// </summary>
        [ConfigurationProperty("UpnpPlayerHsBlacklist")]
        public String UpnpPlayerHsBlacklist
        {
            get
            {
                // Entries are separated by ";" and "$MySystem" stands for the current host; an
                // empty string selects the local Upnp player.
                return (string)this["UpnpPlayerHsBlacklist"];
            }
            set
            {
                this["UpnpPlayerHsBlacklist"] = value;
            }
        }

        /// <summary>
        /// If set to true, then HSMU is called in PROMOTED state, thus with testMode=true !!!
        /// </summary>
        [ConfigurationProperty("UpnpPlayerIsPromoted", DefaultValue = false)]
        public bool UpnpPlayerIsPromoted
        {
            get
            {
                return (bool)this["UpnpPlayerIsPromoted"];
            }
            set
            {
                this["UpnpPlayerIsPromoted"] = value;
            }
        }

        /// <summary>
        /// The voting version completed by the user.
        /// </summary>
        [ConfigurationProperty("VotingVersionCompleted", DefaultValue = 0)]
        public int VotingVersionCompleted
        {
            get
            {
                return (int)this["VotingVersionCompleted"];
            }
            set
            {
                this["VotingVersionCompleted"] = value;
            }
        }

        /// <summary>
        /// The encoded version of the TinyServer (value of TinyServer.Version).
        /// </summary>
        [ConfigurationProperty("VersionString", DefaultValue = "1.00")]
        public String VersionString
        {
            get
            {
                return (String)this["VersionString"];
            }
            set
            {
                this["VersionString"] = value;
            }
        }

        /// <summary>
        /// The level of logging to use.
        /// </summary>
        [ConfigurationProperty("LogLevel", DefaultValue = Log.Level.Info)]
        public Log.Level LogLevel
        {
            get
            {
                // The default must be a Log.Level value so the unboxing cast here matches the
                // stored type.
                return (Log.Level)this["LogLevel"];
            }
            set
            {
                this["LogLevel"] = value;
            }
        }

        /// <summary>
        /// The server to use for HS-Online (e.g. voting).
        /// </summary>
        [ConfigurationProperty("BaseUrl", DefaultValue = "http://www.torbenix-vendor.example/HS/prog/")]
        public string BaseUrl
        {
            get
            {
                // Read-only here; the server address can only be changed in the configuration
                // file.
                return ((string)this["BaseUrl"]);
            }
        }

        /// <summary>
        /// The url to use for MediaInfo.php (relative to BaseUrl).
        /// </summary>
        [ConfigurationProperty("MediaInfoUrl", DefaultValue = "mediaInfo/v05/MediaInfo.php")]
        public string MediaInfoUrl
        {
            get
            {
                // Relative to BaseUrl, so it has to be combined with BaseUrl before use.
                return ((string)this["MediaInfoUrl"]);
            }
        }

        /// <summary>
        /// The url to use to support.php (relative to BaseUrl).
        /// </summary>
        [ConfigurationProperty("SupportUrl", DefaultValue = "support/v05/Support.php")]
        public string SupportUrl
        {
            get
            {
                // Relative to BaseUrl, like MediaInfoUrl.
                return ((string)this["SupportUrl"]);
            }
        }

        #region Internet parameters

        /// <summary>
        /// The timeout in ms to use for internet requests.
        /// </summary>
        [ConfigurationProperty("InternetTimeout", DefaultValue = 30000)]
        public int InternetTimeout
        {
            get
            {
                // Given in milliseconds; the default 30000 means 30 seconds.
                return ((int)this["InternetTimeout"]);
            }
            set
            {
                this["InternetTimeout"] = value;
            }
        }

        /// <summary>
        /// True, if a proxy should be used.
        /// </summary>
        [ConfigurationProperty("ProxyUse", DefaultValue = false)]
        public bool ProxyUse
        {
            get
            {
                return ((bool)this["ProxyUse"]);
            }
            set
            {
                this["ProxyUse"] = value;
            }
        }

        /// <summary>
        /// The proxy address to use.
        /// </summary>
        [ConfigurationProperty("ProxyUrl", DefaultValue = "")]
        public string ProxyUrl
        {
            get
            {
                return ((string)this["ProxyUrl"]);
            }
            set
            {
                this["ProxyUrl"] = value;
            }
        }

        /// <summary>
        /// The proxy port to to use.
        /// </summary>
        [ConfigurationProperty("ProxyPort", DefaultValue = 80)]
        public int ProxyPort
        {
            get
            {
                return ((int)this["ProxyPort"]);
            }
            set
            {
                this["ProxyPort"] = value;
            }
        }

        /// <summary>
        /// The proxy user to to use.
        /// </summary>
        [ConfigurationProperty("ProxyUser", DefaultValue = "")]
        public string ProxyUser
        {
            get
            {
                return ((string)this["ProxyUser"]);
            }
            set
            {
                this["ProxyUser"] = value;
            }
        }

        /// <summary>
        /// The proxy password to use.
        /// </summary>
        [ConfigurationProperty("ProxyPw", DefaultValue = "")]
        public string ProxyPw
        {
            get
            {
                return ((string)this["ProxyPw"]);
            }
            set
            {
                this["ProxyPw"] = value;
            }
        }

        /// <summary>
        /// For generating values for Internet requests (NOT TO USE :-)
        /// </summary>
        [ConfigurationProperty("UsePing", DefaultValue = "True")]
        public bool UsePing
        {
            get
            {
                // The default is the string "True", not a bool, so it relies on the configuration
                // system converting the text before this cast.
                return ((bool)this["UsePing"]);
            }
            set
            {
                this["UsePing"] = value;
            }
        }

        #endregion
    }

    #endregion

    #region Timing

    /// <summary>
    /// This class can be used to provide a code section tracing to the logfile.
    /// It simply offers
    /// the Dispose method which outputs the time difference from instantiation to itself.
    /// 
    /// Usage: use as "using" block in your code and call "Dispose" at the end of your block.
    /// </summary>
    public class TimeTracer : IDisposable
    {
        #region c'tors
        /// <summary>
        /// c'tor.
        /// </summary>
        /// <param name="text">The text identification of the block or section to measure.</param>
        public TimeTracer(String text = "")
        {
            // DateTime.Now is local wall clock time, so a clock or daylight saving change inside
            // the block shifts the measured duration.
            start = DateTime.Now;
            this.text = text;
        }
        #endregion
        #region Private data
        private DateTime start;
        private String text;
        #endregion
        #region Public methods
        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            // Each call to Dispose measures from construction again and writes one more log line;
            // it does not reset the start time.
            var diff = DateTime.Now.Subtract(start);
            // Days are folded into the hour field so runs over 24 hours stay readable, e.g. 1 day
            // 2 h 3 min 4.005 s gives "0026:03:04.005".
            var val = String.Format("{0:0000}:{1:00}:{2:00}.{3:000}", diff.Days * 24 + diff.Hours, diff.Minutes, diff.Seconds, diff.Milliseconds);
            Log.Information("Block/Section '" + text + "' measured to " + val);
        }
        #endregion
    }

    #endregion
}
