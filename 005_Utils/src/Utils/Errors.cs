namespace Utils
{
    #region Usings

    using System;
    using Utils.Properties;

    #endregion

    /// <summary>
    /// This exception qualifies all errors of the TinyServer.
    /// </summary>
    public class TinyServerException : ApplicationException
    {
        #region c'tors

        /// <summary>
        /// c'tor.
        /// </summary>
        /// <param name="msg">The error message. </param>
        public TinyServerException(string msg) : base(msg)
        {

        }

        /// <summary>
        /// c'tor.
        /// </summary>
        /// <param name="fmt">The format string.</param>
        /// <param name="args">The arguments.</param>
        public TinyServerException(string fmt, params object[] args) : base(String.Format(fmt, args))
        {

        }

        /// <summary>
        /// c'tor.
        /// </summary>
        /// <param name="msg">The error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public TinyServerException(string msg, Exception innerException)
            : base(msg, innerException)
        {

        }

        #endregion
    }

    #region Testing

    /// <summary>
    /// Checks, wheter the TinyServer is running in a test situation.
    /// </summary>
    public static class TestController
    {
        #region Testmodes

        /// <summary>
        /// The list of possible test modes.
        /// </summary>
        public enum TestModes
        {
            /// <summary>
            /// Create new test database.
            /// </summary>
            NEW_TEST,

            /// <summary>
            /// Copy live database.
            /// </summary>
            COPY_LIVE,

            /// <summary>
            /// Use recently copied or created test database.
            /// </summary>
            LAST_TEST
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Is current situation a test one?
        /// </summary>
        /// <returns>True, if test mode is detected.</returns>
        public static Boolean InTestMode()
        {
            // Settings.Default.InTestMode is read on every call, so a test mode switched on
            // earlier by EnableTestMode stays active even when no test runner or unit test
            // assembly is present in the process.
            Boolean mode = isInTestMode ();
            // The checks run first so their log lines appear on every call, even when the stored
            // flag alone would already decide the result.
            mode = (mode || Settings.Default.InTestMode);
            return (mode);
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Check all criteria which lead to a test mode.
        /// </summary>
        /// <returns>True, when test mode detected.</returns>
        private static Boolean isInTestMode ()
        {
            // Each check swallows its own exceptions and answers false, so a failing probe never
            // blocks the next criterion or the caller.
            if (isTestRunner () == true)
                return (true);

            if (isUnitTesting () == true)
                return (true);

            // Written on every call that finds no runner or unit test, so callers that poll
            // InTestMode often will repeat this line in the log.
            Log.Information("No testmode detected");
            return (false);
        }

        /// <summary>
        /// Ist die Testrunner.exe im Prozess?
        /// </summary>
        /// <returns>True, wenn Testrunner läuft.</returns>
        private static bool isTestRunner()
        {
            try
            {
                // GetEntryAssembly can return null when the process was not started from a managed
                // exe; the resulting NullReferenceException is caught below and treated as "no
                // runner".
                var assembly = System.Reflection.Assembly.GetEntryAssembly();
                var name = assembly.GetName();
                Log.Debug("Current exe: " + name.Name);
                // Only the simple assembly name is compared and the match is case sensitive, so
                // "TestRunner" matches while "testrunner" does not.
                if (name.Name.EndsWith("Runner"))
                {
                    Log.Information("Testrunner started - dispatch in test mode");
                    return (true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return (false);
        }

        /// <summary>
        /// Ist der Unit test am Laufen?
        /// 
        /// See: http://stackoverflow.com/questions/13492535/detect-unit-test-in-app
        /// </summary>
        /// <returns>True, wenn Unit test l&auml;uft.</returns>
        private static bool isUnitTesting()
        {
            try
            {
                // Every assembly already loaded into the domain is scanned, so the answer can
                // change once a test framework assembly is loaded later.
                foreach (System.Reflection.Assembly assem in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Both substrings are case sensitive and are searched in the full name (name,
                    // version, culture, key token); lowercase "test" together with capital "Unit"
                    // is required, so a name like "TestUnit" alone does not match.
                    if ((assem.FullName.Contains("test") == true) && (assem.FullName.Contains("Unit") == true))
                    {
                        Log.Information("Unit test detected - dispatch in test mode");
                        return (true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return (false);
        }

        /// <summary>
        /// Schaltet den TinyServer in den Testmodus. Dies sollte also
        /// vom Unit-Test initiale aufgerufen werden, bevor überhaupt
        /// auf Settings etc. zugegriffen wird.
        /// </summary>
        /// <param name="mode">Testmodus: True - neuen Test mit leerer Datenbank anlegen; False - Live-Datenbank kopieren</param>
        /// <returns>True, wenn es geklappt hat (muss immer gehen ;)</returns>
        public static Boolean EnableTestMode(TestModes mode)
        {
            // Settings.Default is fetched before the try block, so a failure while loading the
            // settings is not turned into a false return but propagates to the caller.
            var s = Settings.Default;

            try
            {
                Log.Information("Switching on testmode - modes=" + mode);
                // All flags are first reset to their live values without checking the current
                // mode, so each test mode starts from the same baseline and only differs in the
                // flags set below.
                DisableTestMode(true);
                s.InTestMode = true;

                // COPY_LIVE silences the web server message and the legal popup and asks for the
                // live data to be restored; NEW_TEST keeps the live-mode defaults set by
                // DisableTestMode.
                if (mode == TestModes.COPY_LIVE)
                {
                    s.ShowMsgWebServerActive = false;
                    s.ShowLegal = false;
                    s.ResetLiveData = true;
                }
                else if (mode == TestModes.LAST_TEST)
                {
                    // Already false after DisableTestMode; kept explicit so LAST_TEST never
                    // restores live data even if the reset above changes.
                    s.ResetLiveData = false;
                }

                // Saved at once so the test flags persist for any later settings access in this or
                // the next start.
                s.Save();
                return (true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return (false);
            }
        }

        /// <summary>
        /// Stellt die eingestellten Variablen wieder auf Live-Modus. Wird beim Initialisieren
        /// der Settings aufgerufen.
        /// </summary>
        /// <param name="unChecked">Wenn unChecked=true, dann wird ohne inTestMode-Prüfung gearbeitet (was nur initial beim Starten der Software der Fall sein sollte)</param>
        /// <returns>True, wenn es geklappt hat.</returns>
        public static Boolean DisableTestMode(Boolean unChecked = false)
        {
            try
            {
                // With unChecked=false nothing is changed or saved unless test mode is currently
                // detected, and the method then returns false, not an error.
                if ((unChecked == false) && (InTestMode() == false))
                    return (false);

                Log.Information("Disable testmode - back to normal");
                var s = Settings.Default;
                s.InTestMode = false;
                s.ResetLiveData = false;
                s.ShowMsgWebServerActive = true;
                s.ShowLegal = true;
                // The live values are written back to storage, so a crashed test run does not
                // leave the stored settings in test mode after the next initialisation.
                s.Save();
                return (true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return (false);
            }
        }

        #endregion
    }

    #endregion
}
