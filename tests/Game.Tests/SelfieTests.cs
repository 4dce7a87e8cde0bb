using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using UnityPlayer;

namespace Game.Tests
{
	/// <summary>
	/// Selfies (jobs.md J23): the Selfie screen's options, locks and payment, the caption, the post to
	/// the feed, the preview's taps and drags, and the scaling of the shared picture.
	/// </summary>
	public class SelfieTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "selfie-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameHost.CleanUp(dataFolder);
		}

		static int Cash()
		{
			return GameManager.Instance.GetGtComponent<Player>().Data.GetValue("cash");
		}

		static SelfieEngine Engine()
		{
			return GameManager.Instance.GetGtComponent<SelfieEngine>();
		}

		static string[] Used()
		{
			return Engine().GetAllUsedOptions().Select(option => option.Id).ToArray();
		}

		static void Tap(StandInPlayer player, string line)
		{
			player.RunFrames(30);
			string answer = player.Type(line);
			Assert.True(answer.StartsWith("tapped"), answer);
			player.RunFrames(30);
		}

		/// <summary>Opens the category's list and taps the shown option's cell.</summary>
		static void Choose(StandInPlayer player, string category, string optionId)
		{
			Tap(player, "tap gtToggle@selfie_category_" + category);
			SelfieCustOptionCell cell = Array.Find(UnityEngine.Object.FindObjectsOfType<SelfieCustOptionCell>(), c => c.CustOption != null && c.CustOption.Id == optionId);
			Assert.NotNull(cell);
			cell.HandleButtonClicked();
			player.RunFrames(30);
		}

		static StandInPlayer OpenSelfieScreen(string dataFolder, params string[] atHome)
		{
			FrameDriver.Reset();
			StandInPlayer player = StandInPlayer.Boot(dataFolder);
			player.Type("skiptut");
			player.Type("back");
			Array.ForEach(atHome, line => player.Type(line));
			player.Type("setv selfie_menu 1");
			Tap(player, "tap selfieButton");
			Assert.Contains("screen: Selfie", player.Type("look"));
			Assert.Equal(SelfieEngine.State.Selfie, Engine().engineState);
			return player;
		}

		[Fact]
		public void ASelfieIsComposedPaidForOnceCaptionedAndPostedToTheFeedWithItsFame()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				player.Type("skiptut");
				player.Type("back");
				player.Type("setv selfie_menu 1");
				// The quest event that sends the player to take a selfie names the fame it earns.
				player.Type("queste open_selfie 25");
				Tap(player, "tap selfieButton");
				Assert.Contains("screen: Selfie", player.Type("look"));
				int cash = Cash();

				// A backdrop for cash and a free sticker; the screen starts on the free backdrop and pose.
				Assert.Equal(new[] { "backdrop_street", "pose_normal" }, Used());
				Choose(player, "Background", "backdrop_studio");
				Choose(player, "Sticker", "sticker_star");
				Assert.Equal(new[] { "backdrop_studio", "pose_normal", "sticker_star" }, Used());

				// Next: the backdrop is not paid for yet; buying it pays 500 and goes on to the caption.
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				Assert.Contains("UnpaidItemsPopup", player.Type("look"));
				Tap(player, "tap UnpaidItemsPopup.HandleBuyNowButtonPressed");
				Assert.Equal(cash - 500, Cash());
				Assert.Contains("okButton/mainText: Done", player.Type("look"));

				// A caption with a profane word is refused.
				Tap(player, "tap textField");
				player.Type("type Hello jerk");
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				Assert.Contains("contains profanity", player.Type("look"));
				Tap(player, "tap SimplePopup.HandleButtonPressed");

				Tap(player, "tap textField");
				player.Type("type My first selfie");
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				string look = player.Type("look");
				Assert.Contains("title: READY?", look);
				Assert.Contains("selfieMessage: My first selfie", look);

				// Posting saves the picture, puts it in the feed and earns its fame and the selfie mastery.
				Tap(player, "tap SelfieSharePopup.HandlePostToFeedButtonPressed");
				player.RunFrames(120);
				look = player.Type("look");
				Assert.Contains("screen: Feed", look);
				Assert.Contains("bodyText: My first selfie", look);
				Assert.Contains("Your current fame is: 25", player.Type("getfame"));
				Assert.Single(Directory.GetFiles(Path.Combine(dataFolder, "selfies"), "Selfie*.jpg"));
				Assert.Equal(1, GameManager.Instance.GetGtComponent<VariableTable>().GetValue("mastery_selfie"));

				// Back in the screen the backdrop is still there and already paid: Next goes straight
				// to the caption, and nothing more is paid.
				Tap(player, "tap selfieButton");
				Assert.Contains("backdrop_studio", Used());
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				look = player.Type("look");
				Assert.DoesNotContain("UnpaidItemsPopup", look);
				Assert.Contains("okButton/mainText: Done", look);
				Assert.Equal(cash - 500, Cash());
			}
		}

		[Fact]
		public void SharingASelfieAlsoPostsItAndCountsTheShareMasteryOnceTheShareIsDone()
		{
			using (StandInPlayer player = OpenSelfieScreen(dataFolder))
			{
				VariableTable vars = GameManager.Instance.GetGtComponent<VariableTable>();
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				Tap(player, "tap textField");
				player.Type("type Look at me");
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				Tap(player, "tap SelfieSharePopup.HandleShareItButtonPressed");
				player.RunFrames(120);

				// The post went to the feed; the feed hands the native share its result.
				string look = player.Type("look");
				Assert.Contains("screen: Feed", look);
				Assert.Contains("bodyText: Look at me", look);
				Assert.Equal(1, vars.GetValue("num_selfie_shares"));
				Assert.Equal(1, vars.GetValue("mastery_share"));
			}
		}

		[Fact]
		public void LockedOptionsAreRefusedOrHiddenUntilUnlocked()
		{
			using (StandInPlayer player = OpenSelfieScreen(dataFolder))
			{
				SelfieCustDataSource data = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();

				// A backdrop of level 6 is shown with its level and refused.
				Choose(player, "Background", "backdrop_rooftop");
				string look = player.Type("look");
				Assert.Contains("unlockReqText: Lv6", look);
				Assert.Contains("not accessible until you reach at least level 6", look);
				Assert.DoesNotContain("backdrop_rooftop", Used());
				Tap(player, "tap SimplePopup.HandleButtonPressed");
				Tap(player, "tap gtToggle@selfie_category_Background");

				// A sticker locked on a variable is not offered until the variable is set.
				Tap(player, "tap gtToggle@selfie_category_Sticker");
				Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<SelfieCustOptionCell>(), c => c.CustOption.Id == "sticker_sun");
				Tap(player, "tap gtToggle@selfie_category_Sticker");
				player.Type("setv event_sticker_sun 1");
				Choose(player, "Sticker", "sticker_sun");
				Assert.Contains("sticker_sun", Used());

				// selfieall unlocks every option in a debug build and reloads the open screen; this
				// is a release build (gtApplication.IsDebugBuild), whose locks stay.
				Assert.Equal("All Selfie options unlocked.", player.Type("selfieall"));
				player.RunFrames(60);
				Assert.Contains("screen: Selfie", player.Type("look"));
				Assert.True(data.IsOptionLocked(data.GetOptionById("backdrop_rooftop")));
			}
		}

		[Fact]
		public void ThePreviewBuysALockedItemOnATapAndMovesAndDeletesItems()
		{
			using (StandInPlayer player = OpenSelfieScreen(dataFolder))
			{
				SelfieCustScreen screen = UnityEngine.Object.FindObjectOfType<SelfieCustScreen>();
				// The store opened over the screen and closed gives it back; a purchase is then paid once.
				player.Type("setv show_top_hud 1");
				Tap(player, "tap TopHUD.OpenGemsIAPScreen");
				player.Type("back");
				player.RunFrames(30);
				Assert.Contains("[SelfieCustScreen]", player.Type("look"));
				int cash = Cash();

				// A sticker for cash stands in the middle, locked until bought: a tap on it buys it.
				Choose(player, "Sticker", "sticker_heart");
				Gesture(screen, new Vector2(0f, 0f), null);
				player.RunFrames(10);
				Assert.Equal(cash - 100, Cash());
				Assert.True(GameManager.Instance.GetGtComponent<SelfieCustDataSource>().IsOptionPurchased(Engine().GetAllUsedOptions().Last()));

				// Dragged a quarter to the right, its delete button (its top right corner) goes with it.
				Gesture(screen, new Vector2(0f, 0f), new Vector2(160f, 0f));
				Gesture(screen, new Vector2(80f, 80f), null);
				Assert.Contains("sticker_heart", Used());
				Gesture(screen, new Vector2(240f, 80f), null);
				Assert.DoesNotContain("sticker_heart", Used());

				// A Krew VIP and one of its emotions.
				Choose(player, "KrewVIP", "nina_star");
				SelfieCustOptionCell happy = Array.Find(UnityEngine.Object.FindObjectsOfType<SelfieCustOptionCell>(), c => c.CustOption is KrewVipOption && ((KrewVipOption)c.CustOption).Emotion == "pose_happy");
				happy.HandleButtonClicked();
				player.RunFrames(30);
				Assert.Equal(new[] { "nina_star", "nina_star" }, Engine().GetAllUsedOptions(SelfieCustDataSource.CustType.KrewVIP).Select(o => o.Id).ToArray());
				Assert.Equal("nina_star_pose_happy", Engine().GetAllUsedOptions().Last().GetPurchaseIdentifier());
			}
		}

		[Fact]
		public void AChatBubbleBoughtWithGemsFromItsBuyButtonIsOwnedAndPostingAsksForNothingMore()
		{
			// A level is reached at a location (its popup shows there), not on the Selfie screen.
			using (StandInPlayer player = OpenSelfieScreen(dataFolder, "level 2", "tap LevelupPopup.HandleButtonPressed"))
			{
				Player p = GameManager.Instance.GetGtComponent<Player>();
				int gems = p.Data.GetValue("gems");
				Tap(player, "tap gtToggle@selfie_category_Chat");
				Array.Find(UnityEngine.Object.FindObjectsOfType<SelfieCustOptionCell>(), c => c.CustOption.Id == "chat_cloud").HandleBuyButtonClicked();
				Tap(player, "tap Alert.HandlePositiveButtonPressed");
				Assert.Equal(gems - 3, p.Data.GetValue("gems"));
				Assert.Contains("chat_cloud", Used());
				Assert.True(GameManager.Instance.GetGtComponent<SelfieCustDataSource>().IsOptionPurchased(Engine().GetAllUsedOptions().Last()));
				// Its cell shows no price once bought.
				Assert.DoesNotContain("unlockReqText: 3", player.Type("look"));
				Tap(player, "tap BottomHUD.HandleOkButtonPressed");
				string look = player.Type("look");
				Assert.DoesNotContain("UnpaidItemsPopup", look);
				Assert.Contains("okButton/mainText: Done", look);
				Assert.Equal(gems - 3, p.Data.GetValue("gems"));
			}
		}

		/// <summary>
		/// A finger on the preview (positions in the preview's pixels from its centre): a tap when it
		/// does not move, else a drag to the end.
		/// </summary>
		static void Gesture(SelfieCustScreen screen, Vector2 start, Vector2? end)
		{
			PointerEventData finger = new PointerEventData(EventSystem.current) { position = start };
			screen.HandleSelfiePreviewPointerDown(finger);
			if (end == null)
			{
				screen.HandleSelfiePreviewClick(finger);
			}
			else
			{
				screen.HandleSelfiePreviewDragBegin(finger);
				finger.position = end.Value;
				screen.HandleSelfiePreviewDrag(finger);
				screen.HandleSelfiePreviewDragEnd(finger);
			}
			screen.HandleSelfiePreviewPointerUp(finger);
		}

		[Fact]
		public void TheSharedPictureIsScaledBilinearly()
		{
			Texture2D texture = new Texture2D(2, 1);
			texture.SetPixels(new Color[] { new Color(1f, 0f, 0f, 1f), new Color(0f, 0f, 1f, 1f) });

			TextureScale.Bilinear(texture, 4, 1);

			Assert.Equal(4, texture.width);
			Color[] pixels = texture.GetPixels();
			Assert.Equal(new Color(1f, 0f, 0f, 1f), pixels[0]);
			Assert.Equal(new Color(0.75f, 0f, 0.25f, 1f), pixels[1]);
			Assert.Equal(new Color(0.25f, 0f, 0.75f, 1f), pixels[2]);
			Assert.Equal(new Color(0f, 0f, 1f, 1f), pixels[3]);
		}
	}
}
