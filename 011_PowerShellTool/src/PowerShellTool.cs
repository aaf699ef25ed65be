/*
 * Mounts ISO images for users on Windows and exposes each one over SMB, running every step as a
 * PowerShell script. MountIso first undoes any mount recorded for the user, then mounts the image,
 * reads its drive letter, creates a local account and a temporary share for that drive, and
 * records the mount. The in-memory isoShareList is the shared state: each append or removal
 * rewrites it as JSON in the temporary folder, and LoadIsoShareList replaces it from that file so
 * mounts left behind can later be undone with UnmountAll. Strings placed inside single-quoted
 * script literals pass through EscapeLiteral.
 */
using Database;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Language;
using System.Threading.Tasks;
using Utils;
using static Utils.Log;
using static Utils.Preferences;

namespace PowerShellTool
{
    public static class PowerShellTool
    {
        #region DATERIEN IN WELCHE MOUNTS GEPEICHERT WERDEN MÜSSEN (ABSTURZ..)
        /// <summary>
        /// Computed once at type initialization; an empty TemporaryFolder setting falls back to the
        /// system temp path.
        /// </summary>
        static private string isoShareListFile = Path.Combine(Settings.TemporaryFolder == "" ? Path.GetTempPath() : Settings.TemporaryFolder, $"isoShareList.json");
        #endregion
        #region DATEN IN EINER JSON IM TEMP-ORDNER
        /// <summary>
        /// LoadIsoShareList replaces this list with a new instance, so a list obtained earlier from
        /// GetIsoMounts no longer reflects later changes.
        /// </summary>
        static private List<IsoMount> isoShareList = new List<IsoMount>();
        #endregion
        /// <summary>
        /// Returns the live list rather than a copy, so changes made by a caller end up in the next
        /// save.
        /// </summary>
        public static List<IsoMount> GetIsoMounts()
        {
            return isoShareList;
        }
        /// <summary>
        /// MOUNT-LISTE HINZUFÜGEN UND ANSCHLIESSEND AN "SaveIsoShareList()" SPEICHERN
        /// </summary>
        static private void IsoShareListAppend(IsoMount mount)
        {
            isoShareList.Add(mount);
            // Saving after every change keeps the file in step with memory, so images still
            // mounted after a crash stay on record.
            SaveIsoShareList();   
        }
        /// <summary>
        /// MOUNT-UNMOUNT-LISTE ENTFERNEN UND ANSCHLIESSEND AN "SaveIsoShareList()" SPEICHERN
        /// </summary>
        static private void IsoShareListRemove(IsoMount mount)
        {
            // IsoMount does not override Equals, so Remove matches by reference and needs the
            // exact instance taken from the list.
            isoShareList.Remove(mount);
            SaveIsoShareList();
        }
        /// <summary>
        /// SPEICHERT DIE JSON-MOUNT/UNMOUNT-LIST-DATEI
        /// </summary>
        static private void SaveIsoShareList()
        {
            // Every public field is written, including mountTime.
            string isoMountListJson = JsonConvert.SerializeObject(GetIsoMounts());
            File.WriteAllText(isoShareListFile, isoMountListJson);
        }
        /// <summary>
        /// READS THE JSON-MOUNT/UNMOUNT-LIST-DATEI
        /// </summary>
        public static void LoadIsoShareList()
        {
            // File.ReadAllText throws if the file is absent, and the exception reaches the caller.
            string isoMountListJson = File.ReadAllText(isoShareListFile);
            isoShareList = JsonConvert.DeserializeObject<List<IsoMount>>(isoMountListJson);
        }
        /// <summary>
        /// MOUNT DIE ISO-FESTPLATTE
        /// </summary>
        public static bool MountIso(DboUser user, string path)
        {
            try
            {
                // Clearing the user's entries first means a user mounted only through this method
                // has at most one recorded mount. Any exception, including the IOException for a
                // missing drive letter, ends as false without logging.
                Unmount(user.user_id);
                Mount(user, path);
                return true;
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// MOUNT DIE ISO-FESTPLATTE
        /// ADD SMB SHARE FOR ACCSESS
        /// WRITE IT TO  THE MOUNT LIST
        /// </summary>
        private static void Mount(DboUser user, string path)
        {
            // An empty string means the script returned no single-character drive letter.
            string volume = MountOnly(path);
            if (volume == String.Empty)
                throw new IOException($"Mount failed: {path}");
            // AddShare logs and swallows its own errors, so the mount is still recorded even when
            // sharing fails.
            AddShare(volume, user);
            // mountTime is set to DateTime.Now when the object is constructed.
            IsoShareListAppend(new IsoMount() { userId = user.user_id, isoPath = path, isoVolume = volume });
        }
        /// <summary>
        /// With no await inside, the work runs synchronously on the caller's thread, and the task
        /// returned is already completed.
        /// </summary>
        public static async Task<string> MountOnlyAsync(string path)
        {
            return MountOnly(path);
        }
        public static string MountOnly(string path)
        {
            string volume = String.Empty;
            PowerShell PowerShellInstance = PowerShell.Create();
            // mount ISO image
            PowerShellInstance.AddScript($"Mount-DiskImage '{EscapeLiteral(path)}' -PassThru | get-volume | select -Expand DriveLetter");
            // invoke execution on the pipeline (collecting output)
            Collection<PSObject> PSOutput = PowerShellInstance.Invoke();
            // process results, one by one
            foreach (PSObject outputItem in PSOutput)
            {
                // Only single-character output counts as a drive letter. If output "E" is
                // returned, volume becomes "E". With several matches, the last one wins.
                if (outputItem.ToString().Length == 1)
                    volume = outputItem.ToString(); 
                // Every output item is logged, including items that were not taken as the drive
                // letter.
                Log.Write(Level.Debug, $"Iso added ({outputItem.ToString()}): {path} ( Volume: {volume} )");
            }
            return volume;
        }
        /// <summary>
        /// UNMOUNT FOR DEICATED USER ID
        /// REMOVE SMB SHARE FOR ACCSESS
        /// WRITE IT TO  THE MOUNT LIST
        /// </summary>
        public static void Unmount(int userId)
        {
            // FindAll builds a separate list, so removing entries from isoShareList inside the
            // loop does not disturb the enumeration.
            List<IsoMount> ret = isoShareList.FindAll(x => x.userId == userId);
            foreach (IsoMount isoMount in ret)
            {
                // Runs once per matching entry, so a user with two entries gets the share and
                // account removal twice.
                RemoveShare(userId);
                UnmountOnly(isoMount.isoPath);
                IsoShareListRemove(isoMount);
            }
        }
        public static async Task UnmountOnlyAsync(string isoPath)
        {
            UnmountOnly(isoPath);
        }
        public static void UnmountOnly(string isoPath)
        {
            PowerShell PowerShellInstance = PowerShell.Create();
            // unmount ISO image
            PowerShellInstance.AddScript($"Dismount-DiskImage -ImagePath '{EscapeLiteral(isoPath)}'");
            // invoke execution on the pipeline (ignore output)
            PowerShellInstance.Invoke();
        }
        /// <summary>
        /// GET ISO-VOLUME
        /// </summary>
        public static string GetIsoVolume(int userId)
        {
            // Find returns the first entry for the user. When no entry exists, the method returns
            // null.
            IsoMount isoMount = isoShareList.Find(x => x.userId == userId);
            if (isoMount != null)
                return isoMount.isoVolume;
            return null;
        }
        /// <summary>
        /// UMMOUNT ALL ISO'S
        /// </summary>
        public static void UnmountAll()
        {
            // ToList takes a snapshot because Unmount removes entries while this loop runs. For a
            // user with several entries, the first call clears them all and later calls find
            // nothing.
            foreach (IsoMount iso in isoShareList.ToList())
                Unmount(iso.userId);
        }
        private static string EscapeLiteral(string value)
        {
            // Escapes single-quote characters so the value cannot end the quoted PowerShell
            // literal. Null becomes an empty string.
            return CodeGeneration.EscapeSingleQuotedStringContent(value ?? String.Empty);
        }
        private static bool IsProviderUser(string username)
        {
            try
            {
                // Lists every local account. Each account is copied property by property into a
                // dictionary, serialized, and read back as LocalUserBaseObj so its name and
                // description can be compared.
                PowerShell PowerShellInstance = PowerShell.Create();
                PowerShellInstance.AddScript("Get-LocalUser");
                Collection<PSObject> psOutputs = PowerShellInstance.Invoke();
                foreach (PSObject psOutput in psOutputs)
                {
                    // ReferenceLoopHandling.Ignore lets serialization continue when a property
                    // value refers back to an object already being written.
                    var settings            = new JsonSerializerSettings();
                    settings.MissingMemberHandling    = MissingMemberHandling.Ignore;
                    settings.NullValueHandling        = NullValueHandling.Ignore;
                    settings.PreserveReferencesHandling = PreserveReferencesHandling.None;
                    settings.ReferenceLoopHandling    = ReferenceLoopHandling.Ignore;

                    var json                = JsonConvert.SerializeObject(psOutput.Properties.ToDictionary(k => k.Name, v => v.Value), settings);
                    Console.WriteLine(json);
                    LocalUserBaseObj localUsers        = JsonConvert.DeserializeObject<LocalUserBaseObj>(json);
                    // Both checks must pass, so an account with a matching name but a different
                    // description is not treated as a provider account.
                    if (localUsers.Name == username && localUsers.Description == $"TORBENIX-Provider SMB Share User")
                        return true;
                }
            }
            catch (Exception ex) { Log.Write(ex); }
            return false;
        }
        /// <summary>
        /// ADD USER
        /// </summary>
        private static void AddLocalUser(DboUser user)
        {
            // The account is created only when no provider account of that name exists. The
            // plain-text password becomes a SecureString inside the script.
            if (!IsProviderUser(user.userName))
            {
                PowerShell PowerShellInstance = PowerShell.Create();
                // This description must stay identical to the one IsProviderUser compares against,
                // or later checks will not recognize the account.
                string cmd = $"New-LocalUser -Name '{EscapeLiteral(user.userName)}' -Password (ConvertTo-SecureString '{EscapeLiteral(user.password)}' -AsPlainText -Force) -Description 'TORBENIX-Provider SMB Share User'";
                PowerShellInstance.AddScript(cmd);
                Collection<PSObject> results = PowerShellInstance.Invoke();
                foreach (PSObject psObject in results)
                    Log.Write(Level.Debug, $"AddLocalUser - {psObject.ToString()}");
            }
        }
        /// <summary>
        /// REMOVE USER
        /// </summary>
        private static void RemoveLocalUser(DboUser user)
        {
            try
            {
                // Only accounts carrying the provider description are removed. Exceptions are
                // swallowed without logging.
                if (IsProviderUser(user.userName))
                {
                    PowerShell PowerShellInstance = PowerShell.Create();
                    string cmd = $"Remove-LocalUser -Name '{EscapeLiteral(user.userName)}'";
                    PowerShellInstance.AddScript(cmd);
                    Collection<PSObject> results = PowerShellInstance.Invoke();
                    foreach (PSObject psObject in results)
                        Log.Write(Level.Debug, $"RemoveLocalUser - {psObject.ToString()}");
                }
            }
            catch (Exception) { }
        }
        private static void DisableSMB1DepricationOption()
        {
            PowerShell PowerShellInstance = PowerShell.Create();
            // Invoked by EnableSMBv1 after the SMB1 feature has been enabled.
            string cmd = $"Disable-WindowsOptionalFeature -Online -FeatureName 'SMB1Protocol-Deprecation'";
            PowerShellInstance.AddScript(cmd);
            Collection<PSObject> results = PowerShellInstance.Invoke();
            foreach (PSObject psObject in results)
                Log.Write(Level.Debug, $"DisableSMBv1DepricationOption - {psObject.ToString()}");
        }
        /// <summary>
        /// ENABLE SMBv1 SERVER FEATURE
        /// </summary>
        private static void EnableSMBv1()
        {
            try
            {
                PowerShell PowerShellInstance = PowerShell.Create();
                // -NoRestart stops the feature change from rebooting the machine automatically.
                string cmd = $"Enable-WindowsOptionalFeature -Online -FeatureName 'SMB1Protocol' -NoRestart";
                PowerShellInstance.AddScript(cmd);
                Collection<PSObject> results = PowerShellInstance.Invoke();
                foreach (PSObject psObject in results)
                    Log.Write(Level.Debug, $"enable SMB feature - {psObject.ToString()}");
                DisableSMB1DepricationOption();
            }
            catch (Exception ex) { Log.Write(ex); }
        }
        /// <summary>
        /// ADD SMB
        /// </summary>
        private static void AddShare(string volume, DboUser user)
        {
            try
            {
                // Removing and then adding the account recreates it, so its password matches the
                // current user.password. Failures here are logged, and the share is still
                // attempted.
                RemoveLocalUser(user);
                AddLocalUser(user);
            }
            catch (Exception ex) { Log.Write(ex); }
            try
            {
                PowerShell PowerShellInstance = PowerShell.Create();
                // The share name embeds user_id, and RemoveShare rebuilds the same name to delete
                // it. Volume "E" becomes the path 'E:\'. Full access goes to the account set up
                // above.
                string cmd = $"New-SmbShare -Name 'TORBENIX-Provider-Share-{user.user_id}' -Description 'TORBENIX-Provider-Share' -Path '{EscapeLiteral(volume)}:\\' -Temporary -FullAccess '{EscapeLiteral(user.userName)}'";
                PowerShellInstance.AddScript(cmd);
                Collection<PSObject> results = PowerShellInstance.Invoke();
                foreach (PSObject psObject in results)
                    Log.Write(Level.Debug, $"SMB Share - {psObject.ToString()}");
            }
            catch (Exception ex) { Log.Write(ex); }
        }
        /// <summary>
        /// REMOVE USER SPECIFIC SMB
        /// </summary>
        private static void RemoveShare(int userId)
        {
            try
            {
                PowerShell PowerShellInstance = PowerShell.Create();
                // -Force skips the confirmation prompt.
                PowerShellInstance.AddScript($"Remove-SmbShare -Name 'TORBENIX-Provider-Share-{userId}' -Force");
                PowerShellInstance.Invoke();
            }
            catch (Exception ex) { Log.Write(ex); }
            // Account removal runs even when share removal failed, since that failure is only
            // logged.
            RemoveLocalUser(new DboUser(userId));
        }
    }
}
