// Stand-in of the game's server: the console program, `dotnet run --project stubs/GameServer -- <port> [data folder]`.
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
				Console.Error.WriteLine("usage: GameServer <port> [data folder]");
				return 2;
			}

			var server = new GameServer();
			server.Log = Console.WriteLine;
			string data = args.Length > 1 ? args[1] : FindDataFolder();
			if (data != null)
			{
				server.LoadProducts(data);
			}
			server.Start(port);
			Console.WriteLine("game server stand-in listening on http://127.0.0.1:" + server.Port + "/ (Ctrl+C stops it)");

			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			server.Stop();
			return 0;
		}

		/// <summary>The game's data folder: data/ in the current folder or above it.</summary>
		private static string FindDataFolder()
		{
			for (string dir = Directory.GetCurrentDirectory(); dir != null; dir = Path.GetDirectoryName(dir))
			{
				if (File.Exists(Path.Combine(dir, "data", "Resources", "__PRECACHED_BUNDLES__", "AppConfig", "InAppBilling.xml")))
				{
					return Path.Combine(dir, "data");
				}
			}
			return null;
		}
	}
}
