/*
 * Each test boots the game into its own temporary data folder, drives it with typed console lines,
 * and asserts on the answers and on the text the game writes to the console. Console.Out is
 * swapped for a StringWriter in the constructor, before any boot, so lines written during boot are
 * captured too. The game's state is reached through the static GameManager.Instance, which always
 * points at the currently booted game. Dispose puts the original console writer back and removes
 * the data folder.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using UnityPlayer;

namespace Game.Tests
{
	/// <summary>
	/// Ads (rewarded videos paid by the server's currency message, interstitials around scene
	/// changes), analytics written out, local notifications, crash, and the language change, in
	/// the player as a user drives it. Ads and analytics start only for a player that has an id.
	/// </summary>
	public class AdsAnalyticsLocalizationTests : IDisposable
	{
		/// <summary>
		/// A new name for each test instance, so one test's save and player files never reach
		/// another test.
		/// </summary>
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "ads-tests-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Kept so Dispose can give the console back its original writer.
		/// </summary>
		readonly TextWriter console = Console.Out;
		readonly StringWriter output = new StringWriter();

		/// <summary>
		/// Runs before any test body boots the player, so events written during boot, such as
		/// DaySession or AB_TEST, are already captured.
		/// </summary>
		public AdsAnalyticsLocalizationTests()
		{
			Console.SetOut(output);
		}

		public void Dispose()
		{
			Console.SetOut(console);
			GameHost.CleanUp(dataFolder);
		}

		/// <summary>
		/// Looked up on each read rather than cached, so the value follows the game that is booted
		/// at that moment.
		/// </summary>
		static VariableTable Variables { get { return GameManager.Instance.GetGtComponent<VariableTable>(); } }

		static int Cash { get { return GameManager.Instance.GetGtComponent<Player>().Data.GetValue("cash"); } }

		/// <summary>
		/// A device whose player was already created (its id is in PlayerPrefs), at level 5 (the
		/// not-enough popups offer videos from there) unless told otherwise.
		/// </summary>
		StandInPlayer BootPlayerWithId(bool level5 = true)
		{
			// The id has to be in place before Boot, because the player reads it while it starts
			// up.
			GameHost.GivePlayerId(dataFolder, "p23");
			StandInPlayer player = StandInPlayer.Boot(dataFolder);
			GameHost.GoHome(player);
			if (level5)
			{
				player.Type("level 5");
				// Leveling up opens popups, and the tests expect none to be open when they start.
				CloseShown(player);
			}
			return player;
		}

		[Fact]
		public void ABuyWritesItsSinkAndAVideoWatchedOnTheNotEnoughPopupWriteAnalyticsAndPayOnceAtTheNextMessageCheck()
		{
			using (StandInPlayer player = BootPlayerWithId(false))
			{
				Assert.Contains("event n=DaySession st1=APP st2=DAY_SESSION", output.ToString());
				player.Type("tap FurnitureClickable@furniture_couch_spot");
				player.Type("tap FurnitureOption#1");
				player.Type("tap FurnitureOption#1");
				Assert.Contains("currency sink cost=200 type=SC_SINK third= item=couch_basic category=Furniture", output.ToString());

				// From level 5 the not-enough popups offer a video (a promo screen opens meanwhile).
				player.Type("level 5");
				CloseShown(player);
				player.Type("makepoor");
				// Called on the manager directly with a cost of 300, so the popup opens without
				// any purchase.
				GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency("cash", 300);
				Assert.Contains("getMoreFreeOnText: watch video", player.Type("look"));
				player.Type("tap NotEnoughPopup.OnWatchVideoClicked");
				Assert.Equal(0, Cash);
				Assert.Equal(1, Variables.GetValue("cash_viewTimes"));
				// The reset time is set into the future, which keeps today's count of views in
				// force until that moment.
				Assert.True(Variables.GetValue("cash_resetTime") > pellaNo.gtTime.SecondsSince1970());

				player.Type("msgchk");
				// Gives the game frames in which to handle the server's reply before cash is
				// checked.
				player.RunFrames(20);
				Assert.Equal(50, Cash);
				Assert.Contains("You earned $50 for watching a video.", player.Type("look"));
				Assert.Contains("currency source cost=50 type=SC_SOURCE third= source=adcolony sourceType=Ad", output.ToString());
				Assert.Contains("event n=cash_v st1=ECO st2=ADS", output.ToString());

				player.Type("msgchk");
				player.RunFrames(20);
				Assert.Equal(50, Cash);

				// Three videos a day; the count starts over once its day is past.
				PopupManager popups = GameManager.Instance.GetGtComponent<PopupManager>();
				// With 3 views already used, the popup drops the video offer.
				player.Type("setv cash_viewTimes 3");
				popups.PopupNotEnoughCurrency("cash", 300);
				Assert.DoesNotContain("watch video", player.Type("look"));
				// A reset time of 1 second since 1970 is already past, so the next popup sets the
				// count back to 0 and offers the video again.
				player.Type("setv cash_resetTime 1");
				popups.PopupNotEnoughCurrency("cash", 300);
				Assert.Contains("getMoreFreeOnText: watch video", player.Type("look"));
				Assert.Equal(0, Variables.GetValue("cash_viewTimes"));
				CloseShown(player);
			}
		}

		/// <summary>The back key until no popup is open (which popup shows is kept in a static).</summary>
		static void CloseShown(StandInPlayer player)
		{
			// Capped at 8 presses, each followed by 30 frames, so a popup that never closes cannot
			// keep the loop running forever.
			for (int i = 0; i < 8 && UnityEngine.Object.FindObjectsOfType<Popup>().Length > 0; i++)
			{
				player.Type("back");
				player.RunFrames(30);
			}
		}

		[Fact]
		public void FreeOffersPlayAVideoOfTheNetworkNotKilledOrOpenTheOfferWall()
		{
			using (StandInPlayer player = BootPlayerWithId())
			{
				PopupManager popups = GameManager.Instance.GetGtComponent<PopupManager>();
				int energy = GameManager.Instance.GetGtComponent<Player>().Data.Energy;
				player.Type("kill sdk_adcolony 1");
				popups.PopupFreeOffers("energy");
				Assert.Contains("GET FREE ENERGY!", player.Type("look"));
				player.Type("tap FreeOffersPopup.OnVideoOfferClicked");
				player.Type("msgchk");
				player.RunFrames(20);
				Assert.Equal(energy + 5, GameManager.Instance.GetGtComponent<Player>().Data.Energy);
				Assert.Contains("Advertisement.Show(\"rewardedVideo\", \"p23_energy\")", output.ToString());
				Assert.Contains("event n=energy_v st1=ECO st2=ADS", output.ToString());
				player.Type("back");

				popups.PopupFreeOffers("cash");
				player.Type("tap FreeOffersPopup.OnOtherOffersClicked");
				Assert.Contains("AAds.LaunchFreeCredits(\"cash\")", output.ToString());

				player.Type("kill sdk_unity_ads 1");
				GameManager.Instance.GetGtComponent<AdManager>().ShowRewardedAd("cash");
				Assert.Contains("There are no videos to show right now.", player.Type("look"));
				Assert.Equal(0, Variables.GetValue("cash_viewTimes"));
				CloseShown(player);
			}
		}

		[Fact]
		public void InterstitialsAreFetchedAndShownAroundSceneChanges()
		{
			using (StandInPlayer player = BootPlayerWithId())
			{
				// Without ad_start set, a scene change shows no interstitial.
				player.Type("loc downtown");
				Assert.DoesNotContain("AAds.ShowInterstitialAd()", output.ToString());

				player.Type("setv ad_start 1");
				player.Type("level 5");
				player.Type("loc home_apartment");
				Assert.Contains("AAds.SetInterstitialPlacementId(\"scene\")", output.ToString());
				Assert.Contains("AAds.ShowInterstitialAd()", output.ToString());

				// After a purchase no ad is fetched until next_show_ad_time.
				output.GetStringBuilder().Clear();
				// Moves next_show_ad_time one hour (3600 s) past now, so the next scene change
				// fetches no ad.
				player.Type("setv next_show_ad_time " + (pellaNo.gtTime.SecondsSince1970() + 3600));
				player.Type("loc downtown");
				Assert.DoesNotContain("AAds.ShowInterstitialAd()", output.ToString());
				Assert.Equal("Fetching mopub ad from manager", player.Type("mopub"));
				Assert.Contains("AAds.SetInterstitialPlacementId(\"test\")", output.ToString());
			}
		}

		[Fact]
		public void AnalyticsConsoleEventsAreWrittenOutAndEnumsChecked()
		{
			// The buffer is read once into written after all commands have run, so every check
			// looks at the same text.
			using (StandInPlayer player = BootPlayerWithId(false))
			{
				Assert.Contains("event n=AB_TEST st1=APP st2=AB_TEST", output.ToString());
				Assert.Equal("Fired generic analytics event.", player.Type("logevent tap_event 5 UI"));
				Assert.Equal("Fired currency sink analytics event.", player.Type("logcurrencysink 10 HC_SINK none sofa Furniture m1 Project 5 6"));
				Assert.Equal("Fired mission resolution analytics event.", player.Type("logmission MISSION_FAILED timeout m1 Project 1 2"));
				Assert.Equal("Fired tutorial step analytics event.", player.Type("logtutorialstep intro 1"));
				Assert.Equal("Fired iap analytics event.", player.Type("logiap 99 gems_small m1 Project 5 6"));
				// GEMS does not parse as a currency type, so the command fails and no currency
				// source line is written.
				Assert.StartsWith("Unable to parse currency.", player.Type("logcurrencysource 10 GEMS none quest Quest m1 Project 5 6"));
				string written = output.ToString();
				Assert.Contains("event n=tap_event st1=UI", written);
				Assert.Contains("currency sink cost=10 type=HC_SINK third=none item=sofa category=Furniture", written);
				Assert.Contains("mission resolution=MISSION_FAILED failure=timeout", written);
				Assert.Contains("tutorial step name=intro step=1", written);
				Assert.Contains("iap price=99 product=gems_small", written);
				Assert.DoesNotContain("currency source", written);
			}
		}

		[Fact]
		public void TestNotificationIsListedUntilDeletedAndCrashQuits()
		{
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.Equal("Submitted test notification. Notification body: hello, Notification delay: 30", player.Type("tnf hello 30"));
				// The pattern also accepts 29 because a second may pass between submitting the
				// notification and looking at it.
				Assert.Matches("test in (30|29) s: hello", player.Type("look"));
				Assert.Equal("Deleted test notification.", player.Type("dnf"));
				Assert.DoesNotContain("test in", player.Type("look"));

				Assert.Equal("Is it that time again...?", player.Type("crash"));
				// The crash command sets Application.HasQuit instead of ending the test process.
				Assert.True(Application.HasQuit);
			}
		}

		[Fact]
		public void SupportMetaDataTagsTheSpendTierPlatformAndFirstDay()
		{
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				// With moneyspent at 12345, the meta data shows $123.45, so the value is kept in
				// cents.
				player.Type("setv moneyspent 12345");
				player.Type("setv ttig 100");
				// Helpshift's native side asks for the meta data by a message to the object named so.
				GameObject.Find("HelpshiftManager").SendMessage("updateMetaData", "");
				Assert.Contains("HelpshiftSdk.updateMetaData({lifetimeValue=\"$123.45\", hs-tags=[\"tier3\", \"google\", \"isFirstDayOfPlaying\"]})", output.ToString());

				GameObject.Find("HelpshiftManager").SendMessage("didReceiveNotificationCount", "2");
				// A count of "2" leaves the variable at 1, which makes it a flag rather than the
				// count.
				Assert.Equal(1, Variables.GetValue("HelpshiftNotification"));
			}
		}

		[Fact]
		public void ALanguageChangeRestartsTheGameWithThatLanguagesStrings()
		{
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.Equal("Usage \"language <language code>\"", player.Type("lang"));
				Assert.Equal("Language \"de\" is not supported.", player.Type("lang de"));
				Assert.Equal("Language set to French (fr).", player.Type("lang fr"));
				// Keeps polling, up to 100 typed lines, until the restarted game serves the French
				// string.
				for (int i = 0; i < 100 && player.Type("getstr gt_loading_text") != "Chargement..."; i++)
				{
				}
				Assert.Equal("Chargement...", player.Type("getstr gt_loading_text"));
				// Checked only after the loop, so the language restart must have finished loading.
				Assert.False(GameManager.Instance.IsLoading);
				// A key the language's table lacks keeps the primary language's text.
				Assert.Equal("Fetching web build...", player.Type("getstr gt_fetch_web_build"));
				Assert.Equal("fr", PlayerPrefs.GetString("language"));

				// langdef picks its language from CurrentUICulture, so setting it to en-US makes
				// English the choice.
				System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
				Assert.Equal("Language set to English (en).", player.Type("langdef"));
				for (int i = 0; i < 100 && player.Type("getstr gt_loading_text") != "Loading..."; i++)
				{
				}
				Assert.Equal("Loading...", player.Type("getstr gt_loading_text"));
			}
		}
	}
}
