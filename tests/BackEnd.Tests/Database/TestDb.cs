using System;
using System.IO;
using BackEnd.Tests.Utils;
using Utils;

namespace BackEnd.Tests.Database
{
    /// <summary>
    /// The shared database of the test process: SqlInstance on an empty file in a temp folder,
    /// whose schema the scripts build through stubs/bin/cmd and Debian's sqlite3.
    /// </summary>
    static class TestDb
    {
        public static SQLiteDatabase Open()
        {
            return SQLiteDatabase.SqlInstance() ?? InOutputFolder(() =>
            {
                Preferences.Settings.DatabasePath = NewFile();
                return SQLiteDatabase.SqlInstance();
            });
        }

        /// <summary>
        /// An empty file in a new temp folder.
        /// </summary>
        public static string NewFile(string name = "test.db")
        {
            string path = Path.Combine(UtilsEnv.TempFolder(), name);
            File.WriteAllBytes(path, new byte[0]);
            return path;
        }

        /// <summary>
        /// Runs a database constructor as the program does: from the program folder (it finds
        /// DB\getdbpath there, and leaves the current folder at DB), with the stand-ins first on PATH.
        /// </summary>
        public static T InOutputFolder<T>(Func<T> create)
        {
            UtilsEnv.UseStandIns();
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                return create();
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }
    }
}
