/*
 * Tests language list download, file loading, text lookup and text buffering against a small HTTP
 * server on loopback. Tests change the global Preferences settings and UI culture and put them
 * back in finally blocks. The index lists a German and a French entry, each given as code, file
 * URL and version and followed by a blank line. Only the German file path gets its own body, and
 * any other path gets the index. The class is in the Global collection, so it does not run in
 * parallel with other tests that touch the same globals.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using CrypTool.AppLogic;
using global::Utils;
using TORBENIX.AppLogic;
using TORBENIX.Basics;
using Xunit;

namespace BackEnd.Tests.Utils
{
    [Collection("Global")]
    public class LanguageOptionsTests
    {
        /// <summary>
        /// Serves the language index and the German language file on a free loopback port, with
        /// their lengths, so a connection is kept until its response is closed.
        /// </summary>
        static HttpListener Serve(out string baseUrl)
        {
            baseUrl = "http://127.0.0.1:" + UtilsEnv.FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            var index = "languages\n" + "de\n" + baseUrl + "languages_de.xml\n" + "3\n" + "\n" + "fr\n" + baseUrl + "languages_fr.xml\n" + "1\n" + "\n";
            var german = "<Language><OptionText><TextElement Id=\"lan.Hello\" Value=\"Hallo\" /></OptionText></Language>";
            // One background thread answers requests one at a time while the listener runs.
            // Closing the listener makes GetContext throw, and the empty catch ends the thread
            // quietly.
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath.EndsWith("_de.xml") ? german : index);
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ALanguageFromTheIndexIsLoadedAndGivesItsTexts()
        {
            var settings = Preferences.Settings;
            string oldLink = settings.LanguageListLink, oldFolder = settings.LanguageFolder;
            var culture = Thread.CurrentThread.CurrentUICulture;
            string baseUrl;
            var listener = Serve(out baseUrl);
            try
            {
                settings.LanguageListLink = baseUrl + "index.txt";
                // A language folder not made yet, as on a fresh install; the language file below
                // is the third download in a row.
                settings.LanguageFolder = Path.Combine(UtilsEnv.TempFolder(), "Langs");
                // The first call's result is discarded. The second must list both codes in index
                // order.
                LanguageOptions.GetUsrLangList();
                var languages = LanguageOptions.GetUsrLangList();
                Assert.Equal(new[] { "de", "fr" }, languages.ConvertAll(l => l.GetLang()));

                LanguageOptions.setLang("de");
                // setLang stores the code and the version the index gives for it, 3 for de.
                Assert.Equal("de", settings.LanguageGui);
                Assert.Equal("3", settings.LanguageGuiVersion);
                Assert.Equal("Hallo", LanguageOptions.GetText("lan.Hello"));
                // An unknown id comes back unchanged. With the second argument true, the leading
                // asterisk is dropped.
                Assert.Equal("lan.Missing", LanguageOptions.GetText("lan.Missing"));
                Assert.Equal("link", LanguageOptions.GetText("*link", true));
                // A code that is not in the index gives false.
                Assert.False(LanguageOptions.UpdateLangFile("xx"));
            }
            finally
            {
                listener.Close();
                settings.LanguageListLink = oldLink;
                settings.LanguageFolder = oldFolder;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void ATimeoutWebClientWithItsTimeOutUnsetDownloads()
        {
            string baseUrl;
            var listener = Serve(out baseUrl);
            try
            {
                // A TimeoutWebClient built without setting its timeout must still finish the
                // download.
                Assert.StartsWith("languages", new TimeoutWebClient().DownloadString(baseUrl + "index.txt"));
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void BufferXmlSwapsTheRememberedTextsInTheLoadedDocument()
        {
            var original = UAC.eventNumberInTextString;
            LanguageOptions.readLangFiles();
            UAC.eventNumberInTextString = "Ereignisnummer im Text";
            LanguageOptions.XmlLangDoc = new XmlDocument();
            // The document holds the original value of the field, which the field then no longer
            // has. bufferXml must write the field's current value into that attribute.
            LanguageOptions.XmlLangDoc.LoadXml("<Language><OptionText><TextElement Value=\"" + original + "\" /></OptionText></Language>");
            try
            {
                LanguageOptions.bufferXml();
                Assert.Equal("Ereignisnummer im Text", ((XmlElement)LanguageOptions.XmlLangDoc.SelectSingleNode("//TextElement")).GetAttribute("Value"));
            }
            finally
            {
                UAC.eventNumberInTextString = original;
                // XmlLangDoc is reset to null, not to what it held before the test.
                LanguageOptions.XmlLangDoc = null;
            }
        }

        [Fact]
        public void AnUnreachableIndexServerIsAnError()
        {
            var settings = Preferences.Settings;
            var oldLink = settings.LanguageListLink;
            try
            {
                // A freshly taken free port has nothing listening, so the download fails. The
                // exception message is the text id itself.
                settings.LanguageListLink = "http://127.0.0.1:" + UtilsEnv.FreePort() + "/index.txt";
                var error = Assert.Throws<TORBENIXException>(() => LanguageOptions.GetUsrLangList());
                Assert.Equal("lan.DownloadLanguageControlUnsuccesfull", error.Message);
            }
            finally
            {
                settings.LanguageListLink = oldLink;
            }
        }
    }
}
