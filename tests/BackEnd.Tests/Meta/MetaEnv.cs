/*
 * These helpers back the Meta test classes: temporary folders under one root per test run, the
 * shared test database, and Meta rows that an Archive row references. TmdbStub is a test fixture
 * that runs a Python HTTP server, reads the base URL it prints, and points the Tmdb settings at
 * it. NewImageFolder and TmdbStub change process-wide Preferences.Settings, so tests using them
 * rely on not running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Utils;

namespace BackEnd.Tests.Meta
{
    /// <summary>
    /// Temp folders and the shared SQLite database for the metadata tests.
    /// </summary>
    static class MetaEnv
    {
        /// <summary>
        /// The GUID gives each test run its own root under the temp folder.
        /// </summary>
        static readonly string root = Path.Combine(Path.GetTempPath(), "meta-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// CallerFilePath supplies the compile-time path of the calling source file. From
        /// tests/BackEnd.Tests/Meta, three levels up reach the repository root, which also requires
        /// that path to exist when the tests run.
        /// </summary>
        public static string RepoRoot([CallerFilePath] string file = "")
            => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "..", ".."));

        public static string NewFolder(string name = "")
        {
            // The GUID level keeps repeated names such as "img" apart. An empty name yields just
            // the GUID folder.
            var dir = Path.Combine(root, Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A fresh image folder, set as the ImageFolder setting.</summary>
        public static string NewImageFolder()
        {
            var dir = NewFolder("img");
            Preferences.Settings.ImageFolder = dir;
            return dir;
        }

        public static SQLiteDatabase Db() => Database.TestDb.Open();

        /// <summary>
        /// A Meta row with an Archive row that references it; returns the meta_id, which is above
        /// Int16.MaxValue when asked.
        /// </summary>
        public static int AddArchivedMeta(string name, string coverPath, bool bigId = false)
        {
            var db = Db();
            var m = new global::Database.DboMeta { name = name, nameSub = "", coverPath = coverPath };
            if (bigId)
            {
                // The new id is the current maximum plus 32768; in an empty table that is 32768,
                // one above Int16.MaxValue. The bare row is inserted first, so Save runs on an
                // object whose meta_id already exists in the table.
                m.meta_id = int.Parse(db.ExecuteScalar("SELECT IFNULL(MAX(meta_id), 0) + 32768 FROM Meta"));
                db.Insert("Meta", new Dictionary<string, string> { { "meta_id", m.meta_id.ToString() } });
            }
            m.Save();
            // The Archive row is what makes the Meta count as referenced, for example to
            // HelperImageCleaner.
            db.Insert("Archive", new Dictionary<string, string> { { "meta_id", m.meta_id.ToString() } });
            return m.meta_id;
        }
    }

    /// <summary>
    /// Runs stubs/TheMovieDb/tmdb_server.py on a free loopback port and points the settings at it.
    /// </summary>
    public sealed class TmdbStub : IDisposable
    {
        readonly Process process;
        public readonly string BaseUrl;

        public TmdbStub()
        {
            var script = Path.Combine(MetaEnv.RepoRoot(), "stubs", "TheMovieDb", "tmdb_server.py");
            // This needs python3 on the PATH. "--port 0" leaves the choice of port to the server,
            // which prints its base URL as the first line of output.
            process = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" --port 0")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // The line is read on a separate task so that a silent server cannot block the wait
            // beyond 15 seconds. A null result means output ended before any line was printed.
            var firstLine = Task.Run(() => process.StandardOutput.ReadLine());
            if (!firstLine.Wait(15000) || firstLine.Result == null)
            {
                // The process is stopped before throwing so it does not outlive the failed
                // fixture.
                Dispose();
                throw new InvalidOperationException("TheMovieDb stand-in did not start");
            }
            BaseUrl = firstLine.Result;
            // Tests build expected cover paths as BaseUrl + "/t/p/original/…", which matches this
            // image setting.
            Preferences.Settings.TmdbApiPath = BaseUrl + "/3";
            Preferences.Settings.TmdbImagePath = BaseUrl + "/t/p/original";
        }

        public void Dispose()
        {
            // Closing standard input is the only signal sent to the server. If it has not exited
            // after 5 seconds, it is killed.
            process.StandardInput.Close();
            if (!process.WaitForExit(5000)) process.Kill();
            process.Dispose();
        }
    }
}
