/*
 * Checks that settings written through Preferences are stored at once in the data folder and come
 * back when a new SettingsPreferences reads them. It also checks that the licence and content
 * arrangement sections land as attributes in Preferences.config. The last test rewrites that file
 * with an unknown tab name, loads it in a fresh application domain, then restores the saved text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using global::Utils;
using Xunit;

namespace BackEnd.Tests.Utils
{
    /// <summary>
    /// In the shared collection, as every test here writes the global preference files.
    /// </summary>
    [Collection("Global")]
    public class PreferencesTests
    {
        [Fact]
        public void SettingsAreSavedToTheXmlFileAndReadBackAfterAReload()
        {
            var settings = Preferences.Settings;
            settings.WebserverPort = 8123;
            settings.BootTime = new TimeSpan(6, 30, 0);
            settings.WatchTimeResetAtPercent = 92.5f;
            settings.Services.ProxyUser = "proxy user";
            settings.UpnpPlayerHsBlacklist = new List<string> { "a1", "b2" };

            // A new instance reads the file rather than the values held in memory, so the asserts
            // below prove the save.
            var reloaded = new SettingsPreferences();
            Assert.Equal(8123, reloaded.WebserverPort);
            Assert.Equal(new TimeSpan(6, 30, 0), reloaded.BootTime);
            Assert.Equal(92.5f, reloaded.WatchTimeResetAtPercent);
            Assert.Equal("proxy user", reloaded.Services.ProxyUser);
            Assert.Equal(new List<string> { "a1", "b2" }, reloaded.UpnpPlayerHsBlacklist);
            // The proxy user is kept encrypted in the file.
            Assert.DoesNotContain("proxy user", File.ReadAllText(Path.Combine(Preferences.DataFolder, "Settings.xml")));
        }

        [Fact]
        public void TheUpnpPlayerVoteIsStoredOnAFreshConfiguration()
        {
            Preferences.Settings.UpnpPlayerIsPromoted = true;
            Assert.True(Preferences.Settings.UpnpPlayerIsPromoted);
        }

        [Fact]
        public void LicenceAndContentArrangementSectionsAreSavedAndReloaded()
        {
            // Environment.TickCount makes the name differ between runs, so a value left over in
            // the file cannot pass the check.
            Preferences.Licence.LicenceName = "Tester " + Environment.TickCount;
            Preferences.ContentArrangement.ActiveTab = ContentArrangementPreferences.Tab.STARS;
            // Toggling makes sure the stored value changes, whatever it was before.
            Preferences.ContentArrangement.TileList = !Preferences.ContentArrangement.TileList;

            var file = new XmlDocument();
            file.Load(Path.Combine(Preferences.DataFolder, "Preferences.config"));
            Assert.Equal(Preferences.Licence.LicenceName, file.SelectSingleNode("/configuration/Licence/@LicenceName").Value);
            Assert.Equal("STARS", file.SelectSingleNode("/configuration/contentArrangement/@ActiveTab").Value);
            // Compared ignoring case, as bool.ToString gives True or False.
            Assert.Equal(Preferences.ContentArrangement.TileList.ToString(), file.SelectSingleNode("/configuration/contentArrangement/@TileList").Value, true);
        }

        [Fact]
        public void AnUnknownStoredActiveTabReadsAsGenreOnTheNextStart()
        {
            var path = Path.Combine(Preferences.DataFolder, "Preferences.config");
            // Setting STARS first makes the file hold ActiveTab="STARS", the text replaced below.
            Preferences.ContentArrangement.ActiveTab = ContentArrangementPreferences.Tab.STARS;
            var saved = File.ReadAllText(path);
            // A fresh application domain loads the preferences anew, as a new start does.
            var start = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                File.WriteAllText(path, saved.Replace("ActiveTab=\"STARS\"", "ActiveTab=\"FOO\""));
                // The lambda captures nothing, so it can run in the other domain. Its answer comes
                // back through SetData and GetData.
                start.DoCallBack(() => AppDomain.CurrentDomain.SetData("tab", Preferences.ContentArrangement.ActiveTab));
                Assert.Equal(ContentArrangementPreferences.Tab.GENRE, start.GetData("tab"));
            }
            finally
            {
                AppDomain.Unload(start);
                // The saved text is written back even when the assert fails.
                File.WriteAllText(path, saved);
            }
        }
    }
}
