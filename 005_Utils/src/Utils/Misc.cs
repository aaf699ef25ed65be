/*
 * Small static helpers for the host machine and the running program: the local network address,
 * the assembly's trademark and version, and the data folders. Setup.ProgramDataPath comes from
 * TorbenixToolset's main data folder, and the shares folder and the per-process data folder are
 * both built on it. Changelog packs the assembly version into one integer, and ApplicationInfo
 * hands out the shared settings object.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;

namespace Utils
{
    public static class Misc
    {
        /// <summary>
        /// The first IPv4 address of a working network interface that is not the loopback one;
        /// 127.0.0.1 when there is none.
        /// </summary>
        public static string LocalIpAddress()
        {
            // Addresses of all interfaces that are up and not loopback are flattened in the order
            // the system lists them, and the first IPv4 one wins, so IPv6 addresses are skipped.
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return address != null ? address.Address.ToString() : "127.0.0.1";
        }

        public static string AssemblyTrademark()
        {
            // GetCustomAttribute gives null when the executing assembly has no trademark
            // attribute, which becomes an empty string.
            var attribute = (AssemblyTrademarkAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTrademarkAttribute));
            return attribute != null ? attribute.Trademark : "";
        }

        /// <summary>
        /// The folder shared with the clients, with a trailing separator.
        /// </summary>
        public static string GetSharesFolder()
        {
            return Path.Combine(Setup.ProgramDataPath, "Shares") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The id of this installation.
        /// </summary>
        public static string GetHsId()
        {
            return Util.GetPcID();
        }
    }

    public static class Network
    {
        public const int NetworkTimeoutLevelDefault = 0;

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public const int InternetTimeoutDefault = 10000;

        public const int MaxConnectionLoops = 3;
    }

    public static class Config
    {
        public static class Dir
        {
            /// <summary>
            /// The leading and trailing backslashes let it be put straight between a folder path
            /// and a file name.
            /// </summary>
            public const string Language = "\\Language\\";
        }

        /// <summary>
        /// Defaults of the ServiceUrls settings.
        /// </summary>
        public static class WebConfig
        {
            public const string MainServerFilefeedBaseUrl = "http://filefeed.example/";
            public const string BackUpServerFilefeedBaseUrl = "http://filefeed-backup.example/";
            public const string MediaInfoUrl = "http://mediainfo.example/";
            public const string SupportRequestPath = "http://support.example/request";
        }
    }

    public static class Setup
    {
        /// <summary>
        /// The folder is TORBENIX under the user's local application data, looked up anew on each
        /// read.
        /// </summary>
        public static string ProgramDataPath => TorbenixToolset.Instance.GetMainDataFolder();

        /// <summary>
        /// The data folder of the running program.
        /// </summary>
        public static string ProcessDataPath => Path.Combine(ProgramDataPath, Process.GetCurrentProcess().ProcessName);
    }

    public static class Changelog
    {
        public static Version GetSoftwareVersion => Assembly.GetExecutingAssembly().GetName().Version;

        public static int ToIntegerHashCode(this Version version)
        {
            return (version.Major << 24) | (version.Minor << 16) | (version.Build & 0xFFFF);
        }
    }

    internal static class ApplicationInfo
    {
        internal static SettingsPreferences Preferences => Utils.Preferences.Settings;
    }
}
