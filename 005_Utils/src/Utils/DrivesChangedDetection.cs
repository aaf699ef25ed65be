/*
 * Starts a WMI watcher for volumes arriving or being removed and passes each event to the given
 * handler; StopDrivesChangedDetection stops and disposes it.
 */
using System.Management;

namespace Utils {

    public class DrivesChangedDetection {

        /// <summary>
        /// Static, so constructing a second instance replaces the watcher that the stop method acts
        /// on.
        /// </summary>
        private static ManagementEventWatcher watcher;
        public static void StopDrivesChangedDetection()	{
            if (watcher == null) return;
            watcher.Stop();
            watcher.Dispose();
        }

        public DrivesChangedDetection(EventArrivedEventHandler watcher_EventArrived){
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2 OR EventType = 3");
            watcher = new ManagementEventWatcher(query);
            watcher.EventArrived += watcher_EventArrived;
            watcher.Start();
        }
    }
}
