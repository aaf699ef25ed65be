/*
 * Exercises the database object classes against the shared test database: clients, drives,
 * shutdown schedules, persons, demo validity, file hashes, saved searches, meta records and users.
 * Most tests call TestDb.Open and make their keys unique with a fresh GUID or the current ticks,
 * so rows left by earlier runs cannot match. The demo test deletes its single option row before
 * and after running. The shutdown test runs in a second AppDomain and checks the logged program
 * call rather than the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackEnd.Tests.Utils;
using Calrizo;
using Database;
using Datafile;
using Xunit;

namespace BackEnd.Tests.Database
{
    /// <summary>
    /// Joins the Global collection, so it runs one class at a time with the others that share the
    /// singleton database and settings.
    /// </summary>
    [Collection("Global")]
    public class DboTests
    {
        /// <summary>
        /// Ordered so the index equals the DayOfWeek value, with Sunday at 0. The names are the
        /// DboShutdown field names that the schedule test sets by reflection.
        /// </summary>
        private static readonly string[] Days = { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };

        [Fact]
        public void ClientIsFoundAgainByMacOrIpAndKeepsItsFlag()
        {
            TestDb.Open();
            // The GUID makes the mac unique per run. The IP reuses its first six characters, so
            // the IP is unique as well.
            string mac = Guid.NewGuid().ToString("N");
            string ip = "127.0.0." + mac.Substring(0, 6);
            DboClient client = new DboClient { name = "TV", ip = ip, mac = mac };
            client.SetFlag(DboClient.FLAG.IsHsUpnpPlayer, true);
            int id = client.Save();
            Assert.True(id > 0);

            // Same mac with a different IP resolves to the first row: Save returns the existing id
            // instead of inserting a new one.
            Assert.Equal(id, new DboClient { name = "TV2", ip = ip + "9", mac = mac, flags = client.flags }.Save());
            // With an empty mac the match has to come from the IP, which here is the ip + "9"
            // stored by the previous save. The id stays the same and the name becomes TV3.
            Assert.Equal(id, new DboClient { name = "TV3", ip = ip + "9", mac = "", flags = client.flags }.Save());

            DboClient loaded = new DboClient(id);
            Assert.Equal("TV3", loaded.name);
            Assert.Empty(loaded.GUI_userIds);
            // The flags were passed along in both re-saves, so the flag set before the first Save
            // is still on.
            Assert.True(loaded.GetFlag(DboClient.FLAG.IsHsUpnpPlayer));
            loaded.SetFlag(DboClient.FLAG.IsHsUpnpPlayer, false);
            Assert.False(loaded.GetFlag(DboClient.FLAG.IsHsUpnpPlayer));
        }

        [Fact]
        public void ClientIsDeletedByItsIdOnly()
        {
            TestDb.Open();
            string mac = Guid.NewGuid().ToString("N");
            DboClient client = new DboClient { name = "TV", ip = "127.0.0." + mac.Substring(0, 6), mac = mac };
            int id = client.Save();

            // An id of -1 matches no row, so Delete reports false and the saved client survives.
            Assert.False(new DboClient { client_id = -1 }.Delete());
            Assert.Equal(id, new DboClient(id).client_id);
            Assert.True(client.Delete());
            // Loading an id that no longer exists leaves client_id at 0.
            Assert.Equal(0, new DboClient(id).client_id);
        }

        [Fact]
        public void DriveIsSavedLoadedAndDeleted()
        {
            TestDb.Open();
            string hash = Guid.NewGuid().ToString("N");
            Assert.True(new DboDrive { hashHdd = hash, volumeName = "Data", size = "42", isNetDrive = true }.Save());

            DboDrive drive = new DboDrive(hash);
            Assert.Equal("Data", drive.volumeName);
            Assert.Equal("42", drive.size);
            Assert.True(drive.isNetDrive);
            Assert.True(drive.Delete());
            // Loading a hash with no row leaves hashHdd null.
            Assert.Null(new DboDrive(hash).hashHdd);
        }

        [Fact]
        public void ShutdownScheduleGivesTheNextSetTime()
        {
            TestDb.Open();
            DboShutdown schedule = new DboShutdown();
            int today = (int)DateTime.Now.DayOfWeek;
            // set(days, time) writes the field of the weekday that many days after today. The
            // modulo wraps: on a Friday (5), days = 2 gives index 0, sunday.
            Action<int, string> set = (days, time) => typeof(DboShutdown).GetField(Days[(today + days) % 7]).SetValue(schedule, time);
            for (int days = 0; days < 7; days++)
            {
                set(days, null);
            }
            // The all-null schedule is saved so that a freshly constructed DboShutdown reads it
            // back.
            Assert.True(schedule.Save());

            // NULL cells are skipped; with no day set the result is now plus one day.
            DateTime before = DateTime.Now;
            Assert.InRange(new DboShutdown().GetUpcommingDatetime(), before.AddDays(1), DateTime.Now.AddDays(1));

            set(0, "00:00");
            set(2, "10:00");
            // Today's 00:00 has already passed and is skipped, so the next time is two days on at
            // 10:00. These set calls change only the in-memory object.
            Assert.Equal(DateTime.Today.AddDays(2).AddHours(10), schedule.GetUpcommingDatetime());
            set(1, "06:00");
            // The 06:00 entry tomorrow is earlier than the one two days on, so it wins.
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(6), schedule.GetUpcommingDatetime());
            set(1, "");
            set(2, "");
            // Only today's 00:00 is left. Its next occurrence is the same weekday a week later, at
            // midnight.
            Assert.Equal(DateTime.Today.AddDays(7), schedule.GetUpcommingDatetime());
        }

        /// <summary>
        /// Runs in its own AppDomain, whose unloading stops the shutdown sequence thread that
        /// TryShutdownNow starts.
        /// </summary>
        [Fact]
        public void TryShutdownNowReachesTheShutdownStandIn()
        {
            // Puts the test programs first on PATH and returns the file that the assertion at the
            // end reads the recorded calls from.
            string calls = UtilsEnv.UseStandIns();
            string first = Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator)[0];
            Assert.True(File.Exists(Path.Combine(first, "shutdown")));

            // Reuses this domain's setup information, so the new domain resolves the same
            // assemblies from the same folder.
            AppDomain domain = AppDomain.CreateDomain("shutdown", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Static fields exist once per AppDomain. The callback therefore sets goShutdown
                // and reads TryShutdownIsActive inside the new domain, and hands the flag back
                // through SetData and GetData.
                domain.DoCallBack(TryShutdownNow);
                Assert.Equal(true, domain.GetData("active"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
            // Exactly one program call, with exactly these arguments, must have been logged.
            Assert.Equal(new[] { "shutdown /s /t 60" }, File.ReadAllLines(calls));
        }

        private static void TryShutdownNow()
        {
            HDCmd.goShutdown = true;
            DboShutdown.TryShutdownNow();
            AppDomain.CurrentDomain.SetData("active", DboShutdown.TryShutdownIsActive);
        }

        [Fact]
        public void PersonIsSavedFoundListedAndDeleted()
        {
            TestDb.Open();
            string sourceId = Guid.NewGuid().ToString("N");
            // The apostrophe in the name checks that values are quoted when they are written into
            // SQL.
            DboPerson person = new DboPerson { source = "TheMovieDb", source_id = sourceId, name = "O'Hara", imagePath = "/a.jpg" };
            // Save returns 1 for the insert and fills person_id on the same object.
            Assert.Equal(1, person.Save());
            Assert.True(person.person_id > 0);

            Assert.Equal(person.person_id, new DboPerson("TheMovieDb", sourceId).person_id);
            Assert.Equal("O'Hara", new DboPerson(person.person_id).name);
            // "none" matches no row, so exactly one person comes back from the two source ids.
            Assert.Equal("O'Hara", Assert.Single(DboPerson.GetDboPersonList("TheMovieDb", new List<string> { sourceId, "none" })).name);
            Assert.True(person.Delete());
            Assert.Equal(0, new DboPerson("TheMovieDb", sourceId).person_id);
        }

        [Fact]
        public void DemoValidityIsWrittenOnceAndExpiresAtItsDate()
        {
            SQLiteDatabase db = TestDb.Open();
            // Removes any existing row so that the first SetDemoValidity call writes a fresh one.
            db.ExecuteNonQuery("DELETE FROM dbo_finalOption WHERE name = 'validDemo';");
            try
            {
                DbHelper.SetDemoValidity();
                string valid = db.ExecuteScalar("SELECT val FROM dbo_finalOption WHERE name = 'validDemo';");
                // A second call must neither add a row nor change the stored date.
                DbHelper.SetDemoValidity();
                Assert.Equal("1", db.ExecuteScalar("SELECT COUNT(*) FROM dbo_finalOption WHERE name = 'validDemo';"));
                Assert.Equal(valid, db.ExecuteScalar("SELECT val FROM dbo_finalOption WHERE name = 'validDemo';"));
                Assert.False(DbHelper.DemoExpired());

                // Moving the stored date to today makes DemoExpired true, so the demo counts as
                // ended on the date itself.
                db.Update("dbo_finalOption", new Dictionary<string, string> { { "val", DateTime.Today.ToString("yyyy-MM-dd") } }, "name = 'validDemo'");
                Assert.True(DbHelper.DemoExpired());
            }
            finally
            {
                // Removes the row again, so later tests never see a demo date.
                db.ExecuteNonQuery("DELETE FROM dbo_finalOption WHERE name = 'validDemo';");
            }
        }

        [Fact]
        public void FileExistsFindsAKnownFileHash()
        {
            SQLiteDatabase db = TestDb.Open();
            // Ticks serve as a hash no earlier run has stored. hash + 1 is never inserted, so it
            // gives the negative case.
            long hash = DateTime.Now.Ticks;
            db.Insert("DboFile", new Dictionary<string, string> { { "hash", hash.ToString() } });
            Assert.True(DbHelper.FileExists(0, hash));
            Assert.False(DbHelper.FileExists(0, hash + 1));
        }

        [Fact]
        public void SavedSearchComesBackAndGivesValidSql()
        {
            SQLiteDatabase db = TestDb.Open();
            // SearchListObj.list is static, shared state. The test replaces it with a single item.
            SearchListObj.list = new List<SearchListItemObj>
            {
                new SearchListItemObj
                {
                    name = "big",
                    user_id_list = new List<int> { 3 },
                    siParams = new List<SearchItemParamObj>
                    {
                        new SearchItemParamObj { AndOr = "", SearchFor = "size", Operator = ">=", Value = "0", ValueDatatype = "NUMERIC" },
                        new SearchItemParamObj { AndOr = "", SearchFor = "Limit", Operator = "", Value = "5", ValueDatatype = "NUMERIC" },
                        new SearchItemParamObj { AndOr = "AND", SearchFor = "store_typ", Operator = "<>", Value = "it's", ValueDatatype = "TEXT" },
                    }
                }
            };
            SearchListObj.Save();
            // Emptying the list before Load means the assertions below only see what came back
            // from storage.
            SearchListObj.list = new List<SearchListItemObj>();
            SearchListObj.Load();

            SearchListItemObj item = Assert.Single(SearchListObj.list);
            Assert.Equal("big", item.name);
            Assert.Equal(new List<int> { 3 }, item.user_id_list);
            Assert.Equal("it's", item.siParams[2].Value);
            // GetDataTable returns the columns even when no row matches, so this only proves that
            // SQLite accepts the clause built by GetQueryStr.
            Assert.NotEmpty(db.GetDataTable("SELECT * FROM Archive WHERE " + item.GetQueryStr()).Columns);
        }

        [Fact]
        public void MetaIsSavedAndLoadedById()
        {
            SQLiteDatabase db = TestDb.Open();
            DateTime published = new DateTime(2001, 2, 3);
            DboMeta meta = new DboMeta { name = "Show", nameSub = "Pilot", type = DboMeta.Type.EpisodeSeries, seriesSeasonNo = 2, seriesEpisodeNo = 5, published = published, fsk = 12, averageVote = 75, actors = "|A|" };
            Assert.True(meta.Save());
            Assert.True(meta.meta_id > 0);

            DboMeta loaded = new DboMeta(meta.meta_id);
            // Packing the expected and loaded fields into arrays compares all nine in a single
            // assertion.
            Assert.Equal(new object[] { "Show", "Pilot", DboMeta.Type.EpisodeSeries, 2, 5, published, 12, 75, "|A|" },
                new object[] { loaded.name, loaded.nameSub, loaded.type, loaded.seriesSeasonNo, loaded.seriesEpisodeNo, loaded.published, loaded.fsk, loaded.averageVote, loaded.actors });

            // The row count before the quick save shows that it updates in place rather than
            // inserting.
            string count = db.ExecuteScalar("SELECT COUNT(*) FROM Meta;");
            loaded.quickSave = true;
            loaded.coverUpdateTime = new DateTime(2020, 1, 1, 10, 0, 0);
            Assert.True(loaded.Save());
            Assert.Equal(count, db.ExecuteScalar("SELECT COUNT(*) FROM Meta;"));
            Assert.Equal(loaded.coverUpdateTime, new DboMeta(meta.meta_id).coverUpdateTime);
        }

        [Fact]
        public void UserIsLoadedById()
        {
            SQLiteDatabase db = TestDb.Open();
            // Values are inserted as raw text, so DboUser must parse "12", "True" and the date
            // string into typed fields.
            db.Insert("User", new Dictionary<string, string> { { "userName", "kid" }, { "fskLimit", "12" }, { "fskLimitByAge", "True" }, { "birthday", "2010-05-01 00:00:00" } });
            // last_insert_rowid on the same connection gives the id of the row just inserted.
            int id = int.Parse(db.ExecuteScalar("SELECT last_insert_rowid();"));

            DboUser user = new DboUser(id);
            Assert.Equal(id, user.user_id);
            Assert.Equal("kid", user.userName);
            Assert.Equal(12, user.fskLimit);
            Assert.True(user.fskLimitByAge);
            Assert.Equal(new DateTime(2010, 5, 1), user.birthday);
        }
    }
}
