/*
 * Starts the world manager process. It checks the runtime mode, loads an INI file from beside the
 * executable, opens the ODBC database, fills the packet handler table, then connects out to the
 * game log and login servers and listens for zone servers and game clients. A second thread keeps
 * calling Update while the main thread waits for console commands. The static fields hold the
 * config, connections and content collections that the rest of this partial class and its handlers
 * share.
 */
using IgniteEngine;
using IgniteEngine.Content;
using IgniteEngine.Content.GameObjects;
using IgniteEngine.Definitions.SHN;
using IgniteEngine.IO;
using IgniteEngine.Networking;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Debug = IgniteEngine.Debug;

namespace WorldManagerServer
{
	internal partial class Program
	{
		internal static INIFile Config;
		internal static OdbcConnection ODBC;

		internal static NetworkServer ClientServer = new NetworkServer(NetworkConnectionType.Client);
		internal static NetworkConnection LoginServer = new NetworkConnection(NetworkConnectionType.LoginServer);
		internal static NetworkConnection GameLogServer = new NetworkConnection(NetworkConnectionType.GameLogServer);
		internal static List<NetworkTransfer> Transfers = new List<NetworkTransfer>();
		internal static NetworkServer ZoneServer = new NetworkServer(NetworkConnectionType.ZoneServer);

		internal static Dictionary<CharacterClass, DefaultCharacterData> DefaultCharacterData = new Dictionary<CharacterClass, DefaultCharacterData>();

		internal static ObjectCollection<FaceInfo> FaceInfo = new ObjectCollection<FaceInfo>();
		internal static ObjectCollection<HairInfo> HairInfo = new ObjectCollection<HairInfo>();
		internal static ObjectCollection<HairColorInfo> HairColorInfo = new ObjectCollection<HairColorInfo>();

		internal static ObjectCollection<SingleData> SingleData = new ObjectCollection<SingleData>();

		/// <summary>
		/// The INI file takes the assembly name and sits in the application base directory, not the
		/// working directory.
		/// </summary>
		private static readonly string configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Assembly.Name + ".ini");

		internal static string ShinePath
		{
			get
			{
				// Reads the key again on each access; Config stays null until Main loads it, so an
				// earlier access throws.
				return Config.GetString("shine_data");
			}
		}

		internal static void Main()
		{
			var timer = new Stopwatch(); timer.Start();

			Console.Title = Assembly.Name + " " + Assembly.Version + (Debugger.IsAttached ? " (Debugging)" : "") + " ";

			Debug.Log(string.Format("Local Time:          {0}", DateTime.Now));
			Debug.Log(string.Format("System (UTC) Time:   {0}\n", DateTime.UtcNow));

			// A 32-bit process waits for a keypress before going on, while a missing server GC
			// only logs a warning.
			if (!Environment.Is64BitProcess)
			{
				Debug.LogWarning("The process is currently not in 64-bit mode. Performance issues may occur. Press any key to continue code execution.");
				Console.ReadKey();
			}

			if (!System.Runtime.GCSettings.IsServerGC)
			{
				Debug.LogWarning("Garbage collection is not configured to server mode.\n");
			}

			Debug.Log("Loading configuration file '" + Path.GetFileName(configFilePath) + "'.");

			// Without the file, Main returns after a keypress before any database or network work
			// starts.
			if (!File.Exists(configFilePath))
			{
				Debug.LogError("Configuration file was not found, please make sure it exists and has the correct properties. Press any key to quit.");
				Console.ReadKey();
				return;
			}

			Config = new INIFile(configFilePath, "Config");

			Debug.Log("Configuration file loaded successfully.");
			Debug.Log("Launching the server...\n");

			// InitDBConnection catches its own errors, so startup goes on even when the database
			// is unreachable and ODBC may be null or left unopened.
			InitDBConnection();
			StoreHandlers();

			// Both outbound links start after the database connection and handler table, so a
			// reply that arrives straight away finds a handler.
			GameLogServer.Connect(Config.GetString("gamelog_server_ip"), Config.GetUInt16("gamelog_server_port"));
			LoginServer.Connect(Config.GetString("login_server_ip"), Config.GetUInt16("login_server_port"));
			ZoneServer.Listen(Config.GetString("zone_server_ip"), Config.GetUInt16("zone_server_port"), 100);
			ClientServer.Listen(Config.GetString("client_server_ip"), Config.GetUInt16("client_server_port"), 100);

			// The loop never exits, and a new Thread is a foreground thread by default, so it
			// keeps the process alive; each pass takes at least 10 ms plus the time Update itself
			// needs.
			new Thread(() =>
			{
				while (true)
				{
					Update(Time.Milliseconds);
					Thread.Sleep(10);
				}
			}).Start();

			timer.Stop();

			Debug.Log(string.Format("Time taken to start: {0}ms\n", timer.ElapsedMilliseconds));

			while (true)
			{
				// Keys are not echoed, and any key other than Enter is dropped without a prompt.
				var keyInfo = Console.ReadKey(true);

				if (keyInfo.Key == ConsoleKey.Enter)
				{
					Console.Write("$ ");

					var input = Console.ReadLine();

					if (input?.Length > 0)
					{
						// Splits only at the first space, so "clients a b" gives command "clients"
						// with args ["a", "b"], and "clear" with no space passes null args.
						var split = input.Split(new[] { ' ' }, 2);

						if (split.Length > 1)
						{
							HandleConsoleCommand(split[0], split[1].Split(' '));
						}
						else HandleConsoleCommand(split[0], null);
					}
				}
			}
		}

		private static void HandleConsoleCommand(string command, string[] args)
		{
			// Matching ignores case, unknown commands do nothing, and none of the cases reads
			// args.
			switch (command.ToLower())
			{
				case "clear":
					Console.Clear();
					break;
				case "performance":
					Debug.Log(string.Format("CPU: {0}% RAM: {1}MB", Profiler.CPUUsage, Profiler.RAMUsage));
					break;
				case "clients":
					Debug.Log(string.Format("Zone Clients: {0}", ZoneServer.Connections.Count));
					Debug.Log(string.Format("Game Clients: {0}", ClientServer.Connections.Count));
					break;
			}
		}

		private static void InitDBConnection()
		{
			try
			{
				ODBC = new OdbcConnection(Config.GetString("odbc_connection_string"));
				ODBC.Open();
				var command = ODBC.CreateCommand();
				// The startup command comes from the config and runs once, straight after the
				// connection opens, with no result read.
				command.CommandText = Config.GetString("odbc_startup_command");
				command.ExecuteNonQuery();
			}
			catch (Exception exception)
			{
				Debug.LogException("Could not initialize the ODBC database connection: " + exception.Message);
			}
		}

		private static void StoreHandlers()
		{
			// Each incoming NetworkCommand is paired with the method that processes it; a command
			// left out of this table has no handler here.
			NetworkMessageHandler.Store(NetworkCommand.NC_MISC_SEED_ACK, Handlers.MiscHandlers.NC_MISC_SEED_ACK);
			NetworkMessageHandler.Store(NetworkCommand.NC_MISC_S2SCONNECTION_RDY, Handlers.MiscHandlers.NC_MISC_S2SCONNECTION_RDY);
			NetworkMessageHandler.Store(NetworkCommand.NC_MISC_S2SCONNECTION_ACK, Handlers.MiscHandlers.NC_MISC_S2SCONNECTION_ACK);
			NetworkMessageHandler.Store(NetworkCommand.NC_MISC_GAMETIME_REQ, Handlers.MiscHandlers.NC_MISC_GAMETIME_REQ);

			NetworkMessageHandler.Store(NetworkCommand.NC_USER_WILLLOGIN_REQ, Handlers.UserHandlers.NC_USER_WILLLOGIN_REQ);
			NetworkMessageHandler.Store(NetworkCommand.NC_USER_LOGINWORLD_REQ, Handlers.UserHandlers.NC_USER_LOGINWORLD_REQ);
			NetworkMessageHandler.Store(NetworkCommand.NC_USER_NORMALLOGOUT_CMD, Handlers.UserHandlers.NC_USER_NORMALLOGOUT_CMD);

			NetworkMessageHandler.Store(NetworkCommand.NC_AVATAR_CREATE_REQ, Handlers.AvatarHandlers.NC_AVATAR_CREATE_REQ);
			NetworkMessageHandler.Store(NetworkCommand.NC_AVATAR_ERASE_REQ, Handlers.AvatarHandlers.NC_AVATAR_ERASE_REQ);
		}
	}
}
