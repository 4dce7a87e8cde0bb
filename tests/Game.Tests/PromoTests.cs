using System;
using System.IO;
using UnityEngine;
using Xunit;
using GameServer;
using UnityPlayer;

namespace Game.Tests
{
	/// <summary>
	/// Promotions and events (the running and the ended event of event_timing.csv, their promos and
	/// the "Promos" screen), the crossover variables and the community event, through the game
	/// booted as the player boots it.
	/// </summary>
	public class PromoTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "promo-tests-" + Guid.NewGuid().ToString("N"));
		LocalServer server;

		public void Dispose()
		{
			FrameDriver.Reset();
			if (server != null)
			{
				server.Dispose();
			}
			if (Directory.Exists(dataFolder))
			{
				Directory.Delete(dataFolder, true);
			}
		}

		/// <summary>A device whose player was already created: its id is in PlayerPrefs.</summary>
		void GivePlayerId(string playerId)
		{
			FrameDriver.Reset();
			Directory.CreateDirectory(dataFolder);
			Application.persistentDataPath = dataFolder;
			PlayerPrefs.SetString("player_id", playerId);
			PlayerPrefs.Save();
		}

		[Fact]
		public void CrossoverVariablesAreKeptOnTheServerAcrossARestart()
		{
			server = LocalServer.Start();
			GivePlayerId("alice");
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				Assert.Equal("promo_shown = ", player.Type("cross_get promo_shown"));
				Assert.Equal("Set promo_shown to 1", player.Type("cross_set promo_shown 1"));
				Assert.Equal("promo_shown = 1", player.Type("xo_get promo_shown"));
				Assert.Equal("Launching KKH", player.Type("kkh"));
				player.Quit();
			}
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				Assert.True(GameManager.Instance.GetGtComponent<CrossoverManager>().HasReceivedVars());
				Assert.Equal("promo_shown = 1", player.Type("cross_get promo_shown"));
			}
		}

		[Fact]
		public void CommunityProgressIsEveryPlayersDropletsOnTheServer()
		{
			server = LocalServer.Start();
			GivePlayerId("bob");
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				Assert.Equal("CommunityEvent next goal: 1000 current index: 0", player.Type("glgoal"));
				Assert.Equal("Set player contribution to 1200. Please wait for server.", player.Type("glprog 1200"));
				player.RunFrames(10);
				Assert.Equal("CommunityEvent Progress: 1200", player.Type("glprog"));
				Assert.Equal("CommunityEvent next goal: 5000 current index: 1", player.Type("glgoal"));

				// A verified droplet purchase moves the pending droplets into the contribution.
				VariableTable vars = GameManager.Instance.GetGtComponent<VariableTable>();
				vars.SetValue("droplets_pending", 300);
				GameManager.Instance.GetGtComponent<CommunityEventManager>().RedeemOnReceiptVerified(300);
				player.RunFrames(10);
				Assert.Equal(0, vars.GetValue("droplets_pending"));
				Assert.Equal("CommunityEvent Progress: 1500", player.Type("glprog"));
			}
		}
	}
}
