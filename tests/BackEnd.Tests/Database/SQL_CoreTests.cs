/*
 * Checks SQL_Core's static query helpers and the path helpers in Utils.IO. ReadQuery returns a
 * list of rows keyed by column name; when there are no rows, or the query fails, it returns a
 * single row whose "result" entry holds "no data" or an error message. The path test expects drive
 * paths, UNC shares and Unix paths each to yield their own root, and "/" to appear in the drive
 * list.
 */
using Database;
using Xunit;

namespace BackEnd.Tests.Database
{
    [Collection("Global")]
    public class SQL_CoreTests
    {
        [Fact]
        public void ReadQueryTellsRowsNoDataAndErrorsApart()
        {
            TestDb.Open();
            // The batch inserts a row and then selects its rowid, which ExecuteQuery returns as an
            // int.
            int id = SQL_Core.ExecuteQuery("INSERT INTO Client (name, flags) VALUES ('core', 0); SELECT LAST_INSERT_ROWID()");
            Assert.True(id > 0);

            Assert.Equal("core", SQL_Core.ReadQuery("SELECT * FROM Client WHERE client_id = " + id)[0]["name"]);
            Assert.Equal("no data", SQL_Core.ReadQuery("SELECT * FROM Client WHERE client_id = -1")[0]["result"]);
            Assert.StartsWith("Error when accessing database.", SQL_Core.ReadQuery("SELECT * FROM NoSuchTable")[0]["result"]);
        }

        [Fact]
        public void PathDelimiterRootPathAndDriveListFollowThisMachine()
        {
            bool isUnc;
            Assert.Equal('\\', global::Utils.IO.PathDelimiter(@"C:\films\a.ts", out isUnc));
            Assert.False(isUnc);
            Assert.Equal(@"C:\", global::Utils.IO.GetRootPath(@"C:\films\a.ts", isUnc));

            Assert.Equal('\\', global::Utils.IO.PathDelimiter(@"\\nas\share\a.ts", out isUnc));
            Assert.True(isUnc);
            Assert.Equal(@"\\nas\share\", global::Utils.IO.GetRootPath(@"\\nas\share\a.ts", isUnc));

            Assert.Equal('/', global::Utils.IO.PathDelimiter("/mnt/films/a.ts", out isUnc));
            Assert.Equal("/", global::Utils.IO.GetRootPath("/mnt/films/a.ts", isUnc));
            Assert.Contains(global::Utils.IO.GetDriveList(), d => d.driveLetter == global::Utils.IO.GetRootPath("/mnt/films/a.ts", isUnc));
        }
    }
}
