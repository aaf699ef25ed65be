/*
 * Checks that Log drops lines below the level set before its first write, writes the kept levels
 * with their tags, and writes TimeTracer blocks only once the level admits them. Everything goes
 * to BackEnd.log in a temporary folder. The folder setting is swapped in and put back afterwards,
 * and Log.Setup runs again so later tests log to the usual place.
 */
using System.IO;
using System.Reflection;
using global::Utils;
using Xunit;

namespace BackEnd.Tests.Utils
{
    /// <summary>
    /// In the shared collection, so no other test of that collection runs while the log folder
    /// setting is swapped.
    /// </summary>
    [Collection("Global")]
    public class LogTests
    {
        [Fact]
        public void WritesFromTheMaxLevelOnLandInTheLogFileOfTheConfiguredFolder()
        {
            var folder = UtilsEnv.TempFolder();
            var old = Preferences.Settings.LogfilesFolder;
            Preferences.Settings.LogfilesFolder = folder;
            // Setting the private static initialized flag to false makes the next Write set the
            // log up again, now in the temporary folder.
            try
            {
                // As after a start: the first write sets the log up and keeps the level set before.
                typeof(Log).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                Log.SetMaxLogLevel(Log.Level.Warning);
                Log.Write(Log.Level.Debug, "debug line");
                Log.Write(Log.Level.Info, "info line");
                // The argument is formatted into the text, so the file must hold "WARN  warning
                // 1", with two spaces after the tag.
                Log.Write(Log.Level.Warning, "warning {0}", 1);
                Log.Write(Log.Level.ERROR, "error line");
                Log.Write(Log.Level.Fatal, "fatal line");
                // At Warning the timing of this block is not written.
                using (new TimeTracer("a block"))
                {
                }
                // After lowering the level to Info, the second block is written with its duration
                // as four-digit hours, then minutes, seconds and milliseconds.
                Log.SetMaxLogLevel(Log.Level.Info);
                using (new TimeTracer("another block"))
                {
                }
                var text = File.ReadAllText(Path.Combine(folder, "BackEnd.log"));
                Assert.DoesNotContain("debug line", text);
                Assert.DoesNotContain("info line", text);
                Assert.Contains("WARN  warning 1", text);
                Assert.Contains("ERROR error line", text);
                Assert.Contains("FATAL fatal line", text);
                Assert.DoesNotContain("'a block'", text);
                Assert.Matches(@"Block/Section 'another block' measured to \d{4}:\d\d:\d\d\.\d{3}", text);
            }
            finally
            {
                Preferences.Settings.LogfilesFolder = old;
                // Setup applies the restored folder.
                Log.Setup();
            }
        }
    }
}
