/*
 * Sets a TinyServerMediaServer's port and web root from preferences before Run, serves until Enter
 * is pressed, then stops it; any exception is printed with its stack trace.
 */
namespace WebServer 
{
	using System;
	using System.Diagnostics;
	using System.Web;
	using OpenSource.UPnP;
	using OpenSource.Utilities;
	using GetMetaDataLib;
	using TinyServerLib;

	internal class ServerHost
	{
		[STAThread]
		private static void Main(string[] args)
		{
			TinyServerMediaServer serverObj;
			try
			{
				serverObj = new TinyServerMediaServer();
				serverObj.Port = Utils.Preferences.Settings.WebserverPort;
				serverObj.WebRootPath = Utils.Preferences.Settings.WebserverRoot;
				serverObj.Run();
				Console.WriteLine("Server running. Hit Enter to exit");
				Console.ReadLine();
				serverObj.Stop();
				Console.WriteLine("Server stopped successfully");
			}
			catch (Exception mainException)
			{
				Console.WriteLine("Listener died with exception {0}", mainException.Message);
				Console.WriteLine(mainException.StackTrace);
			}
			// Runs after both a clean stop and a caught exception, so the console stays open for
			// reading the output.
			Console.WriteLine("-- hit enter to exit --");
			Console.ReadLine();
		}
	}
}
