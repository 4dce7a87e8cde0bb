// Stand-in for the game's server run by itself, for players started with `--server`: serves on
// 127.0.0.1 at the port given as `--port N` (else a free one) until stopped. Each line read from standard
// input is a console line of the server (LocalServer.Command: set a remote constant or kill switch, list
// them, set the app versions, offer a soft-update file); its answer is printed. The files offered are
// served from the folder given as `--assets <folder>`. The server goes on serving when input ends.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			string assets = null;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port" && !int.TryParse(args[i + 1], out port))
				{
					Console.Error.WriteLine("[server] --port takes a number: " + args[i + 1]);
					return 1;
				}
				if (args[i] == "--assets")
					assets = System.IO.Path.GetFullPath(args[i + 1]);
			}

			using (LocalServer server = port > 0 ? LocalServer.Start(port) : LocalServer.Start())
			{
				server.AssetFolder = assets;
				Console.Out.WriteLine("[server] serving on " + server.BaseUrl + " until stopped; lines: set <key> <value>, constants, version <live> [<min>], offer <list> <file> <version> ...");
				string line;
				while ((line = Console.In.ReadLine()) != null)
				{
					if (line.Trim().Length > 0)
					{
						Console.Out.WriteLine(server.Command(line));
					}
				}
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
