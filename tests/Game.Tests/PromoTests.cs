using System;
using System.IO;
using System.Linq;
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
			pellaNo.gtTime.ResetDebugOffset();
			if (server != null)
			{
				server.Dispose();
			}
			GameHost.CleanUp(dataFolder);
		}

		void GivePlayerId(string playerId)
		{
			GameHost.GivePlayerId(dataFolder, playerId);
		}

		static int Value(string name)
		{
			return GameManager.Instance.GetGtComponent<Player>().Data.GetValue(name);
		}

		static int Var(string name)
		{
			return GameManager.Instance.GetGtComponent<VariableTable>().GetValue(name);
		}

		static PromoManager Promos
		{
			get { return GameManager.Instance.GetGtComponent<PromoManager>(); }
		}

		static string Shown()
		{
			return UnityEngine.Object.FindObjectOfType<PromoScreen>().CurrentPromo.PromoID;
		}

		/// <summary>Past the tutorial: the Promos screen opens by itself.</summary>
		static void SkipTutorial(StandInPlayer player)
		{
			player.Type("skiptut");
			// The tutorial's goal popup goes first.
			for (int i = 0; i < 4 && !player.Type("look").Contains("screen: Promos"); i++)
			{
				player.Type("back");
			}
			Assert.Contains("screen: Promos", player.Type("look"));
		}

		/// <summary>Backs out of the Promos screen.</summary>
		static void CloseScreen(StandInPlayer player)
		{
			for (int i = 0; i < 8 && !player.Type("look").Contains("screen: none"); i++)
			{
				player.Type("back");
			}
			Assert.Contains("screen: none", player.Type("look"));
		}

		/// <summary>Closes the promos shown until the one asked for is on the screen.</summary>
		static string ShowPromo(StandInPlayer player, string promoId)
		{
			for (int i = 0; i < 8 && Shown() != promoId; i++)
			{
				player.Type("tap PromoScreen.CloseCurrentPromo");
			}
			Assert.Equal(promoId, Shown());
			return player.Type("look");
		}

		/// <summary>Runs lines while catching what the game writes to standard output.</summary>
		static string Output(Action lines)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				lines();
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		[Fact]
		public void EventProgressFillsTheTiersAndPaysEachTierOnce()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				SkipTutorial(player);
				// The running event is offered, the ended one is not.
				Assert.Equal("city_lights_event", Promos.CurrentEvent.PromoCsv);
				Assert.True(Promos.IsPromoActive("city_lights_event"));
				Assert.False(Promos.IsPromoActive("spring_event"));
				Promo promo = Promos.GetActivePromo("city_lights_event");
				CloseScreen(player);

				Assert.Equal("5 progress added to promo: city_lights_event", player.Type("progcur 5"));
				Assert.Equal(5, promo.CurrentEventProgress);
				Assert.Equal(0, Var("event_sticker_sun"));

				// The first tier (a sticker at 10) is paid when reached, and only then.
				Assert.Equal("7 progress added to promo: city_lights_event", player.Type("progcur 7"));
				Assert.Equal(1, Var("event_sticker_sun"));
				Assert.Contains("title: Event Reward!", player.Type("look"));
				player.Type("back");
				player.Type("setv event_sticker_sun 0");
				Assert.Equal("Failed to add progress to promo: spring_event - Promo not found!", player.Type("progpromo spring_event 1"));
				Assert.Equal("1 progress added to promo: city_lights_event", player.Type("progpromo city_lights_event 1"));
				Assert.Equal(0, Var("event_sticker_sun"));

				// The progress pop-in opens the event on the screen: the first tier full, the second 13 of 25.
				player.Type("tap EventPopIn.OnClick");
				string look = player.Type("look");
				Assert.Equal("city_lights_event", Shown());
				Assert.Contains("progressBar/progressTiers2/progressText: 13/25", look);
				Assert.Equal(1f, UnityEngine.Object.FindObjectOfType<PromoProgress>().transform.Find("progressTiers1/progressFill").GetComponent<pellaNo.UI.gtImage>().fillAmount);
			}
		}

		/// <summary>
		/// The gift box button shows the running event's icon; an event after it with the default icon
		/// shows the button's own promo sprite (the inspector's art, blank here).
		/// </summary>
		[Fact]
		public void TheGiftBoxButtonShowsTheEventsIconOrTheDefault()
		{
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				SkipTutorial(player);
				CloseScreen(player);
				GiftboxButton button = UnityEngine.Object.FindObjectOfType<GiftboxButton>();
				Func<string, Sprite> sprite = name => (Sprite)typeof(GiftboxButton).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(button);
				Assert.Equal("event_icon_city_lights", sprite("promoSprite").name);

				Promos.OnCurrentEventChanged(new PromoManager.PromoEvent(new System.Collections.Generic.List<string> { "next_event", "1767225600", "1893369600", "1893456000", "86400", "default", "3", "", "" }));
				Assert.Equal(sprite("defaultPromoSprite"), sprite("promoSprite"));
			}
		}

		[Fact]
		public void AnOutfitPromoIsBoughtWithGemsOnceAndRefusedWithTooFew()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				SkipTutorial(player);
				CloseScreen(player);
				player.Type("setv promo_outfit 1");
				string look = ShowPromo(player, "city_lights_outfit");
				// 5 + 10 K-Gems of clothing, 25% off.
				Assert.Contains("okButton/oldCostText: 15", look);
				Assert.Contains("okButton/costText: 11", look);

				int gems = Value("gems");
				Assert.True(gems < 11);
				player.Type("tap BottomHUD.HandleOkButtonPressed");
				Assert.Contains("bodyText: This costs 11 K-Gems. Would you like to get more?", player.Type("look"));
				Assert.Equal(gems, Value("gems"));
				player.Type("back");

				player.Type("addgems 20");
				player.Type("tap BottomHUD.HandleOkButtonPressed");
				Assert.Contains("contentText: This costs 11 K-Gems. Touch the OK button to use them.", player.Type("look"));
				player.Type("tap Alert.HandlePositiveButtonPressed");
				Assert.Equal(gems + 20 - 11, Value("gems"));
				CustomizationHandler wardrobe = GameManager.Instance.GetGtComponent<Player>().CustomizationHandler;
				Assert.True(wardrobe.IsItemUnlocked("top_girl_sequin"));
				Assert.True(wardrobe.IsItemUnlocked("acc_girl_tiara"));
				// Bought, it is not offered again.
				Assert.DoesNotContain(Promos.GetSortedActivePromos(), promo => promo.PromoID == "city_lights_outfit");
			}
		}

		[Fact]
		public void TheStarterOfferIsBoughtThroughTheStoreOnlyWhenPaid()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				SkipTutorial(player);
				CloseScreen(player);
				// Closed, the screen waits out the promos' delay of an hour before it opens again.
				player.Type("timeskip 50");
				Assert.Contains("screen: none", player.Type("look"));
				player.Type("timeskip 11");
				Assert.Contains("screen: Promos", player.Type("look"));
				CloseScreen(player);

				// At level 6 the offer starts: it opens the screen and warns an hour before it ends.
				player.Type("level 6");
				player.Type("tap LevelupPopup.HandleButtonPressed");
				string look = ShowPromo(player, "starter_offer");
				Assert.Contains("offer_starter_offer in 82800 s: Your starter offer ends in one hour!", look);
				Assert.Contains("eventList/ContentsItem(Clone)/amountText: x2000", look);

				// The store answers unpaid: nothing is given and the offer stays.
				int gems = Value("gems"), cash = Value("cash");
				player.Type("tap BottomHUD.HandleOkButtonPressed");
				Assert.Contains("message: Unable to complete your transaction. Please try again later.", player.Type("look"));
				Assert.Equal(gems, Value("gems"));
				Assert.False(Promos.Offers["starter_offer"].IsExpired);
				player.Type("tap SimplePopup.HandleButtonPressed");

				pellaNo.IAP.AndroidIAPModule<IAPProduct>.AnswerNextPurchasePaid("offer-receipt");
				player.Type("tap BottomHUD.HandleOkButtonPressed");
				Assert.Equal(gems + 100, Value("gems"));
				Assert.Equal(cash + 2000, Value("cash"));
				player.RunFrames(5);
				Assert.True(Promos.Offers["starter_offer"].IsExpired);
				Assert.False(Promos.IsPromoActive("starter_offer"));
				Assert.DoesNotContain("offer_starter_offer", player.Type("look"));
			}
		}

		[Fact]
		public void AReloadedStarterOfferRemindsAnHourBeforeItEnds()
		{
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				SkipTutorial(player);
				CloseScreen(player);
				player.Type("level 6");
				player.Type("tap LevelupPopup.HandleButtonPressed");
				Assert.Contains("offer_starter_offer in 82800 s", player.Type("look"));
				player.Quit();
			}
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				string look = player.Type("look");
				long delay = long.Parse(System.Text.RegularExpressions.Regex.Match(look, @"offer_starter_offer in (\d+) s").Groups[1].Value);
				Assert.InRange(delay, 1, 82800);
			}
		}

		[Fact]
		public void TheGiftBoxPromoSellsItsBoxAndOpensAPendingOneFree()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				SkipTutorial(player);
				CloseScreen(player);
				GachaManager gacha = GameManager.Instance.GetGtComponent<GachaManager>();
				player.Type("setv promo_giftbox 1");
				Assert.Contains("GiftboxUI(Clone)/progressText: 0/3", ShowPromo(player, "city_lights_giftbox"));

				// Bought with gems, the box waits to be opened and the player picks it.
				player.Type("addgems 30");
				int gems = Value("gems");
				player.Type("tap BottomHUD.HandleOkButtonPressed");
				player.Type("tap Alert.HandlePositiveButtonPressed");
				Assert.Equal(gems - 20, Value("gems"));
				Assert.Equal(1, gacha.PendingGiftboxes["box_city_lights"]);
				Assert.Contains("screen: GiftSelect", player.Type("look"));

				// Back on the promo, the waiting box opens for nothing.
				player.Type("back");
				Assert.Equal("city_lights_giftbox", Shown());
				player.Type("tap BottomHUD.HandleOkButtonPressed");
				Assert.Contains("screen: GiftSelect", player.Type("look"));
				Assert.Equal(gems - 20, Value("gems"));
				CloseScreen(player);

				// A quest's award_giftbox drops one more box.
				player.Type("queste award_giftbox box_city_lights 1");
				player.Type("tap RewardObject#1");
				Assert.Equal(2, gacha.PendingGiftboxes["box_city_lights"]);

				// The promo ends with boxes waiting: the player is taken to pick them.
				player.Type("setv promo_giftbox 0");
				Assert.Contains("screen: GiftSelect", player.Type("look"));
			}
		}

		[Fact]
		public void ARoleEndingUnderTheEventScreenShowsItsPopupOnceBackFromGacha()
		{
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				SkipTutorial(player);
				CloseScreen(player);
				player.Type("proj office_shoot");
				player.Type("loc npc_office");
				player.RunFrames(30);
				player.Type("prew 10");
				player.Type("tap GiftboxButton@giftboxButton");
				GameHost.PassTime(player, 3601);
				// The last promo closes into Gacha; the project's popup waits for the player.
				player.Type("back");
				Assert.Contains("screen: Gacha\npopups: none", player.Type("look"));
				player.Type("back");
				Assert.Contains("screen: none\npopups: ProjectCompletePopup\n", player.Type("look"));
				Assert.Single(UnityEngine.Object.FindObjectsOfType<ProjectCompletePopup>());
			}
		}

		[Fact]
		public void FeaturedCommunityAndBundlePromosTakeThePlayerOn()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				SkipTutorial(player);
				CloseScreen(player);

				// A promo that starts opens the screen by itself; the bundle's art plays in place of its reward list.
				Assert.Contains("Bundle animation bundle_city_lights_f, currencies 1;2", Output(() =>
				{
					player.Type("setv promo_bundle 1");
					ShowPromo(player, "city_lights_bundle");
				}));
				Assert.False(UnityEngine.Object.FindObjectOfType<PromoScreen>().transform.Find("eventList").gameObject.activeSelf);
				CloseScreen(player);

				player.Type("setv promo_community 1");
				Assert.Contains("okButton/mainText: Get Droplets", ShowPromo(player, "city_lights_community"));
				player.Type("tap BottomHUD.HandleOkButtonPressed");
				string droplets = player.Type("look");
				Assert.Contains("screen: IAP", droplets);
				Assert.Contains("AmountText: 600", droplets);
				player.Type("tap IAPItem#1.OnIAPItemClicked");
				Assert.Contains("Unable to complete", player.Type("look"));
				Assert.Equal(0, Var("droplets_pending"));
				CloseScreen(player);

				player.Type("setv promo_featured 1");
				string look = ShowPromo(player, "city_lights_featured");
				Assert.Contains("urlButtonText: See the collection", look);
				Assert.Contains("Application.OpenURL: https://example.invalid/city-lights", Output(() => player.Type("tap PromoScreen.OnUrlButtonClicked")));
				player.Type("tap BottomHUD.HandleOkButtonPressed");
				Assert.Contains("screen: Customization", player.Type("look"));
				Assert.Equal("Test opened featured screen.", player.Type("testfeature"));
			}
		}

		[Fact]
		public void CrossoverPromosLaunchTheOtherGameAndPayTheirRewardOnce()
		{
			server = LocalServer.Start();
			GivePlayerId("carol");
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				SkipTutorial(player);
				CloseScreen(player);
				player.Type("level 5");
				// The other game has not shown its promo: this game's goes first, and says so.
				Assert.Contains("okButton/mainText: Try Kim's Game", ShowPromo(player, "crossover_kk_first"));
				Assert.Equal("promo_shown = 1", player.Type("cross_get promo_shown"));
				Assert.True(Promos.Offers["crossover_kkh_first"].IsExpired);
				Assert.Contains("Application.OpenURL: market://details?id=com.example.kkh", Output(() => player.Type("tap BottomHUD.HandleOkButtonPressed")));
			}
		}

		[Fact]
		public void TheKKHFirstPromoPaysItsRewardOnce()
		{
			server = LocalServer.Start();
			GivePlayerId("dave");
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				SkipTutorial(player);
				CloseScreen(player);
				// This game's promo was shown: the one for players of both games comes next.
				player.Type("cross_set promo_shown 1");
				// The gift box promo (a later priority) waits behind it.
				player.Type("setv promo_giftbox 1");
				CloseScreen(player);
				player.Type("level 5");
				Assert.Contains("okButton/mainText: Collect + Kim's Game", ShowPromo(player, "crossover_kkh_first"));
				Assert.Equal("promo_shown = 2", player.Type("cross_get promo_shown"));
				Assert.Equal(1, Var("pending_kkh_crossover_rewards"));

				int gems = Value("gems");
				string tap = null;
				Assert.Contains("Application.OpenURL: market://details?id=com.example.kkh", Output(() => tap = player.Type("tap BottomHUD.HandleOkButtonPressed")));
				Assert.DoesNotContain("The tap failed", tap);
				Assert.Equal(gems + 10, Value("gems"));
				Assert.Equal(1, Var("awarded_kkh_crossover_rewards"));
				Assert.True(Promos.Offers["crossover_kkh_first"].IsExpired);
				// The promo behind it comes next, still on offer.
				Assert.Equal("city_lights_giftbox", Shown());
				Assert.True(Promos.IsPromoActive("city_lights_giftbox"));
				GameManager.Instance.GetGtComponent<CrossoverManager>().AwardKKHCrossoverRewards();
				Assert.Equal(gems + 10, Value("gems"));
			}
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

				// The other game writes a variable: asked again, the server's answer replaces the one held.
				using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
				{
					client.PostAsync(server.BaseUrl + "/xvars/alice", new System.Net.Http.StringContent("{\"promo_shown\": \"2\"}")).Result.EnsureSuccessStatusCode();
				}
				Assert.Equal("Getting vars!", player.Type("cross_getall"));
				player.RunFrames(10);
				Assert.Equal("promo_shown = 2", player.Type("cross_get promo_shown"));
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
