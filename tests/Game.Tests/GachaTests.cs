using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using UnityPlayer;
using GameServer;

namespace Game.Tests
{
	/// <summary>
	/// Gift boxes (jobs.md J26): buying and opening a box on the Gacha and GiftSelect screens, the
	/// console commands, the daily gift, the draw's rules; gifts between friends (J19).
	/// </summary>
	public class GachaTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "gacha-tests-" + Guid.NewGuid().ToString("N"));

		LocalServer server;

		public void Dispose()
		{
			if (server != null)
			{
				server.Dispose();
			}
			pellaNo.gtTime.ResetDebugOffset();
			GameHost.CleanUp(dataFolder);
		}

		static GachaManager Gacha
		{
			get { return GameManager.Instance.GetGtComponent<GachaManager>(); }
		}

		static Player ThePlayer
		{
			get { return GameManager.Instance.GetGtComponent<Player>(); }
		}

		static void Tap(StandInPlayer player, string line)
		{
			player.RunFrames(30);
			string answer = player.Type(line);
			Assert.True(answer.StartsWith("tapped"), answer);
		}

		/// <summary>A player past the tutorial, below the running event's level (its screen would open by itself).</summary>
		static StandInPlayer Boot(string folder, string serverUrl = null)
		{
			StandInPlayer player = serverUrl == null ? StandInPlayer.Boot(folder) : StandInPlayer.Boot(folder, serverUrl);
			player.Type("skiptut");
			player.Type("level 2");
			GameHost.GoHome(player);
			return player;
		}

		[Fact]
		public void TheGachaScreenOverTheWardrobeShowsItsBoxes()
		{
			using (StandInPlayer player = Boot(dataFolder))
			{
				Tap(player, "tap customizationButton");
				Tap(player, "tap giftboxButton");
				Assert.Contains("GiftboxUI(Clone)/buttonText: buy", player.Type("look"));
			}
		}

		[Fact]
		public void ABoxBoughtOnTheGachaScreenCostsItsGemsAfterTheConfirmationAndGivesAnItemTheWardrobeHolds()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = Boot(dataFolder))
			{
				ThePlayer.Data.IncrementValue("gems", 10 - ThePlayer.Data.GetValue("gems"));
				Tap(player, "tap giftboxButton");
				string look = player.Type("look");
				Assert.Contains("screen: Gacha", look);
				Assert.Contains("GiftboxUI(Clone)/buttonText: buy", look);
				Assert.Contains("GiftboxUI(Clone)/costText: 10", look);

				// Cancel changes nothing; OK pays and opens the box's nine boxes.
				Tap(player, "tap GiftboxUI.OnBuyButton");
				Tap(player, "tap Alert.HandleNegativeButtonPressed");
				Assert.Equal(10, ThePlayer.Data.GetValue("gems"));
				Tap(player, "tap GiftboxUI.OnBuyButton");
				Tap(player, "tap Alert.HandlePositiveButtonPressed");
				Assert.Equal(0, ThePlayer.Data.GetValue("gems"));
				Assert.Equal(1, Gacha.PendingGiftboxes["box_daily"]);
				player.RunFrames(30);
				Assert.Contains("screen: GiftSelect", player.Type("look"));

				// The box's prioritized item comes first: the girl's blouse, into the wardrobe.
				Tap(player, "tap GiftItemOpen#4.OnPressed");
				player.RunFrames(30);
				Assert.False(Gacha.PendingGiftboxes.ContainsKey("box_daily"));
				Assert.True(ThePlayer.CustomizationHandler.IsItemUnlocked("top_girl_blouse"));
				Assert.True(Gacha.CurrentGiftboxProgress["box_daily"].ItemIsCollected["top_girl_blouse"]);

				// Collected, the other boxes show what they held, then "Open More" for the price.
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				player.RunFrames(120);
				look = player.Type("look");
				Assert.Contains("okButton/mainText: Open More", look);
				Assert.Contains("okButton/costText: 10", look);

				// With too few gems it is refused: the not-enough popup, nothing spent or opened.
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				Assert.Contains("NotEnoughPopup", player.Type("look"));
				Assert.Equal(0, ThePlayer.Data.GetValue("gems"));
				Assert.Empty(Gacha.PendingGiftboxes);
			}
		}

		[Fact]
		public void ConsoleCommandsRewardProgressCollectAndOpenBoxesAndTheBoxesAreSaved()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = Boot(dataFolder))
			{
				// A giftbox reward drops a pickup that unlocks the box when collected.
				Assert.Equal("Spawning 1 reward objects of type giftbox", player.Type("reward giftbox 1 box_daily"));
				Assert.Equal("Giftbox with id = nope does not exist.", player.Type("reward giftbox 1 nope"));
				Tap(player, "tap RewardObject#1");
				player.RunFrames(60);
				Assert.Equal(1, Gacha.PendingGiftboxes["box_daily"]);

				// Stickers reaching a reward's threshold collect it, shown in the event reward popup.
				Assert.Equal("Giftbox box_daily progressed to 3", player.Type("gbprog box_daily 3"));
				Assert.Equal(3, Gacha.CurrentGiftboxProgress["box_daily"].Progress);
				Assert.True(ThePlayer.CustomizationHandler.IsItemUnlocked("top_girl_blouse"));
				Assert.Contains("popups: EventRewardPopup", player.Type("look"));
				Tap(player, "tap EventRewardPopup.OnCollectClicked");
				Assert.Equal("shoes_girl_heels", Gacha.GetNextItem("box_daily").ItemId);

				Assert.Equal("shoes_girl_heels unlocked.", player.Type("gbcol box_daily shoes_girl_heels"));
				Assert.True(ThePlayer.CustomizationHandler.IsItemUnlocked("shoes_girl_heels"));
				Assert.Equal("Invalid item", player.Type("gbcol box_daily nope"));
				int cash = ThePlayer.Data.GetValue("cash");
				player.Type("gbcol box_daily cash_small");
				Assert.Equal(cash + 250, ThePlayer.Data.GetValue("cash"));
				Assert.True(Gacha.IsGiftboxComplete("box_daily"));

				// gb opens the box: the unopened one is used.
				Assert.Equal("Opening gift box..", player.Type("gb box_daily"));
				player.RunFrames(30);
				Tap(player, "tap GiftItemOpen#1.OnPressed");
				Assert.Empty(Gacha.PendingGiftboxes);
				player.Type("reward giftbox 1 box_city_lights");
				Tap(player, "tap RewardObject#1");
				player.RunFrames(60);
				player.Quit();
			}

			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.True(Gacha.CurrentGiftboxProgress["box_daily"].Progress >= 3);
				Assert.True(Gacha.CurrentGiftboxProgress["box_daily"].ItemIsCollected["shoes_girl_heels"]);
				Assert.False(Gacha.CurrentGiftboxProgress["box_daily"].ItemIsCollected["cash_small"]);
				Assert.Equal(1, Gacha.PendingGiftboxes["box_city_lights"]);
			}
		}

		[Fact]
		public void TheDailyGiftComesOnceADayAfterTheLastOneIsOpened()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = Boot(dataFolder))
			{
				player.Type("setv daily_giftbox_available 1");
				player.Quit();
			}

			// A day later the free box is there; the next comes a day after it is opened, never two.
			for (int day = 0; day < 3; day++)
			{
				pellaNo.gtTime.SetDebugOffset(pellaNo.gtTime.SECONDS_IN_DAY);
				FrameDriver.Reset();
				using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
				{
					player.RunFrames(30);
					Assert.Equal(1, Gacha.PendingGiftboxes["box_daily"]);
					if (day > 0)
					{
						player.Quit();
						continue;
					}
					GameHost.GoHome(player);
					player.Type("gb box_daily");
					player.RunFrames(30);
					Tap(player, "tap GiftItemOpen#1.OnPressed");
					Assert.Empty(Gacha.PendingGiftboxes);
					Assert.InRange(Gacha.Gifter.GetSecondsRemaining("box_daily"), pellaNo.gtTime.SECONDS_IN_DAY - 5, pellaNo.gtTime.SECONDS_IN_DAY);
					player.Quit();
				}
			}
		}

		[Fact]
		public void TheDrawGivesPrioritizedItemsFirstThenWeighsWhatThePlayerCanStillGetAndRevealsByCategory()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = Boot(dataFolder))
			{
				GachaManager gacha = Gacha;
				int highest;
				Assert.False(gacha.IsGiftboxProgressComplete("box_daily", out highest));
				Assert.Equal(5, highest);

				// A girl gets the girl's prioritized top first; the boy's items never come.
				Queue<string> prioritized = gacha.GetPrioritizedItems("box_daily");
				Assert.Equal(new[] { "top_girl_blouse" }, prioritized.ToArray());
				int weight = 10 + 5 + 10 + 5;
				string used = string.Empty;
				GachaDataManager.GiftboxItem first = gacha.GetRandomGift("box_daily", 0, ref weight, ref prioritized, ref used);
				Assert.Equal("top_girl_blouse", first.ItemId);
				Assert.Equal("top_girl_blouse", used);
				gacha.ProgressGift(first, 0);

				// Collected, a one-time item is drawn no more; the rest come by weight.
				HashSet<string> drawn = new HashSet<string>();
				for (int i = 0; i < 60; i++)
				{
					int total = 10 + 5 + 10 + 5;
					drawn.Add(gacha.GetRandomGift("box_daily", i % 9, ref total, ref prioritized, ref used).ItemId);
				}
				Assert.Equal(new[] { "cash_small", "gems_small", "shoes_girl_heels", "sticker_heart" }, drawn.OrderBy(id => id));

				// The other boxes show one of each reveal category the box names, never the item given.
				used = "shoes_girl_heels";
				int[] remaining = null;
				List<GachaDataManager.GiftboxItem>[] lists = null;
				int[] weights = null;
				Assert.Equal("sticker_heart", gacha.GetRevealGift("box_daily", false, ref used, ref remaining, ref lists, ref weights).ItemId);
				// (Eight boxes a screen, for five screens: the draw is by weight.)
				Assert.Equal(new[] { "cash_small", "gems_small", "sticker_heart" }, Enumerable.Range(0, 40).Select(i =>
				{
					if (i % 8 == 0)
					{
						remaining = null;
						lists = null;
						weights = null;
					}
					return gacha.GetRevealGift("box_daily", false, ref used, ref remaining, ref lists, ref weights).ItemId;
				}).Distinct().OrderBy(id => id));

				// Progress complete: stickers are drawn no more.
				player.Type("gbprog box_daily 5");
				Assert.True(gacha.IsGiftboxProgressComplete("box_daily", out highest));
				Assert.True(gacha.IsItemIgnored(gacha.Data.Giftboxes["box_daily"].GiftboxItems["sticker_heart"], true));

				// An event box is active between its start and end.
				Assert.True(gacha.GiftboxIsActive("box_city_lights"));
				pellaNo.gtTime.SetDebugOffset(10 * 365 * pellaNo.gtTime.SECONDS_IN_DAY);
				Assert.False(gacha.GiftboxIsActive("box_city_lights"));
				Assert.True(gacha.GiftboxIsActive("box_daily"));
				pellaNo.gtTime.ResetDebugOffset();

			}

			// With the gacha kill switch on, the gift button opens nothing.
			server = LocalServer.Start();
			server.Command("set gacha 1");
			FrameDriver.Reset();
			using (StandInPlayer player = Boot(Path.Combine(dataFolder, "killed"), server.BaseUrl))
			{
				Tap(player, "tap giftboxButton");
				string look = player.Type("look");
				Assert.True(look.Contains("screen: none"), look);
			}
		}

		/// <summary>The server gone when the gift is sent: the player is told and the wardrobe stays open, gifting.</summary>
		[Fact]
		public void AGiftTheServerDoesNotTakeKeepsTheWardrobeOpenAndSaysSo()
		{
			server = LocalServer.Start();
			using (StandInPlayer bob = BootAs("bob"))
			{
				bob.Type("sfr");
				bob.Quit();
			}

			FrameDriver.Reset();
			using (StandInPlayer ann = BootAs("ann"))
			{
				DressBobInTheSequinTop(ann);
				server.Dispose();
				server = null;
				Tap(ann, "tap LevelupPopup.HandleButtonPressed");
				ann.RunFrames(60);
				Assert.Contains("Your gift could not be sent.", ann.Type("look"));
				Assert.True(GameManager.Instance.GetGtComponent<GiftingEngine>().IsActive);
			}
		}

		/// <summary>A created player (its id in PlayerPrefs) on the shared server, at home.</summary>
		StandInPlayer BootAs(string playerId, bool goHome = true)
		{
			string folder = Path.Combine(dataFolder, playerId);
			GameHost.GivePlayerId(folder, playerId);
			StandInPlayer player = StandInPlayer.Boot(folder, server.BaseUrl);
			if (goHome)
			{
				GameHost.GoHome(player);
			}
			return player;
		}

		/// <summary>
		/// Ann befriends Bob, dresses him in the sequin top on the Contacts screen's gift button (the
		/// wardrobe, at the gift prices) and presses OK: the checkout popup is up.
		/// </summary>
		static void DressBobInTheSequinTop(StandInPlayer ann)
		{
			ann.Type("level 2");
			ann.Type("setv player_selected 1");
			ann.Type("friends bob");
			ann.RunFrames(60);
			GameManager.Instance.GetGtComponent<GiftingEngine>().StartGifting("bob");
			ann.RunFrames(60);
			Assert.True(GameManager.Instance.GetGtComponent<GiftingEngine>().IsActive);
			Tap(ann, "tap Toggle@tops");
			Item("top_girl_sequin").OnClicked();
			Tap(ann, "tap BottomHUD.HandleOkButtonPressed");
			Assert.Contains("Checkout?", ann.Type("look"));
		}

		static CustItem Item(string name)
		{
			return Array.Find(UnityEngine.Object.FindObjectsOfType<CustItem>(), item => item.CustInfo != null && item.CustInfo.Name == name);
		}

		[Fact]
		public void AGiftDressedOnAFriendReachesTheFriendsWardrobeAtItsNextMessageCheckOnce()
		{
			server = LocalServer.Start();
			using (StandInPlayer bob = BootAs("bob"))
			{
				bob.Type("sfr");
				// Bob's wardrobe (saved once it changes) is there when his messages come at start.
				bob.Type("gbcol box_daily top_girl_blouse");
				bob.RunFrames(30);
				bob.Quit();
			}

			FrameDriver.Reset();
			using (StandInPlayer ann = BootAs("ann"))
			{
				DressBobInTheSequinTop(ann);
				int gems = ThePlayer.Data.GetValue("gems");
				Tap(ann, "tap LevelupPopup.HandleButtonPressed");
				ann.RunFrames(60);
				Assert.Equal(gems - 5, ThePlayer.Data.GetValue("gems"));
				Assert.False(ThePlayer.CustomizationHandler.IsItemUnlocked("top_girl_sequin"));
				Assert.False(GameManager.Instance.GetGtComponent<GiftingEngine>().IsActive);
				Assert.Equal("home_apartment", Application.loadedLevelName);
				ann.Quit();
			}

			FrameDriver.Reset();
			using (StandInPlayer bob = BootAs("bob", false))
			{
				// Bob's messages are checked at start.
				bob.RunFrames(60);
				Assert.True(ThePlayer.CustomizationHandler.IsItemUnlocked("top_girl_sequin"));
				// Handled, the gift is out of Bob's box: a later check brings nothing more.
				Assert.Contains("\"messages\":[]", new System.Net.Http.HttpClient().GetStringAsync(server.BaseUrl + "/msg/bob").Result);
			}
		}
	}
}
