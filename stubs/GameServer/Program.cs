// Stand-in of the game's server: the console program, `dotnet run --project stubs/GameServer -- <port> [options]`.
using System;
using System.IO;
using System.Threading;

namespace GameServerStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: GameServer <port> [--version <product identifier>/<main bundle version>] [--updates <folder>] [--data <folder>] [--motd <file>]");
				return 2;
			}

			var server = new GameServer();
			server.UpdatesFolder = GameServer.FindUpdatesFolder();
			// The game's data folder, whose in-app products the redeem answers: by default the one that holds the updates.
			string data = server.UpdatesFolder != null ? Path.GetDirectoryName(server.UpdatesFolder) : null;
			for (int i = 1; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--version")
				{
					server.CurrentVersionHash = GameServer.VersionHash(args[i + 1]);
				}
				else if (args[i] == "--updates")
				{
					server.UpdatesFolder = args[i + 1];
				}
				else if (args[i] == "--data")
				{
					data = args[i + 1];
				}
				else if (args[i] == "--motd")
				{
					server.MessageOfTheDay = File.ReadAllText(args[i + 1]).Trim();
				}
			}

			server.Log = Console.WriteLine;
			if (data != null)
			{
				server.LoadProducts(data);
				server.LoadActivations(data);
			}
			server.Start(port);
			Console.WriteLine("game server stand-in listening on http://127.0.0.1:" + server.Port + "/ (Ctrl+C stops it)");

			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
