// The start: what the Unity player does for the game. It starts the server stand-in in this process,
// sends the client's hosts to it (WWW_HOSTS) unless the setting is given, registers the scene table,
// loads the Login scene and reads console commands (PlayerConsole), one a line; when it ends it writes the PlayerPrefs, as
// the engine does when the application quits.
using System;
using GameServer;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int port = StumServer.DefaultPort;
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--port") port = int.Parse(args[i + 1]);
		using (StumServer server = new StumServer(port))
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WWW_HOSTS")))
				Environment.SetEnvironmentVariable("WWW_HOSTS", server.HostsSetting);
			Scenes.Register();
			PlayerLoop.LoadScene("Login");
			PlayerConsole console = new PlayerConsole(Console.Out);
			PlayerLoop.RunUntilIdle();
			string line;
			while (!PlayerLoop.quitRequested && (line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit") break;
				console.Execute(line);
			}
			PlayerPrefs.Save();
		}
		return 0;
	}
}
