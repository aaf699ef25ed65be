/*
 * Starts a WMI watcher for volume arrival events only and passes each one to the given handler;
 * StopVolumeChangedDetection stops and disposes it.
 */
using System.Management;

namespace Utils {
    public class VolumeChangedDetection {        
        public VolumeChangedDetection(EventArrivedEventHandler watcher_EventArrived) {
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2");
            watcher = new ManagementEventWatcher(query);
            watcher.EventArrived += watcher_EventArrived;
            watcher.Start();
        }
        /// <summary>
        /// Static, so a later instance replaces the watcher that the stop method acts on.
        /// </summary>
        private static ManagementEventWatcher watcher;
        public static void StopVolumeChangedDetection() {
            if (watcher == null) return;
            watcher.Stop();
            watcher.Dispose();
        }
    }

}
