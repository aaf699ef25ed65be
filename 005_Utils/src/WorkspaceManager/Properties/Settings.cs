using System.Globalization;
using System.IO;
using System.Resources;
using System.Xml;
using Utils;

namespace WorkspaceManager.Properties
{
    /// <summary>
    /// The language pack settings, kept in the XML settings file of Preferences.Settings.
    /// </summary>
    internal sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        public string UserLanguageRepositoryUrl
        {
            get { return Preferences.Settings.LanguageListLink; }
        }

        public string UserLanguageFilePath
        {
            get { return Preferences.Settings.LanguageFolder; }
        }

        public string SelectedLanguage
        {
            get { return Preferences.Settings.LanguageGui; }
            set { Preferences.Settings.LanguageGui = value; }
        }
    }

    /// <summary>
    /// Texts of the selected language: read from the downloaded language file
    /// languages_&lt;code&gt;.xml in the language folder, whose TextElement nodes hold an Id and a
    /// Value attribute.
    /// </summary>
    internal sealed class Resources : ResourceManager
    {
        internal static CultureInfo Culture { get; set; }

        internal static ResourceManager ResourceManager { get; } = new Resources();

        public override string GetString(string name) => GetString(name, Culture);

        public override string GetString(string name, CultureInfo culture)
        {
            var lang = (culture ?? CultureInfo.CurrentUICulture).TwoLetterISOLanguageName;
            var file = Path.Combine(Settings.Default.UserLanguageFilePath ?? "", "languages_" + lang + ".xml");
            if (!File.Exists(file))
                return null;
            var doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement text in doc.GetElementsByTagName("TextElement"))
                if (text.GetAttribute("Id") == name)
                    return text.GetAttribute("Value");
            return null;
        }
    }
}
