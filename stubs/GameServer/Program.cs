// Stand-in of the game's server: the console program, `dotnet run --project stubs/GameServer -- <port>`.
using System;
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
				Console.Error.WriteLine("usage: GameServer <port>");
				return 2;
			}

			var server = new GameServer();
			server.Log = Console.WriteLine;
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
