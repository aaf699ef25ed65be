/*
 * These tests cover PowerShellTool's handling of disc images. MountIso mounts an image for a user
 * of the archive, shares it and creates a local user, while Unmount and UnmountAll undo that.
 * MountOnly and UnmountOnly mount without any share, and LoadIsoShareList rebuilds the tool's
 * mount list. Each test gets its own temp folder of zero-filled image files, and Dispose unmounts
 * everything before deleting the folder, so no mount carries into the next test. Names with an
 * apostrophe are passed through the tool's PowerShell calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackEnd.Tests.Database;
using Database;
using Xunit;
using PS = System.Management.Automation.PowerShell;
using Tool = PowerShellTool.PowerShellTool;

namespace BackEnd.Tests.PowerShell
{
    /// <summary>
    /// Runs against the stand-in for Windows PowerShell (stubs/PowerShell), whose mounted images and
    /// local users live in the process, like the tool's own mount list: one collection at a time.
    /// </summary>
    [Collection("Global")]
    public class PowerShellToolTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "iso-" + Guid.NewGuid().ToString("N"));

        public PowerShellToolTests() => Directory.CreateDirectory(folder);

        public void Dispose()
        {
            // Everything is unmounted before the folder is deleted, so no image in it is still
            // mounted.
            Tool.UnmountAll();
            Directory.Delete(folder, true);
        }

        private string Iso(string name)
        {
            string path = Path.Combine(folder, name);
            // The images are only 2048 zero bytes.
            File.WriteAllBytes(path, new byte[2048]);
            return path;
        }

        /// <summary>A user of the archive, as the tool gets it: a row of the database.</summary>
        private static DboUser User(string name)
        {
            SQLiteDatabase db = TestDb.Open();
            db.Insert("User", new Dictionary<string, string> { { "userName", name }, { "password", "pw'" + name } });
            // The inserted row is read back by id, so the DboUser holds what the tool would load
            // from the database.
            return new DboUser(int.Parse(db.ExecuteScalar("SELECT last_insert_rowid();")));
        }

        private static bool LocalUserExists(string name) =>
            PS.Create().AddScript("Get-LocalUser").Invoke().Any(u => u.ToString() == name);

        [Fact]
        public void MountIso_MountsTheImageSharesItAndListsIt()
        {
            string iso = Iso("film's.iso");
            DboUser user = User("o'share");

            Assert.True(Tool.MountIso(user, iso));

            string volume = Tool.GetIsoVolume(user.user_id);
            // The volume is a single drive letter.
            Assert.Equal(1, volume.Length);
            Assert.Contains(Tool.GetIsoMounts(), m => m.userId == user.user_id && m.isoPath == iso && m.isoVolume == volume);
            Assert.True(LocalUserExists("o'share"));
        }

        [Fact]
        public void MountIso_OfAnImageThatDoesNotMount_FailsAndListsNothing()
        {
            DboUser user = User("nomount");

            // An image that does not exist cannot be mounted, and it must leave no volume and no
            // list entry for the user.
            Assert.False(Tool.MountIso(user, Path.Combine(folder, "missing.iso")));

            Assert.Null(Tool.GetIsoVolume(user.user_id));
            Assert.DoesNotContain(Tool.GetIsoMounts(), m => m.userId == user.user_id);
        }

        [Fact]
        public void MountOnly_GivesADriveLetter_AndUnmountOnlyFreesTheImage()
        {
            string iso = Iso("only.iso");
            string volume = Tool.MountOnly(iso);
            Assert.Equal(1, volume.Length);

            Tool.UnmountOnly(iso);

            // Getting the same letter again shows that UnmountOnly freed it.
            Assert.Equal(volume, Tool.MountOnly(iso));
            Tool.UnmountOnly(iso);
        }

        [Fact]
        public void Unmount_And_UnmountAll_DismountTheImagesAndRemoveTheShareUsers()
        {
            string a = Iso("a.iso"), b = Iso("b.iso"), c = Iso("c.iso");
            DboUser first = User("first"), second = User("second"), third = User("third");
            Tool.MountIso(first, a);
            Tool.MountIso(second, b);
            Tool.MountIso(third, c);

            // Only the first user's mount and local user go away; the second stays mounted.
            Tool.Unmount(first.user_id);
            Assert.Null(Tool.GetIsoVolume(first.user_id));
            Assert.False(LocalUserExists("first"));
            Assert.NotNull(Tool.GetIsoVolume(second.user_id));
            Tool.UnmountAll();

            Assert.Empty(Tool.GetIsoMounts());
            Assert.False(LocalUserExists("third"));
            // After UnmountAll, each image can be mounted alone again.
            Assert.All(new[] { a, b, c }, iso => { Assert.Equal(1, Tool.MountOnly(iso).Length); Tool.UnmountOnly(iso); });
        }

        [Fact]
        public void LoadIsoShareList_AfterARestart_KnowsTheMountsAgain()
        {
            DboUser user = User("restart");
            Tool.MountIso(user, Iso("kept.iso"));
            string volume = Tool.GetIsoVolume(user.user_id);
            // Clearing the list GetIsoMounts returns empties the tool's record, as after a
            // restart; LoadIsoShareList must then rebuild it.
            Tool.GetIsoMounts().Clear();

            Tool.LoadIsoShareList();

            Assert.Equal(volume, Tool.GetIsoVolume(user.user_id));
        }
    }
}
