/*
 * Tests the wardrobe two ways: by tapping the Customization screen in the player, and by calling
 * CustomizationEngine, CustomizationHandler and Player directly. Each test calls FrameDriver.Reset
 * and boots on a fresh folder. Restart tests quit and boot again on the same folder to read the
 * saved look. Item finds the on-screen CustItem by its store name, so it only works while the
 * Customization screen is loaded. Tap waits 30 frames, then fails with the player's answer unless
 * that answer starts with "tapped".
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using UnityPlayer;

namespace Game.Tests
{
	/// <summary>
	/// The wardrobe (jobs.md J11, J12): the Customization screen, buying items, the look kept in the
	/// save, the store rules, and the headshots.
	/// </summary>
	public class WardrobeTests : IDisposable
	{
		/// <summary>
		/// A unique folder for each test instance, removed in Dispose.
		/// </summary>
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "wardrobe-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameHost.CleanUp(dataFolder);
		}

		/// <summary>The wardrobe's item showing the store item (what the user taps on the screen).</summary>
		static CustItem Item(string name)
		{
			// Items without CustInfo are skipped. When no item matches, Array.Find returns null,
			// and the calls made on the result in the tests would throw.
			return Array.Find(UnityEngine.Object.FindObjectsOfType<CustItem>(), item => item.CustInfo != null && item.CustInfo.Name == name);
		}

		static void Tap(StandInPlayer player, string line)
		{
			// The 30 frames let popups or screens opened by the previous step appear before the
			// tap looks for its target.
			player.RunFrames(30);
			string answer = player.Type(line);
			// The answer is the assert's message, so a failed tap shows what the player replied.
			Assert.True(answer.StartsWith("tapped"), answer);
		}

		[Fact]
		public void TheWardrobeSellsForCashAndGemsRefusesLockedOrUnaffordableItemsAndChecksOutOnLeaving()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Player p = GameManager.Instance.GetGtComponent<Player>();
				player.Type("skiptut");
				// Level 2 buys the items of level 2; the City Lights event (level 3) would open its
				// screen over the wardrobe.
				player.Type("level 2");
				Tap(player, "tap BottomHUDButton@customizationButton");
				Assert.Contains("screen: Customization", player.Type("look"));
				int cash = p.Data.GetValue("cash");
				int gems = p.Data.GetValue("gems");

				// A gift box item that is no store item shows its own icon on a clothing icon.
				CustItemIcon icon = Item("top_girl_tee").GetComponent<CustItemIcon>();
				// The giftbox icon is put on a clothing item's icon. One of its child images must
				// then carry the k_icon sprite.
				GachaManager.SetGiftboxIcon(icon, "sticker_heart", "k_icon");
				Assert.Contains(icon.GetComponentsInChildren<pellaNo.UI.gtImage>(), image => image.sprite != null && image.sprite.name == "k_icon");

				// Tried on, then bought for cash after the confirmation.
				Item("top_girl_blouse").OnClicked();
				Assert.Equal("top_girl_blouse", p.CustomizationHandler.EquippedCustomizations["tops"]);
				Item("top_girl_blouse").OnBuyButtonClicked();
				Tap(player, "tap ClothesBuyConfirmPopup.HandleBuyButtonPressed");
				// Confirming buys the blouse for 200 cash.
				Assert.Equal(cash - 200, p.Data.GetValue("cash"));

				// The featured sequin top, for gems after the confirmation.
				Item("top_girl_sequin").OnBuyButtonClicked();
				Tap(player, "tap ClothesBuyConfirmPopup.HandleBuyButtonPressed");
				// The featured sequin top costs 5 gems and is unlocked once confirmed.
				Assert.Equal(gems - 5, p.Data.GetValue("gems"));
				Assert.True(p.CustomizationHandler.IsItemUnlocked("top_girl_sequin"));

				// A level-5 item is refused with the lock popup, and is not worn.
				Item("top_girl_gown").OnClicked();
				player.RunFrames(5);
				Assert.Contains("You must be level 5 to access this item.", player.Type("look"));
				Assert.Equal("top_girl_sequin", p.CustomizationHandler.EquippedCustomizations["tops"]);
				player.Type("tap SimplePopup.HandleButtonPressed");

				// Leaving with an unpaid item offers the checkout; buying it closes the wardrobe.
				Tap(player, "tap Toggle@pants");
				Item("pants_girl_skirt").OnClicked();
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				player.RunFrames(30);
				string checkout = player.Type("look");
				Assert.True(checkout.Contains("Checkout?"), checkout);
				Tap(player, "tap LevelupPopup.HandleButtonPressed");
				player.RunFrames(30);
				Assert.Equal(cash - 200 - 120, p.Data.GetValue("cash"));
				Assert.Equal("home_apartment", Application.loadedLevelName);
				Assert.Equal("pants_girl_skirt", p.CustomizationHandler.EquippedCustomizations["pants"]);

				// With no money, an item is refused with the not-enough popup.
				player.Type("makepoor");
				Tap(player, "tap BottomHUDButton@customizationButton");
				Tap(player, "tap Toggle@accessory");
				Item("acc_girl_sunglasses").OnClicked();
				Item("acc_girl_sunglasses").OnBuyButtonClicked();
				player.RunFrames(30);
				Assert.Contains("Need More Cash", player.Type("look"));
				Assert.False(p.CustomizationHandler.IsItemUnlocked("acc_girl_sunglasses"));
			}
		}

		[Fact]
		public void TheWardrobesItemsShowTheIconsTheirPiecesName()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				player.Type("skiptut");
				player.Type("level 2");
				Tap(player, "tap BottomHUDButton@customizationButton");
				string look = player.Type("look");
				// Each item's icon object is named after its piece, with an icon suffix and index,
				// and look prints that name.
				Assert.Contains("featured_0/iconPlaceholder/iconPrefab(Clone): icon top_girl_sequin_icon_[1]", look);
				Assert.Contains("item_1/iconPlaceholder/iconPrefab(Clone): icon dress_girl_red_icon_[1]", look);
			}
		}

		[Fact]
		public void ATopTakesOffTheDressADressTheTopAndPantsAndTheSaveKeepsIt()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				player.Type("skiptut");
				player.Type("level 2");
				Tap(player, "tap BottomHUDButton@customizationButton");
				CustomizationHandler handler = GameManager.Instance.GetGtComponent<Player>().CustomizationHandler;
				Item("dress_girl_red").OnClicked();
				// Putting on a dress empties the tops and pants slots to "", and a top empties the
				// dresses slot. The OK and checkout taps store this before Quit.
				Assert.Equal(new[] { "dress_girl_red", "", "" }, new[] { handler.EquippedCustomizations["dresses"], handler.EquippedCustomizations["tops"], handler.EquippedCustomizations["pants"] });
				Item("top_girl_sequin").OnClicked();
				Assert.Equal(string.Empty, handler.EquippedCustomizations["dresses"]);
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				Tap(player, "tap LevelupPopup.HandleButtonPressed");
				player.RunFrames(30);
				player.Quit();
			}

			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				CustomizationHandler handler = GameManager.Instance.GetGtComponent<Player>().CustomizationHandler;
				// After the reboot, the saved look is loaded: the sequin top is worn and no dress.
				Assert.Equal("top_girl_sequin", handler.EquippedCustomizations["tops"]);
				Assert.Equal(string.Empty, handler.EquippedCustomizations["dresses"]);
			}
		}

		[Fact]
		public void ABoughtLookStaysOnTheAvatarAfterARestart()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				// The avatar of a location gives a new player the look of the prefab (or keeps the one
				// chosen in PlayerSelect) and saves it.
				player.Type("tap PlayerSelectUI.OnDoneClicked");
				Player p = GameManager.Instance.GetGtComponent<Player>();
				CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
				CustomizationHandler handler = p.CustomizationHandler;
				Assert.Equal("top_girl_tee", handler.EquippedCustomizations["tops"]);
				Assert.True(handler.IsItemUnlocked("top_girl_tee"));

				StoreItem blouse = engine.GetStoreItem(Player.SexType.girl, "top_girl_blouse");
				StoreItem flats = engine.GetStoreItem(Player.SexType.girl, "shoes_girl_ballet_flat");
				// Equipping happens inside StartEditing and EndEditing. While editing, the two
				// tried-on items and the blonde colour are listed as unpurchased.
				handler.StartEditing();
				engine.EquipCustomization(handler, handler.FlashSceneData.GetCustomization(blouse.Name), blouse);
				engine.EquipCustomization(handler, handler.FlashSceneData.GetCustomization(flats.Name), flats);
				engine.EquipColour(handler, engine.GetStoreColourItem("hair_colour", "blonde"));
				Assert.Equal(new[] { "top_girl_blouse", "shoes_girl_ballet_flat" }, engine.GetUnpurchasedStoreItems(handler).ConvertAll(item => item.Name));
				Assert.Single(engine.GetUnpurchasedStoreColourItems(handler));

				int cash = p.Data.GetValue("cash");
				int gems = p.Data.GetValue("gems");
				Assert.True(p.PurchaseItem(blouse));
				Assert.True(p.PurchaseItem(flats));
				Assert.True(p.PurchaseItem(engine.GetStoreColourItem("hair_colour", "blonde")));
				// The three purchases cost 250 cash and 3 gems together. 200 of the cash is the
				// blouse, as in the first test. Afterwards no store item is unpurchased and
				// EndEditing(false) succeeds.
				Assert.Equal(cash - 200 - 50, p.Data.GetValue("cash"));
				Assert.Equal(gems - 3, p.Data.GetValue("gems"));
				Assert.Empty(engine.GetUnpurchasedStoreItems(handler));
				Assert.True(handler.EndEditing(false));
				player.Quit();
			}

			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Player p = GameManager.Instance.GetGtComponent<Player>();
				CustomizationHandler handler = p.CustomizationHandler;
				// After the restart, the bought top, hair colour and shoes are all kept.
				Assert.Equal("top_girl_blouse", handler.EquippedCustomizations["tops"]);
				Assert.Equal("blonde", handler.EquippedColours["hair_colour"]);
				Assert.True(handler.IsItemUnlocked("shoes_girl_ballet_flat"));

				// The avatar wears it: its tops slot shows the blouse.
				Assert.Equal(handler.FlashSceneData.GetSlot("tops").customizations.FindIndex(c => c.name == "top_girl_blouse") + 1,
					p.GetAvatarFlashScene().GetSlot("tops").SelectedCust);
			}
		}

		[Fact]
		public void TightsFollowFlatShoesFeaturedItemsAreListedAndMandatorySlotsStay()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
				CustomizationHandler handler = GameManager.Instance.GetGtComponent<Player>().CustomizationHandler;
				gtFlashSceneData scene = handler.FlashSceneData;
				pellaNo.Rendering.Customization lace = scene.GetCustomization("tights_girl_lace");

				// No tights fix is found before flat shoes are worn. With ballet flats the lace
				// tights map to their flat variant for a girl, and to none for a boy.
				Assert.Null(engine.TightsFix(lace, null, handler, Player.SexType.girl));
				engine.EquipCustomization(handler, scene.GetCustomization("shoes_girl_ballet_flat"), null);
				string fix = engine.TightsFix(lace, null, handler, Player.SexType.girl);
				Assert.Equal("tights_girl_lace_flat", fix);
				Assert.Null(engine.TightsFix(lace, null, handler, Player.SexType.boy));
				engine.ApplyTightsFix(fix, handler, Player.SexType.girl);
				Assert.Equal("tights_girl_lace_flat", handler.EquippedCustomizations["tights"]);

				// Unequipping hair leaves hair_girl_01 in place, while tops empties to
				// string.Empty.
				engine.UnequipCustomization(handler, "hair");
				engine.UnequipCustomization(handler, "tops");
				Assert.Equal("hair_girl_01", handler.EquippedCustomizations["hair"]);
				Assert.Equal(string.Empty, handler.EquippedCustomizations["tops"]);

				// The featured category lists the sequin top and the tiara, in that order.
				Assert.Equal(new[] { "top_girl_sequin", "acc_girl_tiara" }, engine.GetEquippableStoreItems(handler, "featured").ConvertAll(item => item.Name));
				Assert.NotNull(engine.GetFeaturedCustBackground("summer"));
				Assert.Null(engine.GetFeaturedCustBackground(string.Empty));
				Assert.Null(engine.GetEquippableStoreColourItems(handler, string.Empty));
				// An empty colour category gives null, and hair_colour gives four colours.
				Assert.Equal(4, engine.GetEquippableStoreColourItems(handler, "hair_colour").Count);
			}
		}

		[Fact]
		public void HeadshotsAreMadeAndLoadedAllItemsUnlockAndTheSexSwaps()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				// A committed player (the player-select screen's button) has an id for headshots.
				player.Type("loc PlayerSelect");
				player.Type("tap Player.CommitPlayerSelected");
				player.Type("loc home_apartment");
				Player p = GameManager.Instance.GetGtComponent<Player>();
				HeadshotStudio studio = GameManager.Instance.GetGtComponent<HeadshotStudio>();

				Assert.Equal("Generating lots of headshots...", player.Type("boomheadshot"));
				Assert.True(studio.HeadshotExists(p.PlayerId));
				Assert.Equal("Getting Headshot", player.Type("getheadshot"));
				// getheadshot writes get_headshot.png under the data folder's GetHeadshots
				// directory.
				Assert.True(File.Exists(Path.Combine(dataFolder, "GetHeadshots", "get_headshot.png")));

				Texture2D loaded = null;
				Action<Texture2D> onLoaded = texture => loaded = texture;
				// Cancelling before any frame runs means the callback is never called, so loaded
				// stays null.
				studio.LoadHeadshot("npc_cancelled", onLoaded);
				studio.CancelLoadHeadshot("npc_cancelled", onLoaded);
				player.RunFrames(3);
				Assert.Null(loaded);

				// allitems unlocks even the level-5 gown and sets its SoftCost to 0.
				Assert.Equal("All customization items have been unlocked", player.Type("allitems"));
				Assert.True(p.CustomizationHandler.IsItemUnlocked("top_girl_gown"));
				Assert.Equal(0, GameManager.Instance.GetGtComponent<CustomizationEngine>().GetStoreItem(Player.SexType.girl, "top_girl_gown").SoftCost);

				// The sex swap replaces the avatar, whose object name minus "(Clone)" becomes
				// "boy".
				Assert.Equal("Changed the character's gender to male.", player.Type("boymeetsworld"));
				Assert.Equal(Player.SexType.boy, p.Sex);
				Assert.Equal("boy", p.GetAvatarFlashScene().gameObject.name.Replace("(Clone)", string.Empty));
			}
		}
	}
}
