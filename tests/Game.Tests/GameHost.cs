using System;
using System.IO;
using UnityEngine;
using Xunit;
using pellaNo.Manager;
using pellaNo.Objects;

// The game keeps its state in statics (the engine stand-in, the manager singleton, the console's
// command table, the time offset), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// A GameManager on a fresh engine, holding only the components a test names, kept the way
	/// gtGameManager keeps the components it creates (GetGtComponent finds them).
	/// </summary>
	internal static class GameHost
	{
		public static GameManager Start(params Type[] components)
		{
			FrameDriver.Reset();
			// PlayerPrefs and saves of earlier runs stay out of the test.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();

			foreach (Type type in components)
			{
				GameObject holder = new GameObject(type.Name);
				holder.transform.SetParent(manager.transform);
				manager.AddUpdatableGtComponent((IGtComponent)holder.AddComponent(type));
			}

			return manager;
		}

		/// <summary>
		/// A device whose player was already created: a fresh engine whose PlayerPrefs, in the
		/// given data folder, hold the player's id.
		/// </summary>
		public static void GivePlayerId(string folder, string playerId)
		{
			FrameDriver.Reset();
			Directory.CreateDirectory(folder);
			Application.persistentDataPath = folder;
			PlayerPrefs.SetString("player_id", playerId);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Takes a new player, whom the first quest sent to PlayerSelect, home: arriving completes the
		/// first quest, whose popup is collected; then the back key until no screen is open (a running
		/// event opens its promo screen by itself).
		/// </summary>
		public static void GoHome(UnityPlayer.StandInPlayer player)
		{
			player.Type("loc home_apartment");
			player.RunFrames(30);
			player.Type("back");
			player.RunFrames(30);
			for (int i = 0; i < 5 && GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen != null; i++)
			{
				player.Type("back");
			}
		}

		/// <summary>After a test: the engine reset (PlayerPrefs let go) and the test's data folder deleted.</summary>
		public static void CleanUp(string folder)
		{
			FrameDriver.Reset();
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
		}

		/// <summary>Runs frames until done holds, or for 20 seconds (the server's answers take a moment).</summary>
		public static void Until(UnityPlayer.StandInPlayer player, Func<bool> done)
		{
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
			{
				player.RunFrames(5);
			}
		}

		/// <summary>
		/// Skips the device's clock forward a minute at a time (a jump of 90 s or more restarts the game: the
		/// game's clock-manipulation check).
		/// </summary>
		public static void PassTime(UnityPlayer.StandInPlayer player, int seconds)
		{
			for (int left = seconds; left > 0; left -= 60)
			{
				player.Type("timeskips " + Math.Min(60, left));
			}
		}
	}
}
