using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using UnityPlayer;

namespace Game.Tests
{
	/// <summary>
	/// The UI shell as a user drives it in the player: taps on the bars open screens, the back key
	/// closes them, popups wait while a canvas screen is open.
	/// </summary>
	public class UIShellTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "ui-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			pellaNo.gtTime.ResetDebugOffset();
			GameHost.CleanUp(dataFolder);
		}

		static UIManager UI { get { return GameManager.Instance.GetGtComponent<UIManager>(); } }

		static StandInPlayer BootPastTutorial(string folder)
		{
			StandInPlayer player = StandInPlayer.Boot(folder);
			player.Type("skiptut");
			// Skipping lands at home, which completes the first quest: its popup is closed.
			player.RunFrames(30);
			player.Type("back");
			player.RunFrames(30);
			CloseScreens(player);
			return player;
		}

		/// <summary>The back key until no screen is open (a running event opens its promo screen by itself).</summary>
		static void CloseScreens(StandInPlayer player)
		{
			for (int i = 0; i < 5 && UI.CurrentUIScreen != null; i++)
			{
				player.Type("back");
			}
		}

		[Fact]
		public void BarButtonsOpenTheirScreensAndTheBackKeyClosesThem()
		{
			using (StandInPlayer player = BootPastTutorial(dataFolder))
			{
				Assert.StartsWith("tapped", player.Type("tap TopHUD.ToggleOptions"));
				Assert.Equal("Options", UI.CurrentUIScreenName);
				Assert.Contains("screen: Options", player.Type("look"));
				Assert.Contains("doneButtonText: Done", player.Type("look"));
				player.Type("tap TopHUD.ToggleOptions");
				Assert.NotEqual("Options", UI.CurrentUIScreenName);
				Assert.DoesNotContain("[Options]", player.Type("look"));
				CloseScreens(player);

				player.Type("tap goalsButton");
				Assert.Equal("Quest", UI.CurrentUIScreenName);
				player.Type("tap contactsButton");
				Assert.Equal("Contacts", UI.CurrentUIScreenName);
				player.Type("back");
				Assert.NotEqual("Contacts", UI.CurrentUIScreenName);
				CloseScreens(player);

				// A screen whose canvas another closes (as GiftboxOpenUI closes GiftSelect's) ends with it.
				player.Type("tap goalsButton");
				UnityEngine.Object.FindObjectOfType<QuestScreenUI>().GetComponent<pellaNo.UI.gtCanvas>().Close();
				player.RunFrames(30);
				Assert.Contains("screen: none", player.Type("look"));
				player.Type("tap goalsButton");
				Assert.Equal("Quest", UI.CurrentUIScreenName);
				CloseScreens(player);

				// A scene screen, then back to the location it was opened from.
				player.Type("tap customizationButton");
				Assert.Equal("Customization", Application.loadedLevelName);
				Assert.Equal("Customization", UI.CurrentUIScreenName);
				// A canvas screen over it closes and gives it back.
				player.Type("tap TopHUD.OpenGemsIAPScreen");
				Assert.DoesNotContain("[CustScreen]", player.Type("look"));
				player.Type("back");
				Assert.Contains("screen: Customization", player.Type("look"));
				Assert.Contains("[CustScreen]", player.Type("look"));
				Assert.DoesNotContain("[IAP]", player.Type("look"));

				Assert.StartsWith("Nothing on the screen is", player.Type("tap NoSuchThing"));
			}
		}

		[Fact]
		public void LookAnswersWhileLoadingAndTheAppIsLeftAndResumed()
		{
			string loading = null;
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, null, p => loading = loading ?? p.Device("look")))
			{
				Assert.Contains("[LoadScene]", loading);
				Assert.Contains("loadingText: Loading...", loading);

				// Leaving the app saves; coming back sets the day anew (and checks the clock and updates).
				string save = Path.Combine(dataFolder, "save.json");
				File.Delete(save);
				player.Type("pause");
				Assert.True(File.Exists(save));
				player.Type("setv date_today 0");
				player.Type("resume");
				Assert.NotEqual(0, GameManager.Instance.GetGtComponent<VariableTable>().GetValue("date_today"));
			}
		}

		/// <summary>A left app runs no frames: from the second session on, time away is no clock jump (no restart).</summary>
		[Fact]
		public void TimeAwayFromTheLeftAppRestartsNothingFromTheSecondSession()
		{
			StandInPlayer.Boot(dataFolder).Quit();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Player before = GameManager.Instance.GetGtComponent<Player>();
				player.Type("pause");
				player.Type("timeskips 200");
				player.Type("resume");
				player.RunFrames(300);
				Assert.Same(before, GameManager.Instance.GetGtComponent<Player>());
				Assert.False(GameManager.Instance.IsLoading);
			}
		}

		[Fact]
		public void ALockedButtonOpensNothingUntilItsVariableIsOne()
		{
			using (StandInPlayer player = BootPastTutorial(dataFolder))
			{
				player.Type("setv quest_menu 0");
				player.Type("reload");
				CloseScreens(player);
				player.Type("tap goalsButton");
				Assert.NotEqual("Quest", UI.CurrentUIScreenName);
				CloseScreens(player);

				player.Type("setv quest_menu 1");
				player.Type("tap goalsButton");
				Assert.Equal("Quest", UI.CurrentUIScreenName);
			}
		}

		[Fact]
		public void NotEnoughPopupOpensTheStoreAndPopupsWaitForAnOpenScreen()
		{
			using (StandInPlayer player = BootPastTutorial(dataFolder))
			{
				PopupManager popups = GameManager.Instance.GetGtComponent<PopupManager>();
				popups.PopupNotEnoughCurrency("gems", 500);
				Assert.Contains("NotEnoughPopup", player.Type("look"));
				player.Type("tap NotEnoughPopup.OnGetClicked");
				player.RunFrames(30);
				Assert.Equal("IAP", UI.CurrentUIScreenName);
				object filter = typeof(IAPScreen).GetField("currentFilter", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UI.CurrentUIScreen);
				Assert.Equal(IAPScreen.FilterType.KGems, filter);
				// Its tabs change the list.
				player.Type("tap cash_tab");
				Assert.Contains("IAPItem(Clone)/AmountText: 1000", player.Type("look"));
				CloseScreens(player);
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<Popup>());

				player.Type("tap goalsButton");
				popups.PopupGoalComplete("Goal!", "Done", new Dictionary<string, int> { { "cash", 10 } });
				popups.PopupGoalComplete("Goal 2", "Done", new Dictionary<string, int> { { "cash", 20 } });
				player.RunFrames(10);
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<GoalCompletePopup>());
				player.Type("back");
				// Only the head of the popup layer's queue shows; the second waits.
				Assert.Single(UnityEngine.Object.FindObjectsOfType<GoalCompletePopup>());
				Assert.Contains("+10", player.Type("look"));
				Assert.DoesNotContain("+20", player.Type("look"));

				// The back key closes the popup on top, then the next shows.
				player.RunFrames(30);
				player.Type("back");
				player.RunFrames(30);
				Assert.Contains("+20", player.Type("look"));
				player.Type("back");
				player.RunFrames(30);
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<GoalCompletePopup>());
			}
		}
	
		[Fact]
		public void TheKeyboardPopupTakesATypedNameAndRefusesAnEmptyOne()
		{
			using (StandInPlayer player = BootPastTutorial(dataFolder))
			{
				GameManager.Instance.GetGtComponent<PopupManager>().PopupKeyboard("player_name", "", "Your name?");
				player.RunFrames(30);
				Assert.Contains("headerText: Your name?", player.Type("look"));

				player.Type("tap SelectableKeyboardText");
				player.Type("type  ");
				Assert.Contains("Your name must be at least 1 character long", player.Type("look"));
				player.RunFrames(30);
				player.Type("tap SimplePopup.HandleButtonPressed");
				player.RunFrames(30);

				player.Type("tap SelectableKeyboardText");
				Assert.Equal("typed Robin", player.Type("type Robin"));
				Assert.Equal("Robin", GameManager.Instance.GetGtComponent<VariableTable>().GetString("player_name"));
			}
		}
	}
}
