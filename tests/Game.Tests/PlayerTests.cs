using System;
using System.IO;
using System.Net.Http;
using UnityEngine;
using Xunit;
using UnityPlayer;
using GameServer;

namespace Game.Tests
{
	/// <summary>
	/// A new player's character creation in PlayerSelect, through the player's own taps.
	/// </summary>
	public class PlayerTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "player-tests-" + Guid.NewGuid().ToString("N"));
		LocalServer server;

		public void Dispose()
		{
			if (server != null)
			{
				server.Dispose();
			}
			GameHost.CleanUp(dataFolder);
		}

		[Fact]
		public void ANewPlayerChoosesALookAndDoneCommitsThemAndTakesThemHome()
		{
			server = LocalServer.Start();
			FrameDriver.Reset();
			// Quitting in PlayerSelect, uncommitted, leads back to PlayerSelect at the next start.
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				Assert.Equal("PlayerSelect", Application.loadedLevelName);
				player.Quit();
			}
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				Player me = GameManager.Instance.GetGtComponent<Player>();
				VariableTable vars = GameManager.Instance.GetGtComponent<VariableTable>();
				Assert.Equal("PlayerSelect", Application.loadedLevelName);
				Assert.True(string.IsNullOrEmpty(me.PlayerId));

				player.Type("tap AvatarSelecter.SetSex boy");
				player.Type("tap PlayerSelectUI.OnCustomizeClicked");
				player.RunFrames(30);
				Assert.Equal("Customization", Application.loadedLevelName);
				// Leaving the look goes back to player select, still uncommitted.
				player.Type("back");
				player.RunFrames(30);
				Assert.Equal("PlayerSelect", Application.loadedLevelName);
				Assert.Equal(0, vars.GetValue("player_selected"));

				player.Type("tap PlayerSelectUI.OnDoneClicked");
				player.RunFrames(60);
				Assert.Equal("home_apartment", Application.loadedLevelName);
				Assert.True(Guid.TryParse(me.PlayerId, out _));
				Assert.Equal(me.PlayerId, PlayerPrefs.GetString("player_id"));
				Assert.Equal(1, vars.GetValue("player_selected"));
				Assert.Equal("he", vars.GetString("player_heshe"));
				Assert.Equal(500, me.Data.GetValue("cash"));

				// The server holds the new player's public record, with the random name commit gave.
				string summary = new HttpClient().GetStringAsync(server.BaseUrl + "/char_summary/" + me.PlayerId + "/char_1").Result;
				Assert.True(summary.Contains("\"name\":\"" + vars.GetString("player_name") + "\""), summary);
				Assert.Contains("\"sex\":0", summary);
				// It carries the look the player's handler holds.
				Assert.Contains("\"hair\":\"" + me.CustomizationHandler.EquippedCustomizations["hair"] + "\"", summary);
				Assert.Contains("\"hair_colour\":\"" + me.CustomizationHandler.EquippedColours["hair_colour"] + "\"", summary);

				// The name entry (the launch_keyboard quest event's popup) refuses a profane name, and
				// the record takes the typed one.
				player.Type("back");
				player.RunFrames(30);
				GameManager.Instance.GetGtComponent<PopupManager>().PopupKeyboard("player_name", vars.GetString("player_name"));
				player.RunFrames(30);
				player.Type("tap SelectableKeyboardText");
				player.Type("type darn it");
				Assert.Contains("Looks like your text contains profanity", player.Type("look"));
				Assert.NotEqual("darn it", vars.GetString("player_name"));
				player.RunFrames(30);
				player.Type("tap SimplePopup.HandleButtonPressed");
				player.RunFrames(30);
				player.Type("tap SelectableKeyboardText");
				player.Type("type Robin");
				player.RunFrames(30);
				summary = new HttpClient().GetStringAsync(server.BaseUrl + "/char_summary/" + me.PlayerId + "/char_1").Result;
				Assert.True(summary.Contains("\"name\":\"Robin\""), summary);
			}
		}

		/// <summary>
		/// A level reached in PlayerSelect (a UI-screen location) waits; at home it opens the level-up
		/// popup, whose close drops the level's rewards at the avatar, paid once by their pickups, and the
		/// top bar shows the new level.
		/// </summary>
		[Fact]
		public void ALevelReachedShowsItsPopupAndItsRewardsArePaidByTheirPickups()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				PlayerData data = GameManager.Instance.GetGtComponent<Player>().Data;
				player.Type("xp 10");
				Assert.Equal(1, data.CurrentLevel);
				Assert.Contains("popups: none", player.Type("look"));

				player.Type("tap PlayerSelectUI.OnDoneClicked");
				player.RunFrames(60);
				string look = player.Type("look");
				// The first quest's popup waits behind it.
				Assert.Contains("popups: LevelupPopup\n", look);
				Assert.Contains("You reached level 2! New projects are waiting.", look);
				Assert.Equal(2, data.CurrentLevel);
				int cash = data.GetValue("cash");
				int gems = data.GetValue("gems");

				player.Type("tap LevelupPopup.HandleButtonPressed");
				player.RunFrames(30);
				Assert.Equal(cash, data.GetValue("cash"));
				for (int i = 0; i < 10 && player.Type("tap RewardObject#1").StartsWith("tapped"); i++)
				{
				}
				player.RunFrames(60);
				Assert.Equal(cash + 150, data.GetValue("cash"));
				Assert.Equal(gems + 1, data.GetValue("gems"));
				// The first quest's popup collected, the top bar shows.
				player.Type("back");
				Assert.Contains("levelText: 2", player.Type("look"));
			}
		}
	}
}
