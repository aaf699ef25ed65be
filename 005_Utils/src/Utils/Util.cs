/*
 * Static helpers for a Windows desktop app: network lookups (ping, ARP-based MAC and IP mapping,
 * proxy discovery), drive and UNC path queries, power and scheduled-task control through external
 * commands, a machine identifier, manifest handling for elevation, and small conversions such as
 * hex text and a CRC-32 string hash. GetIpFromMac builds on ExecuteCommandLine, GetPcID on
 * GetVolumeSerial and Crypto.HashSHA256, and RemoveAdminManifest, SetAdminManifest and
 * ShouldBeAdministrator all work on the same <name>.exe.manifest file beside the executing
 * assembly. Several methods swallow exceptions and return a default (false, empty, null or the
 * input) instead of throwing.
 */
using log4net;
using System;
using System.Configuration;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Utils
{
    public class Util
    {
        public static System.Windows.Threading.Dispatcher MainWindowDispatcher;
        public const int BackupId = -1;
        private static string psw;

        /// <summary>
        /// Win32 power call used by WindowsShutdown; it returns false when the system refuses the
        /// request.
        /// </summary>
        [DllImport("Powrprof.dll", EntryPoint = "SetSuspendState", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)]
        private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        /// <summary>
        /// check if a host is pingable
        /// </summary>
        /// <param name="address">ip string</param>
        /// <returns></returns>
        public static bool PingHost(string address)
        {
            bool success = false;
            try
            {
                // Only PingException is caught, so an unparsable address (FormatException from
                // IPAddress.Parse) reaches the caller.
                using (var ping = new Ping() )
                {
                    var ip = IPAddress.Parse(address);
                    var reply = ping.Send(ip, 1000); // 1 sec. timeout
                    // Any status other than Success, such as TimedOut, leaves the result false.
                    if (reply != null && reply.Status == IPStatus.Success)
                        success = true;
                }
            }
            catch (PingException)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// retrieve the mac address for an ip address
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public static string GetMacAddress(string ipAddress)
        {
            string macAddress = string.Empty;
            IPAddress parsedAddress;
            // A null or empty address skips validation and runs "arp -a " for every entry; a
            // non-empty string that is not an IP returns empty before any process starts.
            if (!string.IsNullOrEmpty(ipAddress) && !IPAddress.TryParse(ipAddress, out parsedAddress))
            {
                return string.Empty;
            }
            var pProcess = new Process
            {
                StartInfo =
                                  {
                                      FileName = "arp",
                                      Arguments = "-a " + ipAddress,
                                      UseShellExecute = false,
                                      RedirectStandardOutput = true,
                                      CreateNoWindow = true
                                  }
            };
            pProcess.Start();
            string strOutput = pProcess.StandardOutput.ReadToEnd();
            // The whole output is split on '-'. With arp's usual "Interface: ... --- 0x.." header,
            // pieces 1 and 2 are empty, piece 3 ends with the MAC's first octet, pieces 4 to 7 are
            // the middle octets and piece 8 begins with the last, e.g. "...  aa", "bb", "cc",
            // "dd", "ee", "ff   dynamic" gives "aa-bb-cc-dd-ee-ff".
            string[] substrings = strOutput.Split('-');
            if (substrings.Length >= 9)
            {
                macAddress = substrings[3].Substring(Math.Max(0, substrings[3].Length - 2))
                         + "-" + substrings[4] + "-" + substrings[5] + "-" + substrings[6]
                         + "-" + substrings[7] + "-"
                         + substrings[8].Substring(0, 2);
                return macAddress;
            }
            return string.Empty;
        }

        /// <summary>
        /// retrieve an ip address for a mac address
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        public static IPAddress GetIpFromMac(string mac)
        {
            IPAddress addr = null;
            // ExecuteCommandLine hands back the redirected output reader; disposing it here closes
            // that stream.
            using (StreamReader s = ExecuteCommandLine("arp", "-a"))
            {
                // Stops at end of output or as soon as the first matching entry yields an address.
                while (s.Peek() > -1 && addr == null)
                {
                    string line = s.ReadLine();
                    if (string.IsNullOrEmpty(line))
                        continue;
                    string[] info = line.Split(' ').SelectMany(x => x.Split('\t')).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                    // Dashes become colons before an exact, case-sensitive compare, so mac must
                    // look like "aa:bb:cc:dd:ee:ff" in the letter case arp prints.
                    if (info.Length >= 2 && info[1].Replace('-',':') == mac)
                    {
                        string tocheck = info[0];
                        IPAddress address;
                        if (IPAddress.TryParse(tocheck, out address)) 
                            addr = address;
                    }
                }
            }
            return addr;
        }

        /// <summary>
        /// call a command line instruction
        /// </summary>
        /// <param name="file">the file to be executed</param>
        /// <param name="arguments">the arguments if any</param>
        /// <returns></returns>
        public static StreamReader ExecuteCommandLine(string file, string arguments = "")
        {
            // Starts the process and returns its output reader at once without waiting; the caller
            // owns the reader and reads it to the end. Standard error is redirected too but not
            // read here.
            var startinfo = new ProcessStartInfo(file, arguments)
            {
                CreateNoWindow = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            var proc = new Process
            {
                StartInfo = startinfo
            };
            proc.Start();
            return proc.StandardOutput;
        }

        /// <summary>
        /// check if the target is on a network drive
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsNetwortDrive(string path)
        {
            bool ret = false;
            // Only the directory part is tested; a root such as "C:\" has no directory, giving
            // null and so false.
            string str = Path.GetDirectoryName(path);
            if (str == null)
            {
                return false;
            }
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            if (drives == null || drives.Length <= 0)
            {
                return false;
            }
            drives = System.IO.DriveInfo.GetDrives();
            for (int i = 0; i < (int)drives.Length; i++)
            {
                System.IO.DriveInfo drive = drives[i];
                // drive.ToString() is the drive name such as "Z:\"; a drive matches when that text
                // appears anywhere in the directory and its type is Network, e.g. "Z:\share" on a
                // mapped Z: gives true. Once set, ret stays true.
                if ((!str.Contains(drive.ToString()) ? false : drive.DriveType == DriveType.Network))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// retrieve the UNC path from an alias
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetUNCPath(string path)
        {
            string unc = path;
            try
            {
                // Returns the input unchanged for strings of two characters or fewer, anything
                // with a double backslash, or anything without a drive colon at index 1. A null
                // path throws inside the try and is caught, so null comes back.
                if (path.Length <= 2 || path.Contains(@"\\") || path[1] != ':')
                {
                    return path;
                }
                // WMI's ProviderName is the remote share of a mapped drive, such as
                // "\\server\share"; for a local drive it is empty, and the original path is
                // returned.
                var result = new System.Management.ManagementObject(
                    "Win32_LogicalDisk.DeviceID=\"" + path[0] + ":\"")["ProviderName"] as string;
                if (!string.IsNullOrEmpty(result))
                {
                    string[] strResult = result.Split(Path.DirectorySeparatorChar);
                    Uri uri = new Uri(result);
                    IPHostEntry hostEntry;
                    string hostnameToVerify = uri.Host;
                    IPAddress address;
                    if (IPAddress.TryParse(hostnameToVerify, out address))
                    {
                        hostEntry = Dns.GetHostEntry(address);
                    }
                    else
                    {
                        hostEntry = Dns.GetHostEntry(hostnameToVerify);
                    }
                    return @"\\" + hostEntry.HostName + @"\" + strResult[strResult.Length - 1] + unc.Substring(2); 
                }
            }
            catch { }
            return unc;
        }

        /// <summary>
        /// performs a PC shutdown
        /// </summary>
        /// <param name="standby">set to true to put it to sleep</param>
        public static void WindowsShutdown(bool standby)
        {
            if (standby)
            {
                try
                {
                    // Requests sleep (not hibernate) with forced suspend and wake events disabled;
                    // on a false result it falls back to hibernating via shutdown /h.
                    var success = SetSuspendState(false, true, true);
                    if (!success)
                    {
                        //maybe deactivated, try shutdown
                        Process.Start("shutdown", "/h");
                    }
                }
                catch { }
            }
            else
            {
                try
                {
                    // "/s /t 0" shuts down immediately; a failure to start the command is ignored.
                    Process.Start("shutdown", "/s /t 0");
                }
                catch { }
            }
        }

        public static void ReSchedulePcBoot(int hour, int minutes)
        {
            // Creates, or with /f overwrites, a fixed-name one-time task that runs the executable
            // named here from the current working directory at hour:minutes today. Example: hour
            // 7, minutes 5 gives "/st 07:05:00". The /sd date comes from the current culture's
            // short date format. The process is neither awaited nor checked.
            string arguments = "/create /sc ONCE /f /tn FabricaBootEnCours /tr \"" +
                @Environment.CurrentDirectory + "\\FabWebDeiTv.exe\" /st " +
                              hour.ToString("00") + ":" +
                              minutes.ToString("00") + ":00 " + "/sd " + DateTime.Now.ToShortDateString();
            
            Process.Start("SCHTASKS.EXE", arguments);
        }

        public static void RemovePcBootSchedule()
        {
            // Deletes the same fixed-name task that ReSchedulePcBoot creates; /f skips
            // confirmation. The hidden process is not awaited, so a missing task goes unnoticed.
            string arguments = "/delete /f /tn FabricaBootEnCours";
            var pProcess = new Process
                               {
                                   StartInfo =
                                       {
                                           FileName = "SCHTASKS.EXE",
                                           Arguments = arguments,
                                           UseShellExecute = false,
                                           CreateNoWindow = true
                                       }
                               };
            pProcess.Start();
        }

        /// <summary>
        /// tells the number of memory spaces needed for an object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static long GetObjectSize(object obj)
        {
            long size = 0L;
            if (obj != null)
            {
                // Marshal.SizeOf gives the unmanaged marshaled size, not the managed heap size,
                // and throws for types with no marshaling layout; null gives 0.
                size = Marshal.SizeOf(obj);
            }
            return size;
        }

        /// <summary>
        /// convert a bytes array to its hex string representation
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string BytesToHex(byte[] bytes)
        {
            // Two lowercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0aff"; an empty array
            // gives "", and null throws.
            var hex = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; i++)
                hex.AppendFormat("{0:x2}", bytes[i]);
            return hex.ToString();
        }

        /// <summary>
        /// ends the application
        /// </summary>
        public static void ExitApplication()
        {
            // Asks the Windows Forms message loops to end.
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// get the proxy information and credentials
        /// </summary>
        /// <returns></returns>
        public static IWebProxy GetProxy()
        {
            try
            {
                // Asks the system proxy which proxy a fixed probe URL would use. If that URL is
                // not bypassed, it builds a proxy with the current user's default credentials and
                // also installs it as WebRequest.DefaultWebProxy, a process-wide side effect. Null
                // comes back both for a direct connection and after any logged error.
                var proxy = WebRequest.GetSystemWebProxy();
                var landing = proxy.GetProxy(new Uri("http://www.msftncsi.com/ncsi.txt"));
                if (!proxy.IsBypassed(new Uri("http://www.msftncsi.com/ncsi.txt")))
                {
                    IWebProxy ret = new WebProxy(landing);
                    ret.Credentials = CredentialCache.DefaultNetworkCredentials;
                    WebRequest.DefaultWebProxy = ret;
                    return ret;
                }
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(typeof(Util)).ErrorFormat("WebProxy verify/connection error {0}", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// get an unique identifier for this PC
        /// </summary>
        /// <returns></returns>
        public static string GetPcID()
        {
            string macAddresses = string.Empty;

            // Sources are tried in order: the MAC of the first Ethernet or Wi-Fi adapter with a
            // gateway; then the MAC of any adapter with a gateway; then the executable path; then
            // screen size plus the C: volume serial. The chosen text is SHA-256 hashed unless
            // overrideDeviceKey is configured.
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            if (nics != null && nics.Length != 0)
            {
                foreach (NetworkInterface adapter in nics)
                {
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                        adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                        if (adapterProperties.GatewayAddresses != null &&
                            adapterProperties.GatewayAddresses.Count != 0)
                        {

                            PhysicalAddress address = adapter.GetPhysicalAddress();
                            byte[] bytes = address.GetAddressBytes();
                            // The string is still empty here, so only this adapter's bytes are
                            // used, as lowercase hex without separators: 00-1A-2B-3C-4D-5E gives
                            // "001a2b3c4d5e". An adapter with no address bytes still breaks the
                            // loop and leaves the string empty.
                            macAddresses = bytes.Aggregate(macAddresses, (current, t) => current + t.ToString("x2"));
                            break;
                        }
                    }
                }
                if (string.IsNullOrEmpty(macAddresses))
                {
                    // Reached only when no Ethernet or Wi-Fi adapter produced bytes; any adapter
                    // type with a gateway qualifies here.
                    foreach (NetworkInterface adapter in nics)
                    {
                        IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                        if (adapterProperties.GatewayAddresses != null &&
                            adapterProperties.GatewayAddresses.Count != 0)
                        {

                            PhysicalAddress address = adapter.GetPhysicalAddress();
                            byte[] bytes = address.GetAddressBytes();
                            macAddresses = bytes.Aggregate(macAddresses, (current, t) => current + t.ToString("x2"));
                            break;
                        }
                    }
                }
                if (string.IsNullOrEmpty(macAddresses))
                {
                    try {  macAddresses = System.Windows.Forms.Application.ExecutablePath; } catch{}
                }
            }
            if (string.IsNullOrEmpty(macAddresses))
            {
                macAddresses = String.Empty;
                // Height comes first and the serial is in decimal: a 1080x1920 virtual screen and
                // serial 1234 give "1080x1920[1234".
                macAddresses += System.Windows.Forms.SystemInformation.VirtualScreen.Height.ToString() + @"x" + System.Windows.Forms.SystemInformation.VirtualScreen.Width.ToString() + "[" + Util.GetVolumeSerial("C:\\");

            }


            // With an override key, the result is that key plus an unhashed tail of the
            // identifier: the last 4 characters if it ends with ']', otherwise the last 2. For
            // example, key "K" with "001a2b3c4d5e" gives "K5e".
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["overrideDeviceKey"]))
            {
                return ConfigurationManager.AppSettings["overrideDeviceKey"] + 
                    (!macAddresses.EndsWith("]") ? macAddresses.Substring(Math.Max(0, macAddresses.Length - 2)) : macAddresses.Substring(Math.Max(0, macAddresses.Length - 4))
                    );
            }
            // Otherwise the result is the lowercase hex SHA-256 of the identifier's UTF-16 bytes.
            return Crypto.HashSHA256(macAddresses);
            
        }
        /// <summary>
        /// get the volume ID (serial number) for specified drive
        /// </summary>
        /// <param name="strDriveLetter">Drive letter</param>
        /// <returns></returns>
        public static uint GetVolumeSerial(string strDriveLetter)
        {
            // Null or empty means C:. Trimming trailing '\' and ':' normalises the letter, so "D",
            // "D:" and "D:\" all query deviceid "D:".
            if (string.IsNullOrEmpty(strDriveLetter))
            {
                strDriveLetter = "C:\\";
            }
            var disk = new ManagementObject(
                @"win32_logicaldisk.deviceid=""" + strDriveLetter.TrimEnd('\\', ':') + @":""");
            disk.Get();
            // WMI reports the serial as hex text, e.g. "1A2B3C4D" parses to 439041101. An unknown
            // drive or a missing serial throws.
            UInt32 volumeSerial = UInt32.Parse(disk["VolumeSerialNumber"].ToString(), System.Globalization.NumberStyles.HexNumber);
            return volumeSerial;
        }

        /// <summary>
        /// wait some time in ms
        /// </summary>
        /// <param name="milliseconds"></param>
        public static void Wait2(int milliseconds)
        {
            var stop = false;

            // The worker sleeps once and then sets the captured stop flag, which both threads
            // share.
            ThreadStart ts = delegate
            {
                while (!stop)
                {
                    Thread.Sleep(milliseconds);
                    stop = true;
                }
            };
            var th = new Thread(ts);
            th.Start();
            // Polling every 100 ms means the return can lag by up to 100 ms, e.g. 250 ms returns
            // after about 300 ms.
            while (!stop)
            {
                Thread.Sleep(100);
            }
        }


        /// <summary>
        /// Remove your manifest so that it doesn't ask for administrator permissions every time your application start
        /// </summary>
        public static void RemoveAdminManifest()
        {
            // The manifest path is <dir>\<assembly name>.exe.manifest beside the executing
            // assembly. Renaming it to ".org" keeps a copy that ShouldBeAdministrator no longer
            // finds. File.Move throws if the ".org" file already exists.
            var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            string dir = Path.GetDirectoryName(path);
            if (File.Exists(dir + "\\" + Path.GetFileNameWithoutExtension(path) + ".exe.manifest"))
            {
                File.Move(dir + "\\" + Path.GetFileNameWithoutExtension(path) + ".exe.manifest",
                          dir + "\\" + Path.GetFileNameWithoutExtension(path) + ".exe.manifest" + ".org");
            }
        }


        /// <summary>
        /// Write manifest so that the RELAUNCH function will ask for UAC permissions
        /// </summary>
        public static void SetAdminManifest()
        {
            // Needs app.manifest in the current working directory.
            if (!File.Exists("app.manifest"))
            {
                return;
            }
            UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            string dir = System.IO.Path.GetDirectoryName(path);

            try
            {
                // Copies app.manifest beside the executable as <name>.exe.manifest only when none
                // exists there, with overwrite disabled.
                if (!File.Exists(dir + "\\" + System.IO.Path.GetFileNameWithoutExtension(path) + ".exe" + ".manifest"))
                {
                    // Copy app.manifset to application directory...to application file name + ".manifest"
                    File.Copy("app.manifest",
                              dir + "\\" + System.IO.Path.GetFileNameWithoutExtension(path) + ".exe" + ".manifest", false);

                    var process = new Process
                          {
                              StartInfo =
                                  {
                                      FileName = "ren",
                                      Arguments = " \"" + dir + "\\" + "app.manifest\"",
                                      UseShellExecute = false,
                                      CreateNoWindow = true

                                  }
                          };
                    // The started process is not awaited, and any failure in this block is
                    // swallowed by the empty catch.
                    process.Start();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// check if currently runs as admin
        /// </summary>
        /// <returns></returns>
        public static bool IsAdministrator()
        {
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);

            // Checks whether the current token belongs to the built-in Administrators role; under
            // UAC a non-elevated administrator usually gets false.
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// check if the endpoint should run with admin privileges
        /// </summary>
        /// <returns></returns>
        public static bool ShouldBeAdministrator()
        {
            var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            string dir = Path.GetDirectoryName(path);
            // True exactly when the manifest that SetAdminManifest copies in, and
            // RemoveAdminManifest renames away, is present.
            return File.Exists(dir + "\\" + Path.GetFileNameWithoutExtension(path) + ".exe.manifest");
        }

        /// <summary>
        /// returns the hash code for a string based on the CRC32
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int GetHashForString(string str)
        {
            uint x = 0xFFFFFFFF;
            foreach (char c in str ?? string.Empty)
            {
                x ^= (byte)c;
                for (int i = 0; i < 8; i++)
                {
                    // 0u - (x & 1) is all ones when the low bit is set and zero otherwise, so the
                    // polynomial is XORed in only then, with no branch.
                    x = (x >> 1) ^ (0xEDB88320 & (0u - (x & 1)));
                }
            }
            // unchecked reinterprets the complemented uint's bits as a signed int, so values above
            // int.MaxValue come out negative.
            int hash = unchecked((int)~x);

            return hash;
        }
    }
}
