/*
 * Starts ServerHost.exe under mono as a separate process, with XDG_DATA_HOME pointing at a
 * temporary folder whose settings file fixes the web server port. It then fetches / over HTTP and
 * stops the program through standard input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace BackEnd.Tests.Web
{
    public class ServerHostTests
    {
        /// <summary>
        /// The program as the README starts it: port from its settings, web root beside the exe,
        /// Enter stops it.
        /// </summary>
        [Fact]
        public void ServerHostServesTheWebRootOnTheSettingsPortUntilEnter()
        {
            int port = Utils.UtilsEnv.FreePort();
            string data = Path.Combine(Path.GetTempPath(), "serverhost_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "TORBENIX"));
            // WebServerPortBase carries the free port into the program's settings.
            File.WriteAllText(Path.Combine(data, "TORBENIX", "Settings.xml"), "<Settings><Preferences WebServerPortBase=\"" + port + "\" /></Settings>");

            var start = new ProcessStartInfo("mono", "ServerHost.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["XDG_DATA_HOME"] = data;
            using (var host = Process.Start(start))
            {
                // This first output line shows the server is up, and the request is sent only
                // after it.
                Assert.Equal("Server running. Hit Enter to exit", host.StandardOutput.ReadLine());
                using (var web = new WebClient())
                    Assert.Equal(File.ReadAllText(Path.Combine(start.WorkingDirectory, "WebRoot", "index.html")),
                        web.DownloadString("http://127.0.0.1:" + port + "/"));
                host.StandardInput.WriteLine();
                host.StandardInput.WriteLine();
                // The process has ten seconds to exit after the input, and its remaining output
                // must hold the stop message.
                Assert.True(host.WaitForExit(10000));
                Assert.Contains("Server stopped successfully", host.StandardOutput.ReadToEnd());
            }
            Directory.Delete(data, true);
        }
    }
}
