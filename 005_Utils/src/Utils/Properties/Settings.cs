namespace Utils.Properties
{
    /// <summary>
    /// The application settings: the same values SettingsPreferences keeps in the XML settings
    /// file (InTestMode, ShowMsgWebServerActive, ShowLegal, ResetLiveData, VersionString).
    /// </summary>
    internal static class Settings
    {
        public static SettingsPreferences Default => Preferences.Settings;
    }

    internal static class Resources
    {
        internal static string Eval => "Eval";
    }
}
