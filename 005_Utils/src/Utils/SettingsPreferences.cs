/*
 * Exposes the program's "Settings" configuration as typed properties, and most of them read or
 * write one value in the XML section held in Section. Values are grouped under section names such
 * as Preferences, Mail, LiveStats, CommandLineOptions and ServiceUrls, and a getter falls back to
 * a fixed default when nothing is stored. The constructor fetches that section once and gives the
 * same reference to the nested ServiceUrls object, so both work on one document. Setters go
 * through the Xml Set helpers at once, and Save writes the file out. A few values live only in
 * memory, and the UPnP blacklist and the player vote store repeated child nodes rather than single
 * values.
 */
using System;
using System.Xml;

namespace Utils
{
    public class SettingsPreferences : Preferences
    {
        #region Private Members
        /// <summary>
        /// Every property passes Section.Root to the Xml helpers, so this must be assigned before
        /// any property is read; the constructor sets it first thing.
        /// </summary>
        internal SettingsSection Section; 
        private int _uPnPWebBufferSize;
        /// <summary>
        /// Backs TmpEnableWebDebug and is never written to the XML, so it starts false in each new
        /// instance.
        /// </summary>
        private bool _tmpEnableWebDebug;
        /// <summary>
        /// Holds the same Section as this object, so ServiceUrls values are read from and written
        /// to the same XML document as the rest.
        /// </summary>
        public SettingsPreferences.ServiceUrls Services;
        #endregion

        #region Construcor
        /// <summary>
        /// Section must be assigned before Services, because the object initializer copies the
        /// reference it holds at that moment; swapping the two lines would leave Services.Section
        /// null.
        /// </summary>
        public SettingsPreferences() : base("Settings")
        {
            // A new SettingsSection is passed to GetSection and its result is cast back; the cast
            // throws InvalidCastException if another type is returned.
            Section = (SettingsSection)Xml.GetSection(new SettingsSection());
            Services = new ServiceUrls { Section = Section };
        }
        #endregion

        #region Properties


        #region Command Line Options

        /// <summary>
        /// The setter body is empty, so assignments are dropped; the value only comes from
        /// CommandLineOptions/UseCacheing in the file, or true when that is absent.
        /// </summary>
        public bool UseCacheing
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "CommandLineOptions", "UseCacheing", true);
            }
            set { }
        }

        public bool UseCompression
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "CommandLineOptions", "UseCompression", false);
            }
            set
            {
                Xml.SetBoolValue(Section.Root, "CommandLineOptions", "UseCompression", value);
            }
        }

        /// <summary>
        /// Stored under the key "CompressionType", not the property name; the default is "gzip".
        /// </summary>
        public string UseCompressionType
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "CommandLineOptions", "CompressionType", "gzip");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "CommandLineOptions", "CompressionType", value);
            }
        } 
        #endregion

        #region Preferences

        #region Webserver

        public string WebserverTemplates
        {
            get
            {
                if (WebserverPort != 80)
                    return "http://" + Misc.LocalIpAddress() + ":" + WebserverPort + "/templates/gui/";
                else
                    return "http://" + Misc.LocalIpAddress() + "/templates/gui/";
            }
        }

        /// <summary>
        /// Stored under "WebServerPortBase"; anything written here also changes the URL
        /// WebserverTemplates builds.
        /// </summary>
        public int WebserverPort
        {
            get
            {
                return Xml.GetIntValue(Section.Root, "Preferences", "WebServerPortBase", 8977);
            }
            set
            {
                Xml.SetIntValue(Section.Root, "Preferences", "WebServerPortBase", value);
            }
        }

        /// <summary>
        /// Falls back to WebServer.WebServer.LocalPath when no folder is stored.
        /// </summary>
        public string WebserverRoot
        {
            get
            {
                return Xml.GetFolderPath(Section.Root, "Preferences", "WebserverRoot", WebServer.WebServer.LocalPath, true);
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "WebserverRoot", value);
            }
        }

        /// <summary>
        /// The default is 500 * 1024 = 512000. The setter also copies the value into
        /// _uPnPWebBufferSize, but the getter rereads the XML on every call.
        /// </summary>
        public int UPnPWebBufferSize
        {
            get
            {
                return Xml.GetIntValue(Section.Root, "Preferences", "UPnPWebBufferSize", 500 * 1024);
            }
            set
            {
                Xml.SetIntValue(Section.Root, "Preferences", "UPnPWebBufferSize", value);
                _uPnPWebBufferSize = value;
            }
        }

        #endregion

        /// <summary>
        /// Unlike BackupPath, the default passed to GetFolderPath here names a file,
        /// "Database\\MetaData.xml", not a folder.
        /// </summary>
        public string DatabasePath
        {
            get
            {
                return Xml.GetFolderPath(Section.Root, "Preferences", "DatabasePath", "Database\\MetaData.xml", true);
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "DatabasePath", value);
            }
        }

        public string BackupPath
        {
            get
            {
                return Xml.GetFolderPath(Section.Root, "Preferences", "BackupPath", "Database\\Backup", true);
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "BackupPath", value);
            }
        }

        public bool ShowMsgWebServerActive
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "Preferences", "ShowMsgWebServerActive", true);
            }
            set
            {
                Xml.SetBoolValue(Section.Root, "Preferences", "ShowMsgWebServerActive", value);
            }
        }

        /// <summary>
        /// Stored under "ShowLegalMedia"; the key string, not the property name, decides which
        /// stored value is found, so changing it would lose values already saved.
        /// </summary>
        public bool ShowLegal
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "Preferences", "ShowLegalMedia", true);
            }
            set
            {
                Xml.SetBoolValue(Section.Root, "Preferences", "ShowLegalMedia", value);
            }
        }


        public bool ShowImportOptimizationInfo
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "Preferences", "ShowImportOptimizationInfo", true);
            }
            set
            {
                Xml.SetBoolValue(Section.Root, "Preferences", "ShowImportOptimizationInfo", value);
            }
        }


        /// <summary>
        /// The key is spelled "MagicPacketPort"; the default is 123.
        /// </summary>
        public int MagicPaketPort
        {
            get
            {
                return Xml.GetIntValue(Section.Root, "Preferences", "MagicPacketPort", 123);
            }

            set
            {
                Xml.SetIntValue(Section.Root, "Preferences", "MagicPacketPort", value);
            }
        }

        /// <summary>
        /// The key "NetworktimeoutLevel" uses a lower-case t and must match existing files exactly;
        /// the default comes from Network.NetworkTimeoutLevelDefault.
        /// </summary>
        public int NetworkTimeoutLevel
        {
            get
            {
                return Xml.GetIntValue(Section.Root, "Preferences", "NetworktimeoutLevel", Network.NetworkTimeoutLevelDefault);
            }
            set
            {
                Xml.SetIntValue(Section.Root, "Preferences", "NetworktimeoutLevel", value);
            }
        }

        public float WatchTimeResetAtPercent
        {
            get
            {
                return Xml.GetFloatValue(Section.Root, "Preferences", "WatchTimeResetAtPercent", -2);
            }
            set
            {
                Xml.SetFloatValue(Section.Root, "Preferences", "WatchTimeResetAtPercent", value);
            }
        }

        public bool BootTimeEnabled
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "Preferences", "BootTimeEnabled", false);
            }
            set
            {
                Xml.SetBoolValue(Section.Root, "Preferences", "BootTimeEnabled", value);
            }
        }

        /// <summary>
        /// Stored as a TimeSpan with a default of 12 hours, 12:00:00; reading it does not look at
        /// BootTimeEnabled.
        /// </summary>
        public TimeSpan BootTime
        {
            get
            {
                return Xml.GetTimeSpanValue(Section.Root, "Preferences", "BootTime", new TimeSpan(12, 0, 0));
            }
            set
            {
                Xml.SetTimeSpanValue(Section.Root, "Preferences", "BootTime", value);
            }
        }

        #region Tmp Dirs

        /// <summary>
        /// Read-only and rebuilt on each call from TemporaryFolder; nothing is stored for it.
        /// </summary>
        public string DemovideoFolder
        {
            get
            {
                string dir;
                // An empty TemporaryFolder, its default, selects the system temp path; a null
                // value would not match "" and would end up as the relative "DemoVideos\".
                if (TemporaryFolder == "")
                    dir = System.IO.Path.GetTempPath();
                else
                    dir = TemporaryFolder;

                // The suffix is joined without adding a separator; GetTempPath ends in one, but a
                // stored folder such as "D:\Tmp" would give "D:\TmpDemoVideos\".
                dir += @"DemoVideos\";
                return dir;
            }
        }

        public string ImageFolder
        {
            get
            {
                // Replace runs on the combined path, so any space in it becomes an underscore; a
                // trademark "Foo Bar" gives the default "Images\Foo_Bar".
                return Xml.GetFolderPath(Section.Root, "Preferences", "ImageFolder", System.IO.Path.Combine("Images", Misc.AssemblyTrademark()).Replace(' ', '_'), true);
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "ImageFolder", value);
            }
        }

        #endregion

        /// <summary>
        /// Passes no fifth argument to GetFolderPath, unlike the other folder properties; its empty
        /// default is what makes DemovideoFolder fall back to the system temp path.
        /// </summary>
        public string TemporaryFolder
        {
            get
            {
                return Xml.GetFolderPath(Section.Root, "Preferences", "TemporaryFolder", "");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "TemporaryFolder", value);
            }
        }

        public string MediaInfoProgram
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Preferences", "MediaInfoProgram", "MediaInfo.exe");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "MediaInfoProgram", value);
            }
        }

        public bool InTestMode
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "Preferences", "InTestMode", false);
            }
            set
            {
                Xml.SetBoolValue(Section.Root, "Preferences", "InTestMode", value);
            }
        }

        public bool ResetLiveData
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "Preferences", "ResetLiveData", false);
            }
            set
            {
                Xml.SetBoolValue(Section.Root, "Preferences", "ResetLiveData", value);
            }
        }      

        #region Language

        public String LanguageListLink
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Preferences", "LangListLink", "http://langs.example");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "LangListLink", value);
            }
        }


        public String LanguageGui
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Preferences", "GuiLanguage", "");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "GuiLanguage", value);
            }
        }


        public String LanguageTmdb
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Preferences", "TmdbLanguage", "");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "TmdbLanguage", value);
            }
        }

        public String TmdbApiPath
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Preferences", "TmdbApiPath", "http://api.themoviedb.org/3");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "TmdbApiPath", value);
            }
        }

        public String TmdbApiKey
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Preferences", "TmdbApiKey", "YOUR_TMDB_API_KEY");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "TmdbApiKey", value);
            }
        }

        public String TmdbImagePath
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Preferences", "TmdbImagePath", "http://image.tmdb.org/t/p/original");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "TmdbImagePath", value);
            }
        }

        public String LanguageGuiVersion
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Preferences", "GuiLanguageVersion", "");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "GuiLanguageVersion", value);
            }
        } 


        public string LanguageFolder
        {
            get
            {
                // The default folder is ProgramDataPath plus "\Langs"; it is built on every read,
                // even when a stored path is returned instead.
                String langPath = Utils.Setup.ProgramDataPath + "\\" + "Langs";

                return Xml.GetFolderPath(Section.Root, "Preferences", "LangFolder", langPath, true);
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "LangFolder", value);
            }
        } 



        #endregion

        #region Mail

        /// <summary>
        /// The SMTP server Mail sends through.
        /// </summary>
        public String MailServer
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Mail", "Server", "localhost");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Mail", "Server", value);
            }
        }

        public int MailPort
        {
            get
            {
                return Xml.GetIntValue(Section.Root, "Mail", "Port", 25);
            }
            set
            {
                Xml.SetIntValue(Section.Root, "Mail", "Port", value);
            }
        }

        public String MailFrom
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Mail", "From", "server@localhost");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Mail", "From", value);
            }
        }

        /// <summary>
        /// With no user, mails are sent without logging in.
        /// </summary>
        public String MailUser
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Mail", "User", "");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Mail", "User", value);
            }
        }

        /// <summary>
        /// Read and written only through the encrypted helpers, so getter and setter must stay
        /// paired for a saved password to read back the same way.
        /// </summary>
        public String MailPassword
        {
            get
            {
                return Xml.GetEncryptedStringValue(Section.Root, "Mail", "Password", "");
            }
            set
            {
                Xml.SetEncryptedStringValue(Section.Root, "Mail", "Password", value);
            }
        }

        #endregion

        #region Import Options

        public bool ImportInfoDontShowAgain
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "Preferences", "ImportInfoDontShowAgain", false);
            }
            set
            {
                Xml.SetBoolValue(Section.Root, "Preferences", "ImportInfoDontShowAgain", value);
            }
        }

        public bool IsoInfoDontShowAgain
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "Preferences", "IsoInfoDontShowAgain", false);
            }
            set
            {
                Xml.SetBoolValue(Section.Root, "Preferences", "IsoInfoDontShowAgain", value);
            }
        }

        /// <summary>
        /// Stored under "DontScanImportFolderOnAdd", so setting this to true writes true to that
        /// key.
        /// </summary>
        public bool RequestScanImportFolderOnAdd
        {
            get
            {
                return Xml.GetBoolValue(Section.Root, "Preferences", "DontScanImportFolderOnAdd", false);
            }
            set
            {
                Xml.SetBoolValue(Section.Root, "Preferences", "DontScanImportFolderOnAdd", value);
            }
        }



        #endregion

        #region Logfile

        /// <summary>
        /// Defaults here and in ArchiveFolder are relative names, "Logs" and "ArchiveData",
        /// resolved by GetFolderPath.
        /// </summary>
        public String LogfilesFolder
        {
            get
            {
                return Xml.GetFolderPath(Section.Root, "Preferences", "LogfilesFolder", "Logs", true);
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "LogfilesFolder", value);
            }
        }

        public String ArchiveFolder
        {
            get
            {
                return Xml.GetFolderPath(Section.Root, "Preferences", "ArchiveFolder", "ArchiveData", true);
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Preferences", "ArchiveFolder", value);
            }
        }

        public String MenuBgFolder
        {
            get
            {
                // Goes up from the shares folder with two GetDirectoryName calls, then appends
                // Config.Dir.Language and "MenuBackground\" with no separator added. A path with a
                // trailing separator loses one level less: "C:\A\B\Shares\" becomes
                // "C:\A\B\Shares" and then "C:\A\B".
                return System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(Misc.GetSharesFolder())) + Config.Dir.Language + "MenuBackground\\";              
            }
        }


        public String TempSupportRequestFolder
        {
            get
            {
                // Built from ProcessDataPath on each read and never stored, so it cannot be
                // changed through the settings file.
                String path = Utils.Setup.ProcessDataPath + @"\supportRequestTemp\";
                return path;

            }
        }




        #endregion

        #region Live Stats Properties

        /// <summary>
        /// Declared as Int64 but read through GetIntValue, so the value is whatever that int helper
        /// returns, widened.
        /// </summary>
        public Int64 StartsSinceLastUpdate
        {
            get
            {
                return Xml.GetIntValue(Section.Root, "LiveStats", "StartsSinceLastUpdate", 0);
            }
            set
            {
                Xml.SetIntValue(Section.Root, "LiveStats", "StartsSinceLastUpdate", value);
            }
        }
        #endregion

        #region Device Settings

        public System.Collections.Generic.List<String> UpnpPlayerHsBlacklist
        {
            get
            {
                // Builds a new list on every read, so changing the returned list does not change
                // the settings; assign a list to the setter to store it.
                System.Collections.Generic.List<String> blacklist = new System.Collections.Generic.List<String>();
                System.Collections.Generic.List<XmlNode> nodes = Xml.GetSectionNodes(Section.Root, "UPNPplayer");

                foreach (XmlNode n in nodes)
                {
                    // Each UPNPplayer node must carry an HsConnectionId attribute; when it is
                    // absent the indexer returns null and reading Value throws
                    // NullReferenceException.
                    string id = n.Attributes["HsConnectionId"].Value;
                    blacklist.Add(id);
                }
                return blacklist;
            }
            set
            {
                //Remove all  "UPNPplayer" - nodes 
                Xml.ForceDeleteSection(Section.Root, "UPNPplayer");
                
                // All UPNPplayer sections are removed first, so an empty list leaves none; each
                // entry, duplicates included, then adds its own HSPlayer child.
                foreach (String x in value)
                {
                    //and create for all entrys a new one 
                    XmlNode node = Xml.GetSection(Section.Root, "UPNPplayer");
                    // The child is created under the UPNPplayer node that GetSection returns on
                    // this pass of the loop.
                    XmlNode subNode = Xml.CreateSection(Section.Root, node, "HSPlayer");
                    Xml.CreateValue(Section.Root, subNode, "HsConnectionId", x);
                }

            }
        }

        public Boolean UpnpPlayerIsPromoted
        {
           

            // The getter has a side effect: when the stored vote version differs from the current
            // software version hash it deletes the VotingVersionCompleted node and returns false
            // without looking at any vote.
            get
            {
                //who can use it without the promoted version, then this node has to been deleted 
                //not valid entry = no valid contact to the node when the version was not completed voted
                if (VotingVersionCompleted != Changelog.GetSoftwareVersion.ToIntegerHashCode())
                {
                    // This reads the section through Utils.ApplicationInfo.Preferences, not
                    // this.Section; the two are the same only when that object is this instance.
                    XmlNode VersionNode = Xml.GetSection(Utils.ApplicationInfo.Preferences.Section.Root, "VotingVersionCompleted");
                    if (VersionNode != null)
                        Xml.DeleteSection(Utils.ApplicationInfo.Preferences.Section.Root, VersionNode);
                    return false;
                }

                String HsId = Misc.GetHsId();
                System.Collections.Generic.List<XmlNode> nodes = Xml.GetSectionNodes(Section.Root, "Vote");

                // Returns true at the first Vote node whose HsConnectionId equals this machine's
                // id and whose stored value is 1; nodes for other ids are skipped, and no match
                // gives false.
                foreach (XmlNode n in nodes)
                {
                    string id = n.Attributes["HsConnectionId"].Value;
                    int vote = Xml.GetIntValue(Section.Root, n, "UpnpPlayerIsPromoted",0);
                    if (id == HsId && vote == 1)
                    {
                        return true;
                    }
                }
                return false;
            }
            // A vote is written only while the stored version differs from the current hash.
            // Example: with the current hash H and a stored -1, setting true writes the vote and
            // stores H; a later set to false is then skipped, and the getter still sees the true
            // vote.
            set
            {
                //only one vote per version
                if (VotingVersionCompleted != Changelog.GetSoftwareVersion.ToIntegerHashCode())
                {
                    String HsId = Misc.GetHsId();
                    // Deleting every Vote section first means only one vote, for this machine's
                    // id, is kept at a time.
                    Xml.ForceDeleteSection(Section.Root, "Vote");
                    XmlNode node = Xml.GetSection(Section.Root, "Vote");
                    XmlNode subNode = Xml.CreateSection(Section.Root, node, "Voting");
                    Xml.CreateValue(Section.Root, subNode, "HsConnectionId", HsId);
                    // true is stored as 1 and false as 0; the getter counts only 1 as a promotion.
                    Xml.SetIntValue(Section.Root, subNode, "UpnpPlayerIsPromoted", (!value)?0: 1);
                    // Storing the hash last is what blocks further votes until the software
                    // version, and so its hash, changes.
                    VotingVersionCompleted = Changelog.GetSoftwareVersion.ToIntegerHashCode();
                }
            }
        }

        public int VotingVersionCompleted{
            get
            {
                // With no stored node, the default is -1, which no version in use hashes to, so a
                // fresh configuration, or one whose node the getter above deleted, takes the vote.
                return Xml.GetIntValue(Section.Root, "VotingVersionCompleted", "Value", -1);
            }
            set
            {
                Xml.SetIntValue(Section.Root, "VotingVersionCompleted", "Value", value);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Falls back to the string "40000" under Version/String.
        /// </summary>
        public string VersionString
        {
            get
            {
                return Xml.GetStringValue(Section.Root, "Version", "String", "40000");
            }
            set
            {
                Xml.SetStringValue(Section.Root, "Version", "String", value);
            }
        }

        #region Developer HS

        /// <summary>
        /// Kept only in _tmpEnableWebDebug, never in the XML, so it resets with each new instance.
        /// </summary>
        public Boolean TmpEnableWebDebug
        {
            get { return _tmpEnableWebDebug; }
            set { _tmpEnableWebDebug = value; }
        }
        #endregion


        #region Logging Debug

        public Log.Level LogLevel
        {
            get 
            {
                int level = Xml.GetIntValue(Section.Root, "Preferences", "LogLevel", 0);
                if (level == -1) level = 0;                 // old value

                // Any stored number other than -1 is cast without a range check, so a value with
                // no named Log.Level member passes through as it is.
                return (Log.Level)level;
            }
            set
            {
                Xml.SetIntValue(Section.Root, "Preferences", "LogLevel", (int)value);
            }
        }
        #endregion


        #region Backup Options

        #endregion

        #endregion

        /// <summary>
        /// Every value is saved when it is set; this saves the configuration file as well.
        /// </summary>
        public new void Save()
        {
            Preferences.Save();
        }

        #region ...in "LastUsedFolders"
        /// <summary>
        /// The constructor leaves Section null, so a caller must assign it before ScreenshotFolder
        /// is used or the Xml call gets a null reference.
        /// </summary>
        public class LastUsedFolders
        {
            internal SettingsSection Section;

            public LastUsedFolders()
            {
            }

            public string ScreenshotFolder
            {
                get
                {
                    // An empty default means no screenshot folder has been used yet.
                    return Xml.GetFolderPath(Section.Root, "LastUsedFolders", "Screenshot", "", true);
                }
                set
                {
                    Xml.SetStringValue(Section.Root, "LastUsedFolders", "Screenshot", value);
                }
            }
        }
        #endregion

        #region ...in "ServiceUrls" settings

        public class ServiceUrls
        {
            internal SettingsSection Section;
            /// <summary>
            /// Backs BWs; kept only in memory and starts at 0, which selects the main server.
            /// </summary>
            private int _useBackUpWs;

            public ServiceUrls()
            {

            }

            /// <summary>
            /// Chooses which default BaseUrl falls back to: 0 picks the main server, any other
            /// value the backup server.
            /// </summary>
            public int BWs
            {
                get
                {
                    return _useBackUpWs;
                }
                set
                {
                    _useBackUpWs = value;
                }
            }

            /// <summary>
            /// A stored MainServerBaseUrl overrides Config.WebConfig.MainServerFilefeedBaseUrl;
            /// there is no setter, so it can only be changed in the file.
            /// </summary>
            public String MainServerBaseUrl
            {
                get
                {
                    return Xml.GetStringValue(Section.Root, "ServiceUrls", "MainServerBaseUrl", Config.WebConfig.MainServerFilefeedBaseUrl);
                }                
            }
            public String BackupServerBaseUrl
            {
                get
                {
                    return Xml.GetStringValue(Section.Root, "ServiceUrls", "BackupServerBaseUrl", Config.WebConfig.BackUpServerFilefeedBaseUrl);
                }
            }

            public String BaseUrl
            {
                get
                {
                    // A stored BaseUrl wins over both servers. With nothing stored and BWs set to
                    // 1, the result is BackupServerBaseUrl, which may itself come from the file or
                    // from Config.WebConfig.
                    if (BWs == 0)
                        return  Xml.GetStringValue(Section.Root, "ServiceUrls", "BaseUrl", MainServerBaseUrl);
                    else
                        return Xml.GetStringValue(Section.Root, "ServiceUrls", "BaseUrl", BackupServerBaseUrl);
                }

            }

            public String MediaInfoUrl
            {
                get
                {
                    return Xml.GetStringValue(Section.Root, "ServiceUrls", "MediaInfoUrl", Config.WebConfig.MediaInfoUrl);
                }
            }

            public String SupportUrl
            {
                get
                {
                    return Xml.GetStringValue(Section.Root, "ServiceUrls", "SupportUrl", Config.WebConfig.SupportRequestPath);
                }
            }

            public int InternetTimeout
            {
                get
                {
                    return Xml.GetIntValue(Section.Root, "ServiceUrls", "InternetTimeOut", Network.InternetTimeoutDefault);
                }
                set
                {
                    Xml.SetIntValue(Section.Root, "ServiceUrls", "InternetTimeOut", value);
                }
            }

            /// <summary>
            /// Read-only and stored under the singular key "MaxConnectionLoop"; the default comes
            /// from Network.MaxConnectionLoops.
            /// </summary>
            public int MaxConnectionLoops
            {
                get
                {
                    return Xml.GetIntValue(Section.Root, "ServiceUrls", "MaxConnectionLoop", Network.MaxConnectionLoops);
                }                
            }
            public Boolean ProxyUse
            {
                get
                {
                    return Xml.GetBoolValue(Section.Root, "ServiceUrls", "ProxyUse", false);
                }
                set
                {
                    Xml.SetBoolValue(Section.Root, "ServiceUrls", "ProxyUse", value);
                }
            }
            public String ProxyUrl
            {
                get
                {
                    return Xml.GetStringValue(Section.Root, "ServiceUrls", "ProxyUrl", "");
                }
                set
                {
                    Xml.SetStringValue(Section.Root, "ServiceUrls", "ProxyUrl", value);
                }
            }
            /// <summary>
            /// Defaults to 0 when no proxy port is stored.
            /// </summary>
            public Int32 ProxyPort
            {
                get
                {
                    return Xml.GetIntValue(Section.Root, "ServiceUrls", "ProxyPort", 0);
                }
                set
                {
                    Xml.SetIntValue(Section.Root, "ServiceUrls", "ProxyPort", value);
                }
            }
            /// <summary>
            /// Like ProxyPw and MailPassword, stored only through the encrypted helpers, so the
            /// value must be read back through them too.
            /// </summary>
            public String ProxyUser
            {
                get
                {
                    return Xml.GetEncryptedStringValue(Section.Root, "ServiceUrls", "ProxyUser", "");
                }
                set
                {
                    Xml.SetEncryptedStringValue(Section.Root, "ServiceUrls", "ProxyUser", value);
                }
            }
            public String ProxyPw
            {
                get
                {
                    return Xml.GetEncryptedStringValue(Section.Root, "ServiceUrls", "ProxyPw", "");
                }
                set
                {
                    Xml.SetEncryptedStringValue(Section.Root, "ServiceUrls", "ProxyPw", value);
                }
            }
            /// <summary>
            /// Stored under "UsePingWhenStarting"; defaults to true.
            /// </summary>
            public Boolean UsePing
            {
                get
                {
                    return Xml.GetBoolValue(Section.Root, "ServiceUrls", "UsePingWhenStarting", true);
                }
                set
                {
                    Xml.SetBoolValue(Section.Root, "ServiceUrls", "UsePingWhenStarting", value);
                }
            }

            /// <summary>
            /// An auto-property kept only in memory, so it starts false and is never written to the
            /// settings file.
            /// </summary>
            public Boolean DontShowMoveLicenceMsg
            {
                get;
                set;
            }
        }
        #endregion

    }
}
