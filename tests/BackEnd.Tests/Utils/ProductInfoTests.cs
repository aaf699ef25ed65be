/*
 * Checks the version and name strings built from the assembly version. It also checks that the
 * test modes switch the settings flags and store them.
 */
using global::Utils;
using Xunit;

namespace BackEnd.Tests.Utils
{
    /// <summary>
    /// In the shared collection because test mode changes the global settings.
    /// </summary>
    [Collection("Global")]
    public class ProductInfoTests
    {
        [Fact]
        public void NameAndVersionStringsComeFromTheAssembly()
        {
            var version = typeof(ProductInfo).Assembly.GetName().Version;
            Assert.Equal(version + " BackEnd", ProductInfo.Version);
            Assert.Equal(version.Major + "." + version.Minor + "." + version.Build, ProductInfo.VersionMain);
            // An evaluation copy says so after its version.
            Assert.Equal(ProductInfo.Version + " Eval", ProductInfo.ProductVersionString);
            Assert.Equal(ProductInfo.VersionMain + " Eval", ProductInfo.ProductVersionStringShort);
            Assert.Equal("", ProductInfo.ProductName);
        }

        [Fact]
        public void TestModeIsSwitchedOnAndOff()
        {
            var settings = Preferences.Settings;
            try
            {
                // COPY_LIVE turns on test mode and the live data reset, and turns off the legal
                // and web server notices. A new SettingsPreferences also sees test mode, so the
                // mode is saved.
                Assert.True(TestController.EnableTestMode(TestController.TestModes.COPY_LIVE));
                Assert.True(TestController.InTestMode());
                Assert.True(settings.InTestMode && settings.ResetLiveData);
                Assert.False(settings.ShowLegal || settings.ShowMsgWebServerActive);
                Assert.True(new SettingsPreferences().InTestMode);

                // LAST_TEST clears the reset and shows the notices again.
                Assert.True(TestController.EnableTestMode(TestController.TestModes.LAST_TEST));
                Assert.False(settings.ResetLiveData);
                Assert.True(settings.ShowLegal && settings.ShowMsgWebServerActive);
            }
            finally
            {
                // Switched off in finally, so later tests do not start in test mode.
                Assert.True(TestController.DisableTestMode());
            }
            Assert.False(settings.InTestMode || settings.ResetLiveData);
            Assert.True(settings.ShowLegal && settings.ShowMsgWebServerActive);
        }
    }
}
