/*
 * Each test resets FrameDriver, boots the game into its own temporary folder, and drives it
 * through typed console lines, checking scene, values and answers. Dispose deletes the folder. The
 * last test boots twice into the same folder, so the second boot reads the save and session count
 * left by the first.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using UnityPlayer;
using pellaNo.GameSystems;

namespace Game.Tests
{
	/// <summary>
	/// The game booted as the console player boots it (boot scene, server stand-in, load sequence,
	/// first scene), then driven through its developer console.
	/// </summary>
	public class BootTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "boot-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameHost.CleanUp(dataFolder);
		}

		[Fact]
		public void BootReachesTheFirstSceneAndTheConsoleAnswers()
		{
			// Reset before every boot, including the second boot in ASecondBootLoadsTheSave, so
			// frame state from an earlier game does not carry over.
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.False(GameManager.Instance.IsLoading);
				// A new player's first quest sends them from the first location to PlayerSelect.
				Assert.Equal("PlayerSelect", Application.loadedLevelName);

				string help = player.Type("help");
				Assert.Contains("appinfo (debug)", help);    // torveLioCommands
				Assert.Contains("addcash (currency)", help); // DebugCommandManager
				Assert.Contains("sgig (gig)", help);         // GigManager

				Assert.Equal("1", player.Type("sessions"));
				Assert.StartsWith("Unknown command: nosuchcommand", player.Type("nosuchcommand"));

				int cash = GameManager.Instance.GetGtComponent<Player>().Data.GetValue("cash");
				Assert.Equal("Cash incremented by 250", player.Type("addcash 250"));
				Assert.Equal(cash + 250, GameManager.Instance.GetGtComponent<Player>().Data.GetValue("cash"));
			}
		}

		[Fact]
		public void CostsArePaidFromThePlayersValues()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameManager manager = GameManager.Instance;
				gtPlayerData data = manager.GetGtComponent<Player>().Data;
				player.Type("addcash 100");
				int cash = data.GetValue("cash");

				// With cash at c, a cost of c passes and c + 1 fails; the failed spend leaves c
				// untouched, and spending 40 leaves c - 40.
				Assert.True(manager.CheckCost("cash", cash));
				Assert.False(manager.CheckCost("cash", cash + 1));
				Assert.False(manager.SpendCost("cash", cash + 1));
				Assert.Equal(cash, data.GetValue("cash"));
				Assert.True(manager.SpendCost("cash", 40));
				Assert.Equal(cash - 40, data.GetValue("cash"));

				int gems = data.GetValue("gems");
				Assert.False(manager.SpendCost("gems", gems + 1));
				Assert.Equal(gems, data.GetValue("gems"));
			}
		}

		[Fact]
		public void WipeSaveRestartsTheGameOnAFreshSave()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				int startingCash = GameManager.Instance.GetGtComponent<Player>().Data.GetValue("cash");
				player.Type("addcash 100");
				player.Type("save");

				Assert.Equal("Save wiped. Now restarting...", player.Type("wipesave"));
				// 300 frames give the restart time to reload and reach its first scene.
				player.RunFrames(300);

				Assert.False(GameManager.Instance.IsLoading);
				Assert.Equal("PlayerSelect", Application.loadedLevelName);
				// The 100 cash added before the wipe is gone, so the restart began on a fresh
				// save.
				Assert.Equal(startingCash, GameManager.Instance.GetGtComponent<Player>().Data.GetValue("cash"));
			}
		}

		[Fact]
		public void ASecondBootLoadsTheSave()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				// Leaving PlayerSelect first makes downtown the saved location that the second
				// boot comes back to.
				player.Type("tap PlayerSelectUI.OnDoneClicked");
				player.Type("setv boot_test_value 42");
				player.Type("loc downtown");
				player.Type("save");
				player.Quit();
			}
			Assert.True(File.Exists(Path.Combine(dataFolder, "save.json")));

			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.Equal("downtown", Application.loadedLevelName);
				Assert.Equal("key: boot_test_value, value: 42", player.Type("vars boot_test_value"));
				// The session count goes up by one on each boot that reads the save.
				Assert.Equal("2", player.Type("sessions"));
			}
		}
	}
}
