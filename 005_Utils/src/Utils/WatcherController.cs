/*
 * Keeps a set of recursive directory watchers and records each create, delete and rename event
 * they raise in one shared list. Watcher callbacks run on other threads, so every add to and copy
 * of that list happens under a lock on the list itself. Callers add watchers by path, remove them
 * by the same path string, and poll GetChanges for a snapshot; this class never clears recorded
 * events.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Utils
{
    public class WatcherController
    {
        /// <summary>
        /// Holds FileSystemEventArgs and RenamedEventArgs in arrival order; it also serves as the
        /// lock object.
        /// </summary>
        private List<EventArgs> _changes;
        private List<FileSystemWatcher> _watchers; 
        
        public WatcherController()
        {
            _changes = new List<EventArgs>();
            _watchers = new List<FileSystemWatcher>();
        }

        /// <summary>
        /// add a new directory watcher
        /// </summary>
        /// <param name="path"></param>
        public void AddWatcher(string path)
        {
            // Watches only file-name and creation-time changes, including subfolders; only
            // Created, Deleted and Renamed get handlers.
            var fileWatcher = new FileSystemWatcher(path)
                                  {
                                      NotifyFilter = NotifyFilters.FileName | NotifyFilters.CreationTime,
                                      IncludeSubdirectories = true
                                  };
                                  
            fileWatcher.Created += OnChanged;
            fileWatcher.Deleted += OnChanged;
            fileWatcher.Renamed += OnRenamed;
            // Events flow only from here on, after the handlers are attached.
            fileWatcher.EnableRaisingEvents = true;
            _watchers.Add(fileWatcher);
        }

        /// <summary>
        /// remove the watcher associated with this path
        /// </summary>
        /// <param name="path"></param>
        public void RemoveWatcher(string path)
        {
            foreach (var fileSystemWatcher in _watchers)
            {
                // Compares the string with the watcher's Path ordinally, so the same spelling
                // given to AddWatcher must be used.
                if (fileSystemWatcher.Path != path)
                {
                    continue;
                }
                // The break right after Remove ends the loop before the enumerator moves on, which
                // would otherwise throw because the list changed.
                _watchers.Remove(fileSystemWatcher);
                fileSystemWatcher.Dispose();
                break;
            }
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            lock (_changes) _changes.Add(e);
        }

        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            lock (_changes) _changes.Add(e);
        }

        /// <summary>
        /// retrieve a copy of the list of changes, as the watchers add to it from other threads
        /// </summary>
        /// <returns></returns>
        public List<EventArgs> GetChanges()
        {
            // A copy lets callers iterate while watchers keep adding.
            lock (_changes) return new List<EventArgs>(_changes);
        }

    }
}
