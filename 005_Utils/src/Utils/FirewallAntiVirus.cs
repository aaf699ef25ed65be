/*
 * Reads the products registered with Windows Security Center over WMI and describes each as a line
 * with its name and a short state text. GetAntiVirusSoftware queries the antivirus, firewall and
 * antispyware classes in that order, and translateState decodes the productState number of each.
 * The enums mirror the provider bits and health values of the Security Center API, and
 * WscGetSecurityProviderHealth declares its native entry point.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

namespace Utils {
    /// <summary>
    /// Lists security products through the WMI namespace Root\SecurityCenter2, whose products carry
    /// productState.
    /// </summary>
    public class FirewallAntiVirus {
        /// <summary>
        /// One bit per provider; WSC_SECURITY_PROVIDER_ALL ORs the seven bits to 0x7F (127).
        /// </summary>
        [Flags]
        public enum WSC_SECURITY_PROVIDER {
            WSC_SECURITY_PROVIDER_FIREWALL = (1 << 0),
            WSC_SECURITY_PROVIDER_AUTOUPDATE_SETTINGS = (1 << 1),
            WSC_SECURITY_PROVIDER_ANTIVIRUS = (1 << 2),
            WSC_SECURITY_PROVIDER_ANTISPYWARE = (1 << 3),
            WSC_SECURITY_PROVIDER_INTERNET_SETTINGS = (1 << 4),
            WSC_SECURITY_PROVIDER_USER_ACCOUNT_CONTROL = (1 << 5),
            WSC_SECURITY_PROVIDER_SERVICE = (1 << 6),
            WSC_SECURITY_PROVIDER_NONE = (0),
            WSC_SECURITY_PROVIDER_ALL = (WSC_SECURITY_PROVIDER_ANTISPYWARE | WSC_SECURITY_PROVIDER_ANTIVIRUS | WSC_SECURITY_PROVIDER_AUTOUPDATE_SETTINGS | WSC_SECURITY_PROVIDER_FIREWALL | WSC_SECURITY_PROVIDER_INTERNET_SETTINGS | WSC_SECURITY_PROVIDER_USER_ACCOUNT_CONTROL | WSC_SECURITY_PROVIDER_SERVICE),
        }
        /// <summary>
        /// Same bit values, without the Flags attribute and without the NONE and ALL members.
        /// </summary>
        public enum WSC_SECURITY_PROVIDER_SHORT {
            FIREWALL = (1 << 0),
            AUTOUPDATE_SETTINGS = (1 << 1),
            ANTIVIRUS = (1 << 2),
            ANTISPYWARE = (1 << 3),
            INTERNET_SETTINGS = (1 << 4),
            USER_ACCOUNT_CONTROL = (1 << 5),
            SERVICE = (1 << 6),
        }
        [Flags]
        public enum WSC_SECURITY_PROVIDER_HEALTH {
            WSC_SECURITY_PROVIDER_HEALTH_GOOD = (0),
            WSC_SECURITY_PROVIDER_HEALTH_NOTMONITORED = (1),
            WSC_SECURITY_PROVIDER_HEALTH_POOR = (2),
            WSC_SECURITY_PROVIDER_HEALTH_SNOOZE = (3),
            WSC_SECURITY_PROVIDER_HEALTH_UNKNOWN = (4),
        }
        /// <summary>
        /// Passes provider bits as an int and receives a WSC_SECURITY_PROVIDER_HEALTH value through
        /// outValue; the int result is the call's status code.
        /// </summary>
        [DllImport("wscapi.dll", SetLastError = false)]
        public static extern int WscGetSecurityProviderHealth(
                int inValue,
            ref int outValue);
        
        /// <summary>
        /// Each entry is displayName, a bar padded with four spaces on each side, and the
        /// translateState text. Any exception, such as a missing namespace or a null displayName,
        /// ends all three queries and returns the entries found so far.
        /// </summary>
        public static List<string> GetAntiVirusSoftware() { // https://msdn.microsoft.com/en-us/library/cc307181.aspx
            List<string> antiThingies = new List<string>();
            try {
                ManagementObjectSearcher oMC = null;
                ManagementObjectCollection moc;
                ManagementObjectCollection.ManagementObjectEnumerator moCollEnumerator = null;
                

                oMC = new ManagementObjectSearcher("Root\\SecurityCenter2", "SELECT * FROM AntivirusProduct");
                moc = oMC.Get();
                moCollEnumerator = moc.GetEnumerator();
                while (moCollEnumerator.MoveNext()) {
                    ManagementBaseObject oManagementBaseObject = moCollEnumerator.Current;
                    string s = translateState(oManagementBaseObject);
                    antiThingies.Add(oManagementBaseObject["displayName"].ToString() + "    |    " + s);
                }
                oMC = new ManagementObjectSearcher("Root\\SecurityCenter2", "SELECT * FROM FirewallProduct");
                moc = oMC.Get();
                moCollEnumerator = moc.GetEnumerator();
                while (moCollEnumerator.MoveNext()) {
                    ManagementBaseObject oManagementBaseObject = moCollEnumerator.Current;
                    antiThingies.Add(oManagementBaseObject["displayName"].ToString() + "    |    " + translateState(oManagementBaseObject));
                }
                oMC = new ManagementObjectSearcher("Root\\SecurityCenter2", "SELECT * FROM AntiSpywareProduct");
                moc = oMC.Get();
                moCollEnumerator = moc.GetEnumerator();
                while (moCollEnumerator.MoveNext()) {
                    ManagementBaseObject oManagementBaseObject = moCollEnumerator.Current;
                    antiThingies.Add(oManagementBaseObject["displayName"].ToString() + "    |    " + translateState(oManagementBaseObject));
                }
            } catch(Exception e) {
                Console.WriteLine("Error in New Version Method - trying old method");
            }
            return antiThingies;
        }

        private static string translateState(ManagementBaseObject b) { // https://msdn.microsoft.com/en-us/library/cc307181.aspx
            // The cast needs productState as an unsigned 32-bit value; any other type makes it
            // throw, which ends the listing in the caller's catch.
            uint productState = (uint)b["productState"];
            // high takes bits 12 to 15 and mid bits 8 to 11; for example 0x041000 gives high 1 and
            // mid 0, so the text is "Off,On".
            uint high = (productState >> 12) & 0xF;
            uint mid = (productState >> 8) & 0xF;
            uint low = productState & 0xFF;
            string rau = "";
            //First one bit (AV):   
            //    1. 0000: on, updated   
            //    2. 0001: off, updated   
            //    3. 0010: on, out-of-date   
            //    4. 0011: off, out-of-date   
            //    5. 0100: snoozed, updated   
            //    6. 0101: snoozed, out-of-date   
            //    7. 0110: expired, updated   
            //    8. 0111: expired, out-of-date 
            if (high == 0) rau += "On,";
            if (high == 1) rau += "Off,";
            if (high == 2) rau += "On, Old,";
            if (high == 3) rau += "Off, Old,";
            if (high == 4) rau += "S,";
            if (high == 5) rau += "S, Old,";
            if (high == 6) rau += "Expired,";
            // Values of high from 8 up add no text.
            if (high == 7) rau += "Old Expired,";
            //Second one bit(FW):   
            //    1. 0000: on, updated   
            //    2. 0001: off, updated 
            if (mid == 0) rau += "On";
            // Values of mid from 2 up add no text, so an unknown state can give an empty string.
            if (mid == 1) rau += "Off";
            return rau;
        }
        public FirewallAntiVirus() {
        }
    }
}
