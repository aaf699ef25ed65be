/*
 * Gives static access to three preference groups that share one Configuration opened from
 * Preferences.config in the data folder. The static constructor creates the groups, and the first
 * group's base constructor runs Setup to open the file, which also adds a Licence section when the
 * file has none. Groups save by marking their section and calling Save. ResetToDefault deletes the
 * files, reopens the configuration and rebuilds the groups. Teardown drops the configuration, and
 * the next group created opens it again.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Utils.Properties;

namespace Utils
{
    public class Preferences
    {
        #region Private

        /// <summary>
        /// File map for preferences
        /// </summary>
        private static ExeConfigurationFileMap _fileMap;

        #endregion Private

        #region Protected

        /// <summary>
        /// User preferences
        /// </summary>
        protected static Configuration UserConfig;

        #endregion Protected

        #region Properties

        private static SettingsPreferences _settings;
        private static ContentArrangementPreferences _contentArrangement;
        private static LicencePreferences _licence;

        /// <summary>
        /// Building the first group runs the protected constructor, so the configuration is open
        /// before any group is reached through Settings, ContentArrangement or Licence.
        /// </summary>
        static Preferences()
        {
            _settings = new SettingsPreferences();
            _contentArrangement = new ContentArrangementPreferences();
            _licence = new LicencePreferences();
        }

        /// <summary>
        /// Opens the configuration file in the data folder on first use.
        /// </summary>
        protected Preferences(string name)
        {
            // Only the first instance opens the file; later instances share the same UserConfig
            // until Teardown sets it back to null.
            if (UserConfig == null)
                Setup();
        }

        /// <summary>
        /// The configuration file all preference groups share.
        /// </summary>
        protected Configuration Configuration => UserConfig;

        protected Configuration configFile => UserConfig;

        protected void SaveSection(string section)
        {
            // ForceSave makes the section get written even when none of its values changed, which
            // the Modified save mode would otherwise skip.
            UserConfig.Sections[section].SectionInformation.ForceSave = true;
            Save();
        }

        /// <summary>
        /// Save preferences
        /// </summary>
        internal static void Save()
        {
            // Writes only changed entries plus forced sections, and throws NullReferenceException
            // if Setup has not run or Teardown has cleared UserConfig.
            UserConfig.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        ///     Gets the section.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <returns></returns>
        internal static ConfigurationSection GetSection(string section)
        {
            return UserConfig.GetSection(section);
        }

        /// <summary>
        /// Setup user preferences
        /// </summary>
        internal static void Setup()
        {
            // CreateDirectory also creates the missing parent DataFolder, so the folder exists
            // when the configuration is saved there later.
            Directory.CreateDirectory(MediaInfoFolder);
            _fileMap = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(DataFolder, "Preferences.config") };
            UserConfig = ConfigurationManager.OpenMappedExeConfiguration(_fileMap, ConfigurationUserLevel.None);
            // After this, GetSection("Licence") returns a section even for a new or reset file.
            if (UserConfig.Sections["Licence"] == null)
                UserConfig.Sections.Add("Licence", new LicenceSection());
        }

        /// <summary>
        /// Destroy user preferences
        /// </summary>
        internal static void Teardown()
        {
            UserConfig = null;
        }

        /// <summary>
        /// Reset user preferences to default
        /// </summary>
        public static void ResetToDefault()
        {
            // File.Delete does nothing for a missing file. The order matters: the configuration is
            // reopened from the deleted path before the groups are rebuilt, so they start from
            // defaults and not from the old values.
            File.Delete(_fileMap.ExeConfigFilename);
            File.Delete(Path.Combine(DataFolder, "Settings.xml"));
            Setup();
            _settings = new SettingsPreferences();
            _contentArrangement = new ContentArrangementPreferences();
            _licence = new LicencePreferences();
        }

        /// <summary>
        /// Settings preferences
        /// </summary>
        public static SettingsPreferences Settings => _settings;

        /// <summary>
        /// ContentArrangement preferences
        /// </summary>
        public static ContentArrangementPreferences ContentArrangement => _contentArrangement;

        /// <summary>
        /// Information preferences
        /// </summary>
        public static LicencePreferences Licence => _licence;

        protected static string DocumentsFolder => TorbenixToolset.Instance.GetMyDocumentsFolder();

        public static string MediaInfoFolder => Path.Combine(DataFolder, "MediaInfo");

        public static string UsrLanguageFolder => Settings.LanguageFolder;

        public static string DataFolder
        {
            get
            {
                return TorbenixToolset.Instance.GetMainDataFolder();
            }
        }

        protected static string ProgramFilesFolder
        {
            get
            {
                // The code base is a URI, so it is unescaped before taking the directory:
                // "My%20App" becomes "My App".
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                var folder = Path.GetDirectoryName(path);
                return folder;
            }
        }

        public static string ProductName => "";

        public static int Version => 10;

        #endregion Properties

        public event EventHandler Changed;

        /// <summary>
        /// Handlers receive this instance and EventArgs.Empty; the property name is not passed on
        /// to them.
        /// </summary>
        public virtual void RaiseChanged(string property)
        {
            var handler = Changed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
