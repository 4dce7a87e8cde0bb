using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using UnityPlayer;

namespace Game.Tests
{
	/// <summary>
	/// The wardrobe (jobs.md J11, J12): the store items and colours, trying on, buying, checkout, the
	/// character's look kept in the save, and the headshots.
	/// </summary>
	public class WardrobeTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "wardrobe-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			FrameDriver.Reset();
			if (Directory.Exists(dataFolder))
			{
				Directory.Delete(dataFolder, true);
			}
		}

		/// <summary>A new player: chosen in PlayerSelect and committed, as the player-select UI does.</summary>
		static Player NewPlayer(StandInPlayer player)
		{
			player.Type("loc PlayerSelect");
			Player p = GameManager.Instance.GetGtComponent<Player>();
			try
			{
				p.CommitPlayerSelected();
			}
			catch (NotImplementedException)
			{
				// The commit's last step, the fame leaderboard's refresh, is another issue's; the
				// handler, the save and the store lists are done before it.
			}
			player.RunFrames(5);
			return p;
		}

		/// <summary>The wardrobe's item showing the store item (what the user taps on the screen).</summary>
		static CustItem Item(string name)
		{
			return Array.Find(UnityEngine.Object.FindObjectsOfType<CustItem>(), item => item.CustInfo != null && item.CustInfo.Name == name);
		}

		[Fact]
		public void TheWardrobeTriesOnSellsForCashAndGemsRefusesLockedItemsAndChecksOutOnLeaving()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Player p = NewPlayer(player);
				player.Type("skiptut");
				Assert.StartsWith("tapped", player.Type("tap BottomHUDButton@customizationButton"));
				Assert.Contains("screen: Customization", player.Type("look"));
				int cash = p.Data.GetValue("cash");
				int gems = p.Data.GetValue("gems");

				// Cash: tried on, then bought after the confirmation.
				Item("top_girl_blouse").OnClicked();
				Assert.Equal("top_girl_blouse", p.CustomizationHandler.EquippedCustomizations["tops"]);
				Item("top_girl_blouse").OnBuyButtonClicked();
				player.RunFrames(5);
				Assert.Contains("ClothesBuyConfirmPopup", player.Type("look"));
				string tap = player.Type("tap ClothesBuyConfirmPopup.HandleBuyButtonPressed");
				Assert.True(tap.StartsWith("tapped"), tap);
				Assert.Equal(cash - 200, p.Data.GetValue("cash"));

				// Gems: the featured sequin top, after the confirmation.
				Item("top_girl_sequin").OnBuyButtonClicked();
				player.RunFrames(30);
				tap = player.Type("tap ClothesBuyConfirmPopup.HandleBuyButtonPressed");
				Assert.True(tap.StartsWith("tapped"), tap);
				Assert.Equal(gems - 5, p.Data.GetValue("gems"));
				Assert.True(p.CustomizationHandler.IsItemUnlocked("top_girl_sequin"));

				// A level-5 item is refused with the lock popup.
				Item("top_girl_gown").OnClicked();
				player.RunFrames(5);
				Assert.Contains("You must be level 5 to access this item.", player.Type("look"));
				player.Type("tap SimplePopup.HandleButtonPressed");

				// Leaving with an unpaid item offers the checkout; buying it closes the wardrobe.
				player.Type("tap Toggle@pants");
				Item("pants_girl_skirt").OnClicked();
				player.Type("tap BottomHUD.HandleOkButtonPressed");
				player.RunFrames(5);
				Assert.Contains("Checkout?", player.Type("look"));
				player.Type("tap LevelupPopup.HandleButtonPressed");
				player.RunFrames(30);
				Assert.Equal(cash - 200 - 120, p.Data.GetValue("cash"));
				Assert.Equal("home_apartment", Application.loadedLevelName);
				Assert.Equal("pants_girl_skirt", p.CustomizationHandler.EquippedCustomizations["pants"]);
				Assert.True(p.CustomizationHandler.IsItemUnlocked("pants_girl_skirt"));
			}
		}

		[Fact]
		public void ItemsTriedOnAndBoughtWithCashOrGemsStayOnAfterARestart()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Player p = NewPlayer(player);
				CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
				CustomizationHandler handler = p.CustomizationHandler;
				Assert.Equal("top_girl_tee", handler.EquippedCustomizations["tops"]);
				Assert.True(handler.IsItemUnlocked("top_girl_tee"));

				StoreItem blouse = engine.GetStoreItem(Player.SexType.girl, "top_girl_blouse");
				StoreItem flats = engine.GetStoreItem(Player.SexType.girl, "shoes_girl_ballet_flat");
				handler.StartEditing();
				engine.EquipCustomization(handler, handler.FlashSceneData.GetCustomization(blouse.Name), blouse);
				engine.EquipCustomization(handler, handler.FlashSceneData.GetCustomization(flats.Name), flats);
				Assert.Equal(new[] { "top_girl_blouse", "shoes_girl_ballet_flat" }, engine.GetUnpurchasedStoreItems(handler).ConvertAll(item => item.Name));

				int cash = p.Data.GetValue("cash");
				int gems = p.Data.GetValue("gems");
				Assert.True(p.PurchaseItem(blouse));
				Assert.True(p.PurchaseItem(flats));
				Assert.Equal(cash - 200, p.Data.GetValue("cash"));
				Assert.Equal(gems - 3, p.Data.GetValue("gems"));
				Assert.Empty(engine.GetUnpurchasedStoreItems(handler));
				Assert.True(handler.EndEditing(false));
				player.Quit();
			}

			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				CustomizationHandler handler = GameManager.Instance.GetGtComponent<Player>().CustomizationHandler;
				Assert.Equal("top_girl_blouse", handler.EquippedCustomizations["tops"]);
				Assert.Equal("shoes_girl_ballet_flat", handler.EquippedCustomizations["shoes"]);
				Assert.True(handler.IsItemUnlocked("top_girl_blouse"));
			}
		}

		[Fact]
		public void AnItemThePlayerCannotAffordIsRefused()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Player p = NewPlayer(player);
				player.Type("makepoor");
				StoreItem tiara = GameManager.Instance.GetGtComponent<CustomizationEngine>().GetStoreItem(Player.SexType.girl, "acc_girl_tiara");
				int gems = p.Data.GetValue("gems");

				Assert.False(p.CanPurchaseItem(tiara));
				Assert.False(p.PurchaseItem(tiara));
				Assert.Equal(gems, p.Data.GetValue("gems"));
				Assert.False(p.CustomizationHandler.IsItemUnlocked("acc_girl_tiara"));
			}
		}

		[Fact]
		public void TightsFollowFlatShoesFeaturedItemsAndMandatorySlotsStay()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Player p = NewPlayer(player);
				CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
				CustomizationHandler handler = p.CustomizationHandler;
				gtFlashSceneData scene = handler.FlashSceneData;
				pellaNo.Rendering.Customization lace = scene.GetCustomization("tights_girl_lace");

				Assert.Null(engine.TightsFix(lace, null, handler, Player.SexType.girl));
				engine.EquipCustomization(handler, scene.GetCustomization("shoes_girl_ballet_flat"), null);
				string fix = engine.TightsFix(lace, null, handler, Player.SexType.girl);
				Assert.Equal("tights_girl_lace_flat", fix);
				engine.ApplyTightsFix(fix, handler, Player.SexType.girl);
				Assert.Equal("tights_girl_lace_flat", handler.EquippedCustomizations["tights"]);

				engine.UnequipCustomization(handler, "hair");
				engine.UnequipCustomization(handler, "tops");
				Assert.Equal("hair_girl_01", handler.EquippedCustomizations["hair"]);
				Assert.Equal(string.Empty, handler.EquippedCustomizations["tops"]);

				Assert.Equal(new[] { "top_girl_sequin", "acc_girl_tiara" }, engine.GetEquippableStoreItems(handler, "featured").ConvertAll(item => item.Name));
				Assert.NotNull(engine.GetFeaturedCustBackground("summer"));
				Assert.Null(engine.GetFeaturedCustBackground(string.Empty));
				Assert.Null(engine.GetEquippableStoreColourItems(handler, string.Empty));
				Assert.Equal(4, engine.GetEquippableStoreColourItems(handler, "hair_colour").Count);
			}
		}

		[Fact]
		public void HeadshotsAreMadeAndLoadedAndTheSexSwaps()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Player p = NewPlayer(player);
				HeadshotStudio studio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
				Assert.Equal("Generating lots of headshots...", player.Type("boomheadshot"));
				Assert.True(studio.HeadshotExists(p.PlayerId));

				Assert.Equal("Getting Headshot", player.Type("getheadshot"));
				Assert.True(File.Exists(Path.Combine(dataFolder, "GetHeadshots", "get_headshot.png")));

				Texture2D loaded = null;
				Action<Texture2D> onLoaded = texture => loaded = texture;
				studio.LoadHeadshot("npc_cancelled", onLoaded);
				studio.CancelLoadHeadshot("npc_cancelled", onLoaded);
				player.RunFrames(3);
				Assert.Null(loaded);

				Assert.Equal("Changed the character's gender to male.", player.Type("boymeetsworld"));
				Assert.Equal(Player.SexType.boy, p.Sex);
			}
		}
	}
}
