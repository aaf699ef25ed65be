/*
 * Writes, reads and deletes a value under a new key of the current user's registry. It also checks
 * that WatcherController reports a file created in a watched folder, and reports nothing more once
 * the watch is removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using global::Utils;
using Microsoft.Win32;
using TORBENIX.Basics;
using Xunit;

namespace BackEnd.Tests.Utils
{
    public class RegistryWatcherTests
    {
        [Fact]
        public void RegistryValuesAreWrittenReadBackAndDeleted()
        {
            // A new GUID per run keeps the key apart from earlier runs. DeleteSubKeyTree removes
            // the key at the end.
            var registry = new RegistryHelper(Registry.CurrentUser, @"Software\BackEndTests\" + Guid.NewGuid().ToString("N"));
            Assert.Null(registry.Read("Name"));
            Assert.True(registry.Write("Name", "value"));
            Assert.Equal("value", registry.Read("Name"));
            Assert.Equal(1, registry.ValueCount());
            Assert.True(registry.DeleteKey("Name"));
            Assert.Null(registry.Read("Name"));
            // Deleting a value that is already gone returns false.
            Assert.False(registry.DeleteKey("Name"));
            Assert.True(registry.DeleteSubKeyTree());
        }

        static bool WaitFor(Func<bool> condition)
        {
            // Up to 100 checks 50 ms apart, about five seconds, then one last check gives the
            // result.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void WatcherReportsAFileCreatedInTheFolderUntilItIsRemoved()
        {
            var folder = UtilsEnv.TempFolder();
            var watcher = new WatcherController();
            watcher.AddWatcher(folder);
            File.WriteAllText(Path.Combine(folder, "new.ts"), "x");
            Assert.True(WaitFor(() => watcher.GetChanges().OfType<FileSystemEventArgs>()
                .Any(e => e.ChangeType == WatcherChangeTypes.Created && e.Name == "new.ts")));

            watcher.RemoveWatcher(folder);
            // Once the watcher is removed, the count must stay the same across the new write and a
            // second of waiting.
            var count = watcher.GetChanges().Count;
            File.WriteAllText(Path.Combine(folder, "later.ts"), "x");
            Thread.Sleep(1000);
            Assert.Equal(count, watcher.GetChanges().Count);
        }
    }
}
