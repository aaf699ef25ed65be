/*
 * Tests SQLiteDatabase on temp files: schema creation on an empty file, path validation, the
 * singleton, backups, and the query and maintenance methods. Tests that point
 * Preferences.Settings.DatabasePath at their own file save the shared path first and restore it in
 * finally, because the singleton and later tests depend on it.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Utils;
using Xunit;

namespace BackEnd.Tests.Database
{
    [Collection("Global")]
    public class SQLiteDatabaseTests
    {
        [Fact]
        public void NewDatabaseFileGetsEveryTableFromTheScripts()
        {
            TestDb.Open();
            string shared = Preferences.Settings.DatabasePath;
            try
            {
                // A space in the path: the scripts still get it as one argument.
                string path = TestDb.NewFile("my films.db");
                Preferences.Settings.DatabasePath = path + ".missing";
                // A path to a file that does not exist is rejected.
                Assert.False(SQLiteDatabase.IsDbPathValid());
                Preferences.Settings.DatabasePath = path;
                // An existing but empty file is accepted.
                Assert.True(SQLiteDatabase.IsDbPathValid());

                // A new instance rather than the singleton, built from the output folder so the
                // constructor finds its scripts. It creates the schema in the empty file.
                SQLiteDatabase db = TestDb.InOutputFolder(() => new SQLiteDatabase());

                // sqlite_master lists every table that the scripts created.
                List<string> tables = db.GetDataTable("SELECT name FROM sqlite_master WHERE type = 'table';").Rows
                    .Cast<DataRow>().Select(r => (string)r[0]).ToList();
                foreach (string table in new[] { "dbo_drive", "dbo_directory", "dbo_person", "dbo_shutdown", "dbo_finalOption",
                    "Archive", "ArchiveMetadataHistory", "Meta", "Client", "User", "DboFile", "DboPatternDrive" })
                {
                    Assert.Contains(table, tables);
                }
            }
            finally
            {
                Preferences.Settings.DatabasePath = shared;
            }
        }

        [Fact]
        public void SqlInstanceKeepsAnsweringPastTenCalls()
        {
            TestDb.Open();
            // The loop goes well past ten calls, and every call must still return an instance.
            for (int i = 0; i < 25; i++)
            {
                Assert.NotNull(SQLiteDatabase.SqlInstance());
            }
        }

        [Fact]
        public void CreateBackupCopiesTheFileOnceInThirtyMinutes()
        {
            TestDb.Open();
            string shared = Preferences.Settings.DatabasePath;
            try
            {
                string path = TestDb.NewFile();
                // Three known bytes let the assertion below compare the copy byte for byte.
                File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
                Preferences.Settings.DatabasePath = path;

                Assert.True(SQLiteDatabase.CreateBackup());
                // The backup lands in the same folder as the database file, and there must be
                // exactly one.
                string backup = Assert.Single(Directory.GetFiles(Path.GetDirectoryName(path), "*.digiKam-database-backup"));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(backup));
                // A second call straight after the first returns false.
                Assert.False(SQLiteDatabase.CreateBackup());
            }
            finally
            {
                Preferences.Settings.DatabasePath = shared;
            }
        }

        [Fact]
        public void QueriesAndMaintenanceWorkOnTheSharedConnection()
        {
            SQLiteDatabase db = TestDb.Open();
            // Removes q rows left by earlier runs, so the row count checked below comes only from
            // this test.
            db.ExecuteNonQuery("DELETE FROM dbo_finalOption WHERE name LIKE 'q%';");

            // The apostrophe checks that Insert quotes values.
            Assert.True(db.Insert("dbo_finalOption", new Dictionary<string, string> { { "name", "q1" }, { "val", "it's" } }));
            Assert.True(db.Insert("dbo_finalOption", new Dictionary<string, string> { { "name", "q2" }, { "val", "b" } }));
            Assert.Equal("it's", db.ExecuteScalar("SELECT val FROM dbo_finalOption WHERE name = 'q1';"));
            Assert.True(db.Update("dbo_finalOption", new Dictionary<string, string> { { "val", "c" } }, "name = 'q1'"));
            Assert.Equal("c", db.GetDataTable("SELECT * FROM dbo_finalOption WHERE name = 'q1';").Rows[0]["val"]);
            Assert.True(db.Delete("dbo_finalOption", "name = 'q1'"));
            // q1 was deleted, so only q2 matches and ExecuteNonQuery reports 1 affected row.
            Assert.Equal(1, db.ExecuteNonQuery("UPDATE dbo_finalOption SET val = 'd' WHERE name LIKE 'q%';"));

            // ClearDB empties the tables whose names start with lowercase "dbo" only.
            db.Insert("DboFile", new Dictionary<string, string> { { "hash", "q" } });
            Assert.True(db.ClearDB());
            Assert.Equal("0", db.ExecuteScalar("SELECT COUNT(*) FROM dbo_finalOption;"));
            Assert.NotEqual("0", db.ExecuteScalar("SELECT COUNT(*) FROM DboFile;"));
            Assert.True(db.ClearTable("DboFile"));
            // The second ClearTable call, on a table that is now empty, returns false.
            Assert.False(db.ClearTable("DboFile"));

            db.CleanupDB();
            // DboFile was already emptied by ClearTable, and it stays at zero rows after
            // CleanupDB.
            Assert.Equal("0", db.ExecuteScalar("SELECT COUNT(*) FROM DboFile;"));
        }
    }
}
