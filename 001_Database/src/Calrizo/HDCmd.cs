using System.Diagnostics;

namespace Calrizo
{
    /// <summary>
    /// Power commands of the host, run through the system's shutdown program found on PATH.
    /// </summary>
    public static class HDCmd
    {
        /// <summary>
        /// Set when the computer is meant to go down: the shutdown sequence then quits the app.
        /// </summary>
        public static bool goShutdown;

        /// <summary>
        /// Runs shutdown with the arguments and waits up to ms for it. True when it ended with
        /// exit code 0 in time.
        /// </summary>
        private static bool Run(string arguments, int ms)
        {
            Process process = new Process();
            process.StartInfo.FileName = "shutdown";
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            return process.WaitForExit(ms) && process.ExitCode == 0;
        }

        public static void PwrOffCmd()
        {
            Utils.Util.WindowsShutdown(false);
        }

        public static bool ForcePwrOffCmd()
        {
            return Run("/s /f /t 0", 10000);
        }

        /// <summary>
        /// Asks for a shutdown in one minute and tells whether the system accepted it within ms.
        /// </summary>
        public static bool TryShutdown(int ms)
        {
            return Run("/s /t 60", ms);
        }
    }
}
