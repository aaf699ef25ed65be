/*
 * Finds the drives behind the system's drive letters and builds a DriveInfoObj for each, with
 * volume name, volume serial, size and a network flag. GetAllDrivesInfo takes a WMI snapshot of
 * disks, partitions and logical disks, then calls GetDriveInfo per letter, which matches the
 * volume serial read through GetVolumeInformation against that snapshot. The finished list and its
 * time stay in static fields, and later calls return the list unless the drive held in the
 * one-slot DriveCache is missing from it. A letter that cannot be matched ends in an exception
 * with the message "OTZ3", which the scan catches and skips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Management;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

namespace Utils {

    /// <summary>
    /// As GetDriveInfo fills it, model, serial, physical_serial and physical_signature are empty,
    /// and size is empty for network drives and for drives that are not ready.
    /// </summary>
    public class DriveInfoObj {
        public string physical_signature;
        public string physical_serial;
        public string logical_volSerial;
        public string volumeName;
        public string size;
        public string model;
        public string serial;
        public string tmpLetter;
        public bool isNetDrive;
        public string label { get { return volumeName; } }
        public string driveLetter { get { return tmpLetter; } }

        /// <summary>
        /// Hashes what identifies the drive, as GetAllDrivesInfo compares drives: signature and
        /// volume serial, or the letter of a network drive.
        /// </summary>
        public override int GetHashCode() {
            return (isNetDrive ? tmpLetter : physical_signature + "|" + logical_volSerial).GetHashCode();
        }
    }

    public class DriveInfo {
        /// <summary>
        /// Fills the volume name, serial, maximum component length, flags and file system name for
        /// a root path such as "C:\"; a nonzero return means success.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        static extern int GetVolumeInformation(
           string drive,
           StringBuilder volumeName,
           uint volumeNameSize,
           ref uint volumeSerialNumber,
           ref uint maximumComponentLength,
           ref uint fileSystemFlags,
           StringBuilder fileSystemName,
           uint fileSystemNameSize);

        private static List<DriveInfoObj> allDrivesInfo;
        /// <summary>
        /// Set only after a scan completes; while false, GetDriveInfo skips its DriveCache shortcut
        /// and GetAllDrivesInfo scans again.
        /// </summary>
        private static bool allDrivesInfoFound = false;
        private static DateTime allDrivesInfoCacheDatetime;
        /// <summary>
        /// A disk with its partitions, and each partition with its logical disks, as WMI relates
        /// them; GetDriveInfo walks this tree to find a letter.
        /// </summary>
        private class DriveWmiData {
            public ManagementObject drive;
            public List<PartitionWmiData> partitions;
        }

        private class PartitionWmiData {
            public ManagementObject partition;
            public List<ManagementBaseObject> logicalDisks;
        }
        /// <summary>
        /// Replaced at the start of each full scan and kept between calls; GetDriveInfo starts a
        /// scan only while it is null.
        /// </summary>
        private static List<DriveWmiData> allDrivesWmiData;

        /// <summary>
        /// Scans again when forceRescan is true, when no scan has completed, or when the cached
        /// drive is no longer in the list.
        /// </summary>
        public static List<DriveInfoObj> GetAllDrivesInfo(bool forceRescan) {
            
            System.IO.DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();

            if (allDrivesInfoFound && forceRescan==false) {

                // Because DriveCache holds one letter, at most one ready drive finds an entry here
                // and is checked against the list; the others are skipped.
                foreach (System.IO.DriveInfo drive in allDrives) {
                    if (!drive.IsReady) continue;

                    string item = drive.Name.Substring(0, 1);
                    DriveInfoObj obj;
                    obj = DriveCache.Get(item);
                    if (obj == null) continue;

                    // Network drives are compared by letter, others by signature and volume
                    // serial; since GetDriveInfo leaves physical_signature empty, this comes down
                    // to the volume serial.
                    if (allDrivesInfo.Exists(d => {
                        if (d.isNetDrive == false) {
                            return (d.physical_signature == obj.physical_signature && d.logical_volSerial == obj.logical_volSerial);
                        } else {
                            return (d.tmpLetter == obj.tmpLetter);
                        }
                    }) == false) {
                        // Clearing the flag first makes GetDriveInfo skip its DriveCache shortcut
                        // during the rescan, so every letter is looked up in the new snapshot.
                        allDrivesInfoFound = false;
                        return GetAllDrivesInfo(true);
                    }
                }

                return allDrivesInfo;
            }

            List<DriveInfoObj> result = new List<DriveInfoObj>();
            ManagementClass mc = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection moc = mc.GetInstances();
            
            // Assigned before the per-letter loop below, so the GetDriveInfo calls there find a
            // snapshot and do not start a scan of their own.
            allDrivesWmiData = new List<DriveWmiData>();
            foreach (ManagementObject d in moc) {
                DriveWmiData driveWmi = new DriveWmiData();
                driveWmi.drive = d;
                driveWmi.partitions = new List<PartitionWmiData>();
                foreach (ManagementObject b in d.GetRelated("Win32_DiskPartition")) {
                    PartitionWmiData partitionWmi = new PartitionWmiData();
                    partitionWmi.partition = b;
                    partitionWmi.logicalDisks = new List<ManagementBaseObject>();
                    foreach (ManagementBaseObject e in b.GetRelated("Win32_LogicalDisk")) {
                        partitionWmi.logicalDisks.Add(e);
                    }
                    driveWmi.partitions.Add(partitionWmi);
                }
                allDrivesWmiData.Add(driveWmi);
            }

            // Includes drives that are not ready, with no size as TotalSize throws on them. A letter
            // GetDriveInfo cannot identify (not held by the WMI snapshot, e.g. an optical drive) is
            // left out.
            foreach (System.IO.DriveInfo drive in allDrives) {
                DriveInfoObj obj;
                try {
                    obj = GetDriveInfo(drive.Name.Substring(0,1));
                } catch (Exception e) when (e.Message == "OTZ3") {
                    continue;
                }
                if (obj.isNetDrive || !drive.IsReady)
                    obj.size = "";
                else
                    obj.size = drive.TotalSize.ToString();
                result.Add(obj);
            }
            
            // Time, list and flag are set together at the end, so an exception part-way leaves
            // allDrivesInfo as it was.
            allDrivesInfoCacheDatetime = DateTime.Now;
            allDrivesInfo = result;
            allDrivesInfoFound = true;
            return result;
        }

        /// <summary>
        /// Takes a letter such as "C" without colon. It returns the DriveCache entry when that is
        /// under two minutes old and a scan is complete, otherwise matches the letter in the WMI
        /// snapshot, then tries network drives from the last list.
        /// </summary>
        public static DriveInfoObj GetDriveInfo(string volume) {
           
            DriveInfoObj obj;
            DateTime now = DateTime.Now;
            TimeSpan elapsed = now.Subtract(allDrivesInfoCacheDatetime);
            if (elapsed.TotalMinutes < 2.0) {
                obj = DriveCache.Get(volume);
                if (obj != null && allDrivesInfoFound) {
                    return obj;
                }
            }

            // Runs only while no scan has built a snapshot; that scan calls back into this method,
            // which by then finds allDrivesWmiData set.
            if (allDrivesWmiData == null) {
                GetAllDrivesInfo(true);
            }

            bool isNet;
            uint val01, val02, val03;
            StringBuilder val04;
            
            obj = new DriveInfoObj();
            obj.tmpLetter = volume;
            obj.volumeName = GetVolumeName(obj.tmpLetter);
            isNet = false;

            obj.logical_volSerial = "";
            
            val04 = new StringBuilder(256);
            val01 = 0;
            val02 = 0;
            val03 = 0;
            // Only the serial is needed, so no name buffer is passed; it is formatted as eight
            // uppercase hex digits, e.g. 0x1A2B3C4D gives "1A2B3C4D", and stays empty on failure.
            if (GetVolumeInformation(obj.tmpLetter + @":\", null, 0, ref val01, ref val02, ref val03, val04, 256) > 0L) {
                obj.logical_volSerial = val01.ToString("X8");
            }
            
            foreach (DriveWmiData driveWmi in allDrivesWmiData) {
                foreach (PartitionWmiData partitionWmi in driveWmi.partitions) {
                    foreach(ManagementBaseObject logDisk in partitionWmi.logicalDisks) {
                        
                        // Win32_LogicalDisk DeviceId has the form "C:", so the colon is appended;
                        // GetProperties turns every value into a string, so DriveType is compared
                        // as text.
                        if(logDisk["DeviceId"].ToString() == volume + ":") {
                            Dictionary<string, string> props;
                            props = GetProperties(logDisk, 0);

                            string driveLetter = "";
                            if (props["DriveType"] == "2") continue;
                            // For DriveType "4" the disk counts as a network drive only when the
                            // last character of ProviderName equals the letter; "\\host\share\Z"
                            // becomes "//host/share/Z" and yields "Z".
                            if (props["DriveType"] == "4") {
                                driveLetter = props["ProviderName"];
                                driveLetter = driveLetter.Replace('\\', '/');
                                driveLetter = driveLetter.Substring(driveLetter.Length - 1, 1);
                                if (driveLetter != volume) continue;
                                isNet = true;
                            }
                            
                            // A volume whose serial could not be read has "" and matches only an
                            // empty WMI value.
                            if(obj.logical_volSerial != props["VolumeSerialNumber"]) continue;

                            obj.size = props["Size"];
                            if(isNet) {
                                obj.size = "";
                            }
                            obj.model = "";
                            obj.serial = "";
                            obj.physical_signature = "";
                            obj.physical_serial = "";
                            obj.isNetDrive = isNet;
                            
                            return obj;
                        }
                    }
                }
            }

            
            // Fallback for network drives listed by an earlier scan; there is none during the first
            // scan. Only the letter of drive.Name is compared, for example "Z" from "Z:\".
            foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives()) {
                if (drive.DriveType == DriveType.NoRootDirectory) continue;
                if (drive.DriveType== DriveType.Network && allDrivesInfo != null) {
                    foreach (DriveInfoObj d in allDrivesInfo)
                        if (d.isNetDrive == true && d.tmpLetter == drive.Name.Substring(0,1)) {
                            // Each matching network drive is written into the single-slot
                            // DriveCache in turn, so the entry left on return is the requested
                            // one.
                            DriveCache.Set(d.tmpLetter, d);
                            if (d.tmpLetter == volume) {
                                return DriveCache.Get(volume);
                            }
                        }
                    
                }
            }
            // GetAllDrivesInfo filters on this exact message, so changing it would let the
            // exception escape the scan.
            throw new Exception("OTZ3");
        }

        /// <summary>
        /// Remembers one DriveInfoObj for one letter; setting another letter replaces it, and an
        /// entry expires two minutes after it was set.
        /// </summary>
        static class DriveCache {

            private static string cachedLetter;
            private static DateTime cachedDatetime;
            private static DriveInfoObj cachedDriveInfoObj;

            public static DriveInfoObj Get(string letter) {
                if (cachedLetter == letter) {
                    DateTime now = DateTime.Now;
                    TimeSpan elapsed = now.Subtract(cachedDatetime);
                    if (elapsed.TotalMinutes < 2.0) {
                        return cachedDriveInfoObj;
                    }
                }
                return null;
            }

            public static void Set(string letter, DriveInfoObj info) {
                cachedLetter = letter;
                cachedDatetime = DateTime.Now;
                cachedDriveInfoObj = info;
            }
        }
        
        
        /// <summary>
        /// Flattens a WMI object's properties into strings: null becomes "", arrays are joined with
        /// commas ({1, 2, 3} gives "1,2,3") and other values use ToString; a conversion that throws
        /// leaves the value as far as it got.
        /// </summary>
        private static Dictionary<string, string> GetProperties(ManagementBaseObject b, int e) {
            
            Dictionary<string, String> dictionary = new Dictionary<string, string>();
            foreach (PropertyData propertyData in b.Properties)
            {
                string key = propertyData.Name;
                string str = key;
                string value = "";
                try {
                    if (propertyData.Value != null) {
                        if (!Convert.GetTypeCode(propertyData.Value).Equals(TypeCode.String)) {
                            object obj = propertyData.Value;
                            if (obj.GetType().IsArray) {
                                value = "";
                                int num = 1;
                                foreach (object objectValue in (Array)obj) {
                                    if (!(value == ""))
                                        value += ",";
                                    value += objectValue.ToString();
                                    ++num;
                                }
                            }
                            else
                                value = obj.ToString();
                        }
                        else
                            value = propertyData.Value.ToString();
                    }
                }
                catch (Exception ex) {
                }
                // When keys already begin with the name plus "###", the new key gets that suffix
                // and their count, e.g. "Size###2" after two such keys.
                int num1 = 0;
                try {
                    using (IEnumerator<string> enumerator = ((IEnumerable<string>)dictionary.Keys).GetEnumerator()) {
                        while(enumerator.MoveNext()) {
                            string current = enumerator.Current;
                            if (current.StartsWith(str + "###"))
                                ++num1;
                        }
                    }
                }
                catch (Exception ex) {
                }
                if (num1 > 0)
                    str = str + "###" + num1;
                dictionary.Add(str, value);
            }
            return dictionary;
        }

        /// <summary>
        /// Returns the volume label for a letter, or "" when GetVolumeInformation fails; both
        /// buffers hold 256 characters.
        /// </summary>
        static private string GetVolumeName(string b) {
            uint outLen = 256;
            StringBuilder strB = new StringBuilder((int)outLen);
            uint outLen2 = 256;
            StringBuilder strB2 = new StringBuilder((int)outLen2);
            uint serialNumber = 0;
            uint maxComponentLength = 0;
            uint fileSystemFlags = 0;
            string volumeName = "";
            long ret = GetVolumeInformation(b + @":\", strB, outLen, ref serialNumber, ref maxComponentLength, ref fileSystemFlags, strB2, outLen2);
            if (ret > 0L) {
                volumeName = strB.ToString();
            }
            return volumeName;
        }
    }
}
