// The start: does the engine's and the player's part only. It creates the first scene's root objects
// (first-scene.json), starts the game's server stand-in (or uses a running one: --server URL), steps frames and reads
// the player's commands. A second argument "Lights" starts the Lights game: the same scripts with its own resources
// (Lights/Resources). --device ID plays that device (default example-device-0001).
//   tap PATH            a touch on the button at that GameObject path
//   hold PATH SECONDS   a touch held for that long
//   wait SECONDS        let the game run
//   pause, resume       the app goes to the background, and comes back
//   quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		string device = "example-device-0001", server = null;
		List<string> rest = new List<string>();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--device" && i + 1 < args.Length) device = args[++i];
			else if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
			else rest.Add(args[i]);
		}
		args = rest.ToArray();
		string dataPath = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Path.GetTempPath(), "slots-example-data");
		Directory.CreateDirectory(dataPath);
		EngineHost.Init(dataPath, device, 1280, 720, args.Length > 1 ? Path.Combine(AppContext.BaseDirectory, args[1], "Resources") : null);
		server = server ?? GameServer.Start(0);
		PlayerPrefs.SetString(RemoteSaves.LOCAL_SERVER_PREF, server);
		TournamentGameUiFCE.FACEBOOK_URL = server + "/{0}/picture?type=square";
		TournamentGameUiFCE.FACEBOOK_URL_LARGE = server + "/{0}/picture?type=large";
		EngineHost.LoadRoots(Path.Combine(AppContext.BaseDirectory, "first-scene.json"));
		EngineHost.Run(5f);

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts[0].StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("> " + line.Trim());
			switch (parts[0])
			{
				case "tap":
					if (!EngineHost.Tap(Rest(parts, 1, parts.Length)))
					{
						Console.WriteLine("no such button: " + Rest(parts, 1, parts.Length));
					}
					EngineHost.Run(0.5f);
					break;
				case "hold":
					if (!EngineHost.Hold(Rest(parts, 1, parts.Length - 1), Seconds(parts[parts.Length - 1])))
					{
						Console.WriteLine("no such button: " + Rest(parts, 1, parts.Length - 1));
					}
					EngineHost.Run(0.5f);
					break;
				case "wait":
					EngineHost.Run(Seconds(parts[1]));
					break;
				case "pause":
				case "resume":
					EngineHost.Pause(parts[0] == "pause");
					EngineHost.Run(0.5f);
					break;
				case "quit":
					EngineHost.Quit();
					GameServer.Stop();
					return 0;
				default:
					Console.WriteLine("commands: tap PATH | hold PATH SECONDS | wait SECONDS | pause | resume | quit");
					break;
			}
		}
		EngineHost.Quit();
		GameServer.Stop();
		return 0;
	}

	static string Rest(string[] parts, int from, int to)
	{
		return string.Join(" ", parts, from, Math.Max(0, to - from));
	}

	static float Seconds(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
