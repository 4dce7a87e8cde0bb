// Stand-in for the engine's player, the console program: boots the game (StandInPlayer.Boot; `look` answers
// while it loads), then hands each line read from standard input to the game's developer console and prints
// its answer, and ends when input ends. Saves and PlayerPrefs go to the folder given as `--data <folder>`, else to the
// UNITY_PLAYER_DATA environment variable, else to a folder under the user's local application data.
// With `--server http://127.0.0.1:N` the game uses that server (stubs/GameServer run by itself, shared by
// several players) instead of starting its own. `--facebook <id>` is the Facebook account the player
// signs in to (ASocial_Wrapper.FacebookAccountId); players given the same id share the account.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace UnityPlayer
{
	public static class Program
	{
		const string DataVariable = "UNITY_PLAYER_DATA";
		const int IdleFrameMilliseconds = 33;

		public static int Main(string[] args)
		{
			string dataPath = DataPath(args);
			Console.Out.WriteLine("[player] data folder: " + dataPath);

			if (Option(args, "--facebook") != null)
			{
				ASocial_Wrapper.FacebookAccountId = Option(args, "--facebook");
			}

			// Lines are read on their own thread so that frames keep running while nobody types, as
			// on a device (the game restarts when the wall clock jumps between two frames).
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string read;
				while ((read = Console.In.ReadLine()) != null)
				{
					lines.Add(read);
				}
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();

			// While the game loads, `look` is answered (the loading screen); the first other line waits
			// for the first scene.
			string held = null;
			StandInPlayer player;
			try
			{
				player = StandInPlayer.Boot(dataPath, Option(args, "--server"), loading =>
				{
					while (held == null && lines.TryTake(out held) && held.Trim() == "look")
					{
						Console.Out.WriteLine("> " + held);
						Console.Out.WriteLine(loading.Device(held).TrimEnd());
						held = null;
					}
				});
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[player] the game did not start: " + e);
				return 1;
			}
			Console.Out.WriteLine("[player] loaded; scene " + UnityEngine.Application.loadedLevelName + ". Type console commands (help lists them).");

			while ((held != null || !lines.IsCompleted) && !UnityEngine.Application.HasQuit)
			{
				string line = held;
				held = null;
				if (line == null && !lines.TryTake(out line, IdleFrameMilliseconds))
				{
					player.RunFrames(1);
					continue;
				}
				if (line.Trim().Length == 0)
				{
					continue;
				}
				string answer = player.Type(line);
				Console.Out.WriteLine("> " + line);
				Console.Out.WriteLine(answer.TrimEnd());
			}

			player.Quit();
			return 0;
		}

		/// <summary>
		/// The value after the option name, or null when the option is not given.
		/// </summary>
		static string Option(string[] args, string name)
		{
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == name)
				{
					return args[i + 1];
				}
			}
			return null;
		}

		static string DataPath(string[] args)
		{
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--data")
				{
					return Path.GetFullPath(args[i + 1]);
				}
			}
			string fromEnvironment = Environment.GetEnvironmentVariable(DataVariable);
			if (!string.IsNullOrEmpty(fromEnvironment))
			{
				return Path.GetFullPath(fromEnvironment);
			}
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "UnityPlayer");
		}
	}
}
