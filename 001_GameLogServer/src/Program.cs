/*
 * Checks the runtime and starts a TCP log server. It logs local and UTC time, warns when the
 * process is not 64-bit or not using server garbage collection, and loads an INI file kept beside
 * the executable. The listen address and port come from that file, so the static Config must be
 * loaded before LogServer.Listen runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime;

using IgniteEngine;
using IgniteEngine.Networking;
using IgniteEngine.IO;

using Debug = IgniteEngine.Debug;

namespace GameLogServer
{
	class Program
	{
		internal static INIFile Config;

		internal static NetworkServer LogServer = new NetworkServer(NetworkConnectionType.TCP);

		/// <summary>
		/// The file name is the assembly name plus ".ini", resolved against the application's base
		/// directory rather than the working directory.
		/// </summary>
		static readonly string configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Assembly.Name + ".ini");

		internal static void Main()
		{
			Stopwatch stopWatch = new Stopwatch();
			
			stopWatch.Start();

			Console.Title = Assembly.Name + " " + Assembly.Version + (Debugger.IsAttached ? " (Debugging)" : "") + " ";

			Debug.Log(string.Format("Local Time:          {0}", DateTime.Now));
			Debug.Log(string.Format("System (UTC) Time:   {0}\n", DateTime.UtcNow));

			if(!Environment.Is64BitProcess)
			{
				Debug.LogWarning("The process is currently not in 64-bit mode. Performance issues may occur. Press any key to continue code execution.");

				// Startup pauses until a key is pressed, then continues in 32-bit mode.
				Console.ReadKey();
			}

			if(!GCSettings.IsServerGC)
			{
				Debug.LogWarning("Garbage collection is not configured to server mode.");
			}

			Debug.Log("Loading configuration file '" + Path.GetFileName(configFilePath) + "'.");

			// With no config file, Main returns before Listen, so the server never starts and
			// Config stays null.
			if(!File.Exists(configFilePath))
			{
				Debug.LogError("Configuration file was not found, please make sure it exists and has the correct properties. Press any key to quit.");

				Console.ReadKey();

				return;
			}

			Config = new INIFile(configFilePath, "Config");

			Debug.Log("Configuration file loaded successfully.");

			Debug.Log("Launching the server...\n");

			LogServer.Listen(Config.GetString("gamelog_server_ip"), Config.GetUInt16("gamelog_server_port"), 100);
		}
	}
}
