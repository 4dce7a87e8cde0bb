// Stand-in for the engine's player, the console program: boots the game (StandInPlayer.Boot), then hands
// each line read from standard input to the game's developer console and prints its answer, and ends
// when input ends. Saves and PlayerPrefs go to the folder given as `--data <folder>`, else to the
// UNITY_PLAYER_DATA environment variable, else to a folder under the user's local application data.
using System;
using System.IO;

namespace UnityPlayer
{
	public static class Program
	{
		const string DataVariable = "UNITY_PLAYER_DATA";

		public static int Main(string[] args)
		{
			string dataPath = DataPath(args);
			Console.Out.WriteLine("[player] data folder: " + dataPath);

			StandInPlayer player;
			try
			{
				player = StandInPlayer.Boot(dataPath);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[player] the game did not start: " + e);
				return 1;
			}
			Console.Out.WriteLine("[player] loaded; scene " + UnityEngine.Application.loadedLevelName + ". Type console commands (help lists them).");

			string line;
			while ((line = Console.In.ReadLine()) != null && !UnityEngine.Application.HasQuit)
			{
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
