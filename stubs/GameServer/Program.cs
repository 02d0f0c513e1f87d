// Stand-in for the game's server, run as a program: `dotnet run --project stubs/GameServer [port]` (or env GAME_SERVER_PORT; default 8810).
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public const int DefaultPort = 8810;

		public static void Main(string[] args)
		{
			string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			int port = string.IsNullOrEmpty(portText) ? DefaultPort : int.Parse(portText);

			Server server = new Server();
			server.Start(port);
			Console.WriteLine("Game server stand-in at " + server.RootUrl + " (API " + server.RootUrl + "1.0/, assets " + server.RootUrl + "cdn/); Ctrl+C stops it.");

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => {
				e.Cancel = true;
				stop.Set();
			};
			stop.WaitOne();
			server.Stop();
		}
	}
}
