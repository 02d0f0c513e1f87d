// Stand-in for the Unity player: loads the "TitleScreen" scene (see TitleScene), runs the frame loop until the boot leaves the title, and prints the game's log.
using System;
using UnityEngine;

public static class Program
{
	const float kMaxSeconds = 300f;

	public static int Main(string[] args)
	{
		GameServer.Server server = null;
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_ROOT")))
		{
			server = new GameServer.Server();
			server.Start(GameServer.Program.DefaultPort);
			Environment.SetEnvironmentVariable("GAME_SERVER_ROOT", server.RootUrl);
		}
		Console.WriteLine("Game server: " + Environment.GetEnvironmentVariable("GAME_SERVER_ROOT") + ", data: " + Application.persistentDataPath);

		TitleScene.Install();
		Application.LoadLevel("TitleScreen");

		bool left = FrameLoop.RunUntil(() => Application.loadedLevelName != "TitleScreen", kMaxSeconds);
		Console.WriteLine(left ? "Loaded level: " + Application.loadedLevelName : "Still on the title after " + kMaxSeconds + " s.");

		if (server != null)
		{
			server.Stop();
		}
		return left ? 0 : 1;
	}
}
