/*
 * Manages the user-selectable interface language. GetUsrLangList downloads a plain-text index of
 * available languages into a shared list. UpdateLangFile and loadUsrLangFile look a language up in
 * that list and save its file under the configured folder, and setLang records the choice and
 * switches the resource culture. GetText resolves a text id from the in-memory translation
 * dictionary first and then from the compiled resources, and bufferXml rewrites Value attributes
 * of a held XmlDocument through the same dictionary. The list is shared static state, so
 * UpdateLangFile finds a language only after GetUsrLangList has filled it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml;
using Utils;
using WorkspaceManager.Properties;
using static TORBENIX.AppLogic.UAC;

namespace CrypTool.AppLogic
{
    public static class LanguageOptions
    {
        /// <summary>
        /// Shared index of downloadable languages; GetUsrLangList refills it and UpdateLangFile and
        /// loadUsrLangFile read it.
        /// </summary>
        private static List<UserLangInfoObj> userLangList=new List<UserLangInfoObj>();
        /// <summary>
        /// Both markers are set by readLangFiles; bufferXml compares each attribute value with them
        /// to decide which replacement applies.
        /// </summary>
        private static string eventNumberText;
        private static string currentText;

        /// <summary>
        /// Maps a text id to its translated text; GetText, GetTextIds and bufferXml all read it.
        /// </summary>
        private static Dictionary<string,string> currentTranslation=new Dictionary<string, string>();
        /// <summary>
        /// bufferXml edits this document in place; while it is null, bufferXml works on a new empty
        /// document and changes nothing.
        /// </summary>
        public static XmlDocument XmlLangDoc;


        //downloads the list of available languages
        public static List<UserLangInfoObj> GetUsrLangList()
        {
            // An empty or null repository URL setting throws before any request is made.
            var url = Settings.Default.UserLanguageRepositoryUrl;
            if (string.IsNullOrEmpty(url))
                throw new TORBENIXException("lan.DirectoryRepositoryUrlsMissing");
            var numLangs=0;
            // The list is cleared before the download, so a failed or malformed download leaves it
            // empty.
            userLangList.Clear();
            string respFromSrv;
            try
            {
                var request = new WebClient();
                var response = request.OpenRead(url);
                if (response != null)
                    using (var reader = new StreamReader(response)) respFromSrv = reader.ReadToEnd();
                else
                    throw new TORBENIXException("lan.DownloadLanguageControlUnsuccesfull");
            }
            catch (WebException e)
            {
                throw new TORBENIXException("lan.DownloadLanguageControlUnsuccesfull",e);
            }
            // Splits on LF only; the TrimEnd calls below strip a trailing CR, so CRLF responses
            // read the same.
            var lines = respFromSrv.Split(new[] { "\n" }, StringSplitOptions.None);
            // A response of two lines or fewer is rejected as malformed.
            if (lines.Length <= 2)
            {
                throw new TORBENIXException("lan.UserLanguageServerStrangeFormat");
            }
            for (var i = 1; i < lines.Length-4; i += 4)
            {
                var lan = lines[i].TrimEnd('\r', '\n');
                var link = lines[i + 1].TrimEnd('\r', '\n');
                var version = lines[i + 2].TrimEnd('\r', '\n');
                userLangList.Add(new UserLangInfoObj(lan,link,version));
                numLangs++;
            }

            // The shared list itself is returned, so callers see later refreshes; null stands in
            // for an empty result.
            if(userLangList.Count>0)
                return userLangList;

            return null;
        }


        /// <summary>
        /// Same as bufferXml(false); the flag does not change what the overload does.
        /// </summary>
        public static void bufferXml()
        {
            bufferXml(false);
        }
        // ReSharper disable once UnusedParameter.Global
        public static void bufferXml(bool forceRebuild)
        {
            // A leading node named xml, the XML declaration, is removed from the held document
            // before the walk.
            if (XmlLangDoc != null)
            {
                var node = XmlLangDoc.FirstChild;
                if ((node != null) && node.Name.Equals("xml", StringComparison.InvariantCultureIgnoreCase))
                    XmlLangDoc.RemoveChild(node);
            }
            var xmlDoc = XmlLangDoc ?? new XmlDocument();
            
            // Only OptionText children of the root and their TextElement children are visited;
            // other nodes and deeper levels are left alone.
            if (xmlDoc.DocumentElement!=null)
                foreach (XmlNode optionTextNode in xmlDoc.DocumentElement)
                    if (optionTextNode.Name == "OptionText")
                    {
                        foreach (XmlNode textElementNode in optionTextNode)
                        {
                            if (textElementNode.Name == "TextElement")
                            {
                                // Attributes named Value in any letter case are processed.
                                foreach (XmlAttribute attr in textElementNode.Attributes)
                                    if(string.Equals(attr.Name, "Value", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // Values equal to the markers saved by readLangFiles are
                                        // replaced by the current marker strings; any other value
                                        // is looked up as a key in currentTranslation.
                                        if(eventNumberText == attr.Value)
                                        {
                                            attr.Value = eventNumberInTextString;
                                        }
                                        else if(currentText == attr.Value)
                                        {
                                            attr.Value = searchInTreeString;
                                        }
                                        else
                                        {
                                            string storedText;
                                            currentTranslation.TryGetValue(attr.Value, out storedText);
                                            // A missing key or an empty translation leaves the
                                            // attribute unchanged.
                                            if(!string.IsNullOrEmpty(storedText))
                                            {
                                                attr.Value = (string)storedText;
                                            }
                                        }
                                    }
                            }
                        }
                    }
        }

        /// <summary>
        /// Returns false when the list holds no entry named selLang, for example before
        /// GetUsrLangList has run. On duplicate names the first match wins, and a load failure is
        /// rethrown with the language name.
        /// </summary>
        public static bool UpdateLangFile(string selLang)
        {
            if(userLangList == null)
                return false;
            foreach (var usrLang in userLangList)
            {
                if (usrLang.GetLang() == selLang)
                {
                    try
                    {
                        loadUsrLangFile(usrLang.GetLink(), selLang);
                        return true;
                    }
                    catch(Exception e)
                    {
                        throw new TORBENIXException("lan.LangCannotLoaded",e,selLang);
                    }
                }
            }
            return false;
        }

        public static void readLangFiles()
        {
            // These snapshots let bufferXml recognise attribute values equal to the two strings,
            // so this must run before bufferXml.
            eventNumberText = eventNumberInTextString;
            currentText = searchInTreeString;
        }

        public static void readSelLang()
        {
            try
            {
                // Applies the language of the current culture; any failure, including a failed
                // download, is rewrapped.
                setLang(getSelLang());
            }
            catch (Exception e)
            {
                throw new TORBENIXException(e);
            }
        }

        public static string getSelLang()
        {
            // Uses CurrentCulture, not CurrentUICulture; for example, en-US gives en.
            return CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }

        public static string getSelLangFullPath()
        {
            // Returns null when the folder setting is empty or the file is absent; for example,
            // folder C:\Lang with culture de gives C:\Lang\languages_de.xml.
            var selLngFullPath = Settings.Default.UserLanguageFilePath;
            if (selLngFullPath==null || selLngFullPath.Length <= 0)
                return null;
            var lng = getSelLang();
            var fin = Path.Combine(selLngFullPath, "languages_" + lng + ".xml");
            return File.Exists(fin) ? fin : null;
        }
        public static void loadUsrLangFile(String selectedUserLangLink, String selectedUserLang)
        {
            try
            {
                var num = 0;
                // The saved file name is the text after the last slash; with no slash, LastIndexOf
                // returns -1 and the whole link is used.
                num = selectedUserLangLink.LastIndexOf("/", StringComparison.Ordinal);  
                var saveName = selectedUserLangLink.Substring(num+1);
                var path = Settings.Default.UserLanguageFilePath;
                if (string.IsNullOrEmpty(path))
                    path = ".";
                // The base directory is made absolute and given a trailing separator, so the
                // prefix test below compares whole folder names.
                var baseDir = Path.GetFullPath(path);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    baseDir += Path.DirectorySeparatorChar;
                path = Path.GetFullPath(Path.Combine(baseDir, saveName));
                // Rejects names that resolve outside the base directory, such as ones with ..
                // segments, or that resolve to the directory itself.
                if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || path.Length <= baseDir.Length)
                    throw new TORBENIXException("lan.FileLoadCannotLoaded");
                var request = new WebClient();
                var response = request.OpenRead(selectedUserLangLink);
                if (response != null)
                {
                    var respFromSrv = new StreamReader(response).ReadToEnd();
                    response.Close();
                    // The folder is created only after the download has been read, just before
                    // writing.
                    Directory.CreateDirectory(baseDir);
                    // Any existing file of the same name is overwritten.
                    var writer = new StreamWriter(path);
                    writer.Write(respFromSrv);
                    writer.Close();
                    setSelLang(selectedUserLang);
                }
                // The loaded language's version is remembered; the folder setting stays.
                foreach (var item in userLangList)
                    if (selectedUserLang == item.GetLang())
                        Preferences.Settings.LanguageGuiVersion = item.GetVersion();
            }
            catch (Exception e)
            {
                // Every failure, including the path check above, surfaces as this same exception
                // with the original as the inner exception.
                throw new TORBENIXException("lan.FileLoadCannotLoaded", e);
            }
        }
        //set a new language
        public static void setLang(string selectedLang)
        {
            // The setting is stored only when the file was found and loaded, but the resource
            // culture is switched either way; an invalid culture name makes the CultureInfo
            // constructor throw.
            if (UpdateLangFile(selectedLang))
                Settings.Default.SelectedLanguage= selectedLang;
            WorkspaceManager.Properties.Resources.Culture = new CultureInfo(selectedLang);
        }

        /// <summary>
        /// Linear scan over all ids; this StartsWith overload compares using the current culture.
        /// </summary>
        public static List<string> GetTextIds(string prefix)
        {
            var result = new List<string>();
            foreach (var kvp in currentTranslation)
                if (kvp.Key.StartsWith(prefix))
                    result.Add(kvp.Key);
            return result;
        }

        /// <summary>
        /// Tries the dictionary first, then the compiled resources, and finally returns the id
        /// itself. With removeLink set, an untranslated id such as *Help comes back as Help.
        /// </summary>
        public static string GetText(string element, bool removeLink = false)
        {
            string text;
            if (!currentTranslation.TryGetValue(element, out text))
                text = WorkspaceManager.Properties.Resources.ResourceManager.GetString(element);
            if (!string.IsNullOrEmpty(text))
                return text;
            if (removeLink && (element[0] == '*'))
                element = element.Substring(1);
            return element;
        }
    }
    /// <summary>
    /// Holds one entry of the language index (name, download link and version string) behind three
    /// getters.
    /// </summary>
    public class UserLangInfoObj
    {
        private String langName;
        private String langLink;
        private String langVersion;

        public UserLangInfoObj(string _lang, string _link, string _version)
        {
            langName = _lang;
            langLink =  _link;
            langVersion = _version;
        }

        public string GetLang()
        {
            return langName;
        }

        public string GetLink()
        {
            return langLink;
        }

        public string GetVersion()
        {
            return langVersion;
        }

    }
}
