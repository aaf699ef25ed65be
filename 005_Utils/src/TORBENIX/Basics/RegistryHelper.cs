/*
 * Wraps reads, writes and deletions of values under one subkey of a given base registry key. Each
 * operation reopens SubKey from BaseRegistryKey with the access rights chosen at construction. On
 * any exception it calls ShowErrorMessage, whose body is empty, and returns a fallback: null, the
 * default, false or 0. On a 64-bit system, Write hands int values to SetExistingInt, which writes
 * a DWORD through advapi32 calls on the raw handle instead of RegistryKey.SetValue.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

using Microsoft.Win32;

namespace TORBENIX.Basics
{
    public class RegistryHelper
    {
        private bool showError = false;
        private string subKey;
        private RegistryKey baseRegistryKey;
        /// <summary>
        /// Rights used by every OpenSubKey call except the one in DeleteKey.
        /// </summary>
        private RegistryRights fAccessRights;

        public bool ShowError
        {
            get { return showError; }
            set { showError = value; }
        }

        public string SubKey
        {
            get { return subKey; }
            set { subKey = value; }
        }

        public RegistryKey BaseRegistryKey
        {
            get { return baseRegistryKey; }
            set { baseRegistryKey = value; }
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegCreateKey(uint hKey, string lpSubKey, out IntPtr phkResult);

        /// <summary>
        /// Without a CharSet, strings are marshalled as ANSI, which matches the A suffix.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegOpenKeyA(uint hKey, string lpSubKey, ref IntPtr phkResult);

        /// <summary>
        /// lpData points to a single int, so cbData is 4 for a DWORD.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegSetValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, RegistryValueKind dwType, ref int lpData, int cbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegCloseKey(IntPtr hKey);
  

        /// <summary>
        /// Hidden so that outside code must supply a base key and a subkey.
        /// </summary>
        private RegistryHelper()
        {
        }

        public RegistryHelper(RegistryKey key, string subkey)
        {
            // The default rights allow both reading and writing values.
            fAccessRights = RegistryRights.ReadKey | RegistryRights.WriteKey;
            baseRegistryKey = key;
            SubKey = subkey;
        }

        public RegistryHelper(RegistryKey key, string subkey, RegistryRights accessRights)
        {
            fAccessRights = accessRights;
            baseRegistryKey = key;
            SubKey = subkey;
        }
   

        /// <summary>
        /// Returns null when the subkey or the value is missing; a non-string value makes the cast
        /// throw, and that also ends as null.
        /// </summary>
        public string Read(string KeyName)
        {
            RegistryKey rk = baseRegistryKey;
            try
            {
                RegistryKey sk1 = rk.OpenSubKey(SubKey, fAccessRights);
                if (sk1 != null)
                {
                    string toReturn = (string)sk1.GetValue(KeyName, null);
                    sk1.Close();
                    return toReturn;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Reading registry " + KeyName.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns defaultValue when the subkey or value is missing; a value that is not a boxed
        /// int, such as a QWORD or a string, throws on the cast and also yields defaultValue.
        /// </summary>
        public int ReadInt(string KeyName, int defaultValue)
        {
            RegistryKey rk = baseRegistryKey;
            try
            {
                RegistryKey sk1 = rk.OpenSubKey(SubKey, fAccessRights); 
                if (sk1 != null)
                {
                    int toReturn = (int)sk1.GetValue(KeyName, defaultValue);
                    sk1.Close();
                    return toReturn;
                }
                else
                {
                    return defaultValue;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Reading registry " + KeyName.ToString());
            }
            return defaultValue;	
        }

        public bool Write(string KeyName, object value)
        {
            RegistryKey rk = baseRegistryKey;
            try
            {
                // CreateSubKey opens the subkey for writing and creates it if needed, so the later
                // native open on 64-bit finds it.
                RegistryKey sk1 = rk.CreateSubKey(SubKey);

                // On a 32-bit system, every value, ints included, goes through SetValue.
                if (!Environment.Is64BitOperatingSystem)
                {
                    sk1.SetValue(KeyName, value);
                    sk1.Close();
                    return true;
                }

                // Exact type test: only a boxed int takes the native path, while long, uint and
                // other types use SetValue. A null value throws here, and the method returns
                // false.
                if (value.GetType() == typeof(int))
                {
                   // The managed key is closed first; SetExistingInt opens the subkey again by
                   // name.
                   sk1.Close();
                   return SetExistingInt(KeyName, value);
                }
                else
                {
                    sk1.SetValue(KeyName, value);
                    sk1.Close();
                    return true;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Writing registry " + KeyName.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes value as a DWORD only on 64-bit systems. It returns false elsewhere, when the
        /// subkey cannot be opened, or when value is not a boxed int. The native return codes are
        /// not read, so true only means the open produced a handle.
        /// </summary>
        public bool SetExistingInt(string KeyName, object value)
        {
            if (!Environment.Is64BitOperatingSystem)
                return false;

            try
            {
                int data = (int)value;
                uint hkey = (uint)(int)baseRegistryKey.Handle.DangerousGetHandle();
                IntPtr sk1 = IntPtr.Zero;
                // sk1 receives the opened key and stays IntPtr.Zero if the open fails.
                RegOpenKeyA(hkey, SubKey, ref sk1);
                if (sk1 != IntPtr.Zero)
                {
                    RegSetValueEx(sk1, KeyName, IntPtr.Zero, RegistryValueKind.DWord, ref data, 4);
                    RegCloseKey(sk1);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Writing registry " + KeyName.ToString());
                return false;
            }
        }

        /// <summary>
        /// Deletes the value KeyName under SubKey, not a key. A missing subkey counts as success,
        /// while a missing value makes DeleteValue throw and the method returns false.
        /// </summary>
        public bool DeleteKey(string KeyName)
        {
            RegistryKey rk = baseRegistryKey;
            try
            {
                // Opened for writing, which deleting needs; Mono's registry ignores a rights
                // argument and would open it read-only.
                RegistryKey sk1 = rk.OpenSubKey(SubKey, true);
                if (sk1 == null)
                    return true;
                else
                    sk1.DeleteValue(KeyName);
                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Deleting SubKey " + SubKey);
                return false;
            }

        }

        /// <summary>
        /// Removes SubKey and everything beneath it; it also returns true when the subkey did not
        /// exist.
        /// </summary>
        public bool DeleteSubKeyTree()
        {
            RegistryKey rk = baseRegistryKey;
            try
            {
                RegistryKey sk1 = rk.OpenSubKey(SubKey, fAccessRights);
                if (sk1 != null)
                    rk.DeleteSubKeyTree(SubKey);
                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Deleting SubKey " + SubKey);
                return false;
            }
        }

        /// <summary>
        /// Counts the direct child keys of SubKey; returns 0 if the subkey is missing or cannot be
        /// opened.
        /// </summary>
        public int SubKeyCount()
        {
            RegistryKey rk = baseRegistryKey;
            try
            {
                RegistryKey sk1 = rk.OpenSubKey(SubKey, fAccessRights);
                if (sk1 != null)
                    return sk1.SubKeyCount;
                else
                    return 0;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving subkeys of " + SubKey);
                return 0;
            }
        }

        /// <summary>
        /// Counts the values stored directly in SubKey; returns 0 if the subkey is missing or
        /// cannot be opened.
        /// </summary>
        public int ValueCount()
        {
            RegistryKey rk = baseRegistryKey;
            try
            {
                RegistryKey sk1 = rk.OpenSubKey(SubKey, fAccessRights);
                if (sk1 != null)
                    return sk1.ValueCount;
                else
                    return 0;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving keys of " + SubKey);
                return 0;
            }
        }

        /// <summary>
        /// The body is empty, so every error passed here is discarded.
        /// </summary>
        private void ShowErrorMessage(Exception e, string Title)
        {
        }
    }
}
