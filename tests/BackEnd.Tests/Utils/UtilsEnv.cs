/*
 * Helpers shared by the tests: fresh temporary folders, a free loopback port, and a PATH that runs
 * the stub commands from stubs/bin.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace BackEnd.Tests.Utils
{
    static class UtilsEnv
    {
        public static string TempFolder()
        {
            // A GUID per call gives each caller its own folder; nothing here deletes it.
            var folder = Path.Combine(Path.GetTempPath(), "utils-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A loopback port nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 has the system pick a free port, which is read back before the listener
            // stops.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Puts stubs/bin first on PATH (never the real shutdown or scheduled-task commands) and
        /// returns the file the stand-ins record their calls in.
        /// </summary>
        public static string UseStandIns([CallerFilePath] string file = "")
        {
            // CallerFilePath gives this source file's path, so three levels up from
            // tests/BackEnd.Tests/Utils reaches the folder that holds tests, where stubs/bin lies.
            var bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "..", "..", "stubs", "bin"));
            if (!File.Exists(Path.Combine(bin, "shutdown")) || !File.Exists(Path.Combine(bin, "SCHTASKS.EXE")))
                throw new InvalidOperationException("The stand-ins are missing from " + bin);
            var path = Environment.GetEnvironmentVariable("PATH");
            // Prepended only once, so repeated calls do not grow PATH.
            if (!path.StartsWith(bin + Path.PathSeparator))
                Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            // Each call names a new calls file in a new folder, so lines from earlier calls are
            // never read.
            var calls = Path.Combine(TempFolder(), "calls.log");
            Environment.SetEnvironmentVariable("STUB_CALLS", calls);
            return calls;
        }
    }
}
