/*
 * Drives the in-app store through typed player commands and taps, then reads currencies from the
 * player data and flags from the variable table to check what each purchase changed. Each test
 * boots into its own temporary data folder, which Dispose removes. BootPastTutorial brings the
 * session to a state with no screen open, so every test starts from the home location. A purchase
 * only pays when AndroidIAPModule's AnswerNextPurchasePaid is called with a receipt before the
 * tap. Without that call, the purchase fails and nothing is given.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using UnityPlayer;
using pellaNo.GameSystems;
using pellaNo.IAP;

namespace Game.Tests
{
	/// <summary>
	/// The in-app store as a user drives it in the player: the "IAP" screen's lists, purchases through
	/// the billing stand-in (unpaid unless a test pays), energy bought with gems, restore; and the
	/// console's listproducts, purchaseproduct and restorepurchases.
	/// </summary>
	public class StoreTests : IDisposable
	{
		/// <summary>
		/// The Guid makes the folder name unique. xUnit builds a new instance for each test, so no
		/// save file is shared between tests.
		/// </summary>
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "store-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameHost.CleanUp(dataFolder);
		}

		/// <summary>
		/// These are fetched from GameManager.Instance on every read rather than stored. After a
		/// new Boot they therefore reach the running session's components.
		/// </summary>
		static UIManager UI { get { return GameManager.Instance.GetGtComponent<UIManager>(); } }
		static gtPlayerData Data { get { return GameManager.Instance.GetGtComponent<Player>().Data; } }
		static VariableTable Vars { get { return GameManager.Instance.GetGtComponent<VariableTable>(); } }

		/// <summary>
		/// Skips the tutorial and closes the first quest's popup. It then waits for the server
		/// clock sync and presses back until no screen is open.
		/// </summary>
		static StandInPlayer BootPastTutorial(string folder)
		{
			StandInPlayer player = StandInPlayer.Boot(folder);
			player.Type("skiptut");
			// Skipping lands at home, which completes the first quest: its popup is closed.
			player.RunFrames(30);
			player.Type("back");
			player.RunFrames(30);
			// The running event's promo screen opens once the clock is synced with the server.
			for (int i = 0; i < 1000 && GameManager.Instance.SyncingTimeWithServer; i++)
			{
				player.RunFrames(1);
			}
			// One line's worth of frames after the sync lets the promo screen open now. The
			// following back loop can then close it, instead of the promo opening later over the
			// store.
			player.RunFrames(StandInPlayer.FramesPerLine);
			// Presses back at most five times, and stops as soon as no screen is current.
			for (int i = 0; i < 5 && UI.CurrentUIScreen != null; i++)
			{
				player.Type("back");
			}
			return player;
		}

		[Fact]
		public void TheStoreListsItsFilterAndAnUnpaidPurchaseGivesNothing()
		{
			using (StandInPlayer player = BootPastTutorial(dataFolder))
			{
				string products = player.Type("listproducts");
				Assert.Contains("com.example.gems_small", products);
				Assert.Contains("energy_refill_small", products);

				player.Type("tap TopHUD.OpenCashIAPScreen");
				Assert.Equal("IAP", UI.CurrentUIScreenName);
				string look = player.Type("look");
				// The cash list shows the 1000 and 6000 packs but not the 300 one. The 300 amount
				// only appears on the list that NotEnoughPopup opens in the energy test.
				Assert.Contains("AmountText: 1000", look);
				Assert.Contains("AmountText: 6000", look);
				Assert.DoesNotContain("AmountText: 300", look);
				Assert.Contains("starter_tab/text: Starter", look);

				int gems = Data.GetValue("gems"), cash = Data.GetValue("cash");
				// An unpaid tap on the first item ends in the failure popup, and cash is
				// unchanged.
				player.Type("tap IAPItem#1.OnIAPItemClicked");
				Assert.Contains("Unable to complete your transaction", player.Type("look"));
				Assert.Equal(cash, Data.GetValue("cash"));
				player.Type("tap SimplePopup.HandleButtonPressed");
				player.RunFrames(30);
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<SimplePopup>());

				// The console purchase only answers "Purchasing..." and gives nothing while
				// unpaid. has_purchased_iap stays 0, and an unknown id is refused by name.
				Assert.Equal("Purchasing...", player.Type("purchaseproduct com.example.gems_small"));
				Assert.Equal(gems, Data.GetValue("gems"));
				Assert.Equal(0, Vars.GetValue("has_purchased_iap"));
				Assert.StartsWith("Cannot find product", player.Type("purchaseproduct com.example.nothing"));

				player.Type("tap IAPScreen.OnRestorePurchasesButton");
				Assert.Contains("Your purchases were successfully restored.", player.Type("look"));
				Assert.Equal("Restoring purchases...", player.Type("restorepurchases"));
			}
		}

		[Fact]
		public void EnergyPacksAreBoughtWithGemsAfterTheConfirmationAndRefusedWithTooFew()
		{
			using (StandInPlayer player = BootPastTutorial(dataFolder))
			{
				player.Type("tap TopHUD.OpenEnergyIAPScreen");
				Assert.Contains("AmountText: 25", player.Type("look"));
				player.Type("addgems " + (12 - Data.GetValue("gems")));
				int energy = Data.GetValue("energy");

				player.Type("tap IAPItem#2.OnIAPItemClicked");
				Assert.Contains("Would you like to spend 10 K-Gems for 25 Energy?", player.Type("look"));
				Assert.Equal(12, Data.GetValue("gems"));
				player.Type("tap Alert.HandlePositiveButtonPressed");
				Assert.Equal(2, Data.GetValue("gems"));
				Assert.Equal(energy + 25, Data.GetValue("energy"));
				player.RunFrames(30);

				player.Type("tap IAPItem#2.OnIAPItemClicked");
				Assert.Contains("NotEnoughPopup", player.Type("look"));
				Assert.Equal(2, Data.GetValue("gems"));
				player.Type("tap NotEnoughPopup.OnGetClicked");
				player.RunFrames(30);
				Assert.Contains("AmountText: 300", player.Type("look"));
			}
		}

		[Fact]
		public void APaidPurchaseGivesItsProductOnceAndAReceiptUsedBeforeGivesNothing()
		{
			using (StandInPlayer player = BootPastTutorial(dataFolder))
			{
				int gems = Data.GetValue("gems"), cash = Data.GetValue("cash");
				player.Type("tap TopHUD.OpenCashIAPScreen");
				// Arms the next purchase as paid with receipt "receipt-1". The tap that follows
				// consumes it.
				AndroidIAPModule<IAPProduct>.AnswerNextPurchasePaid("receipt-1");
				player.Type("tap IAPItem#1.OnIAPItemClicked");
				// The first cash item adds exactly 1000 cash, and CashToRestore records the same
				// 1000.
				Assert.Equal(cash + 1000, Data.GetValue("cash"));
				Assert.Equal(1000, Vars.GetValue("CashToRestore"));
				Assert.Equal(1, Vars.GetValue("has_purchased_iap"));
				Assert.Equal(1, Vars.GetValue(IAPManager.NumIapPurchasedVarKey));
				// A paid purchase pushes next_show_ad_time more than 29 days (29 × 86400 seconds)
				// past the current time.
				Assert.True(Vars.GetValue("next_show_ad_time") > (int)pellaNo.gtTime.SecondsSince1970() + 29 * 86400);
				Assert.Equal(0, Vars.GetValue("is_cheater"));
				int spent = Vars.GetValue("moneyspent");
				Assert.True(spent > 0);
				Assert.DoesNotContain("popups: SimplePopup", player.Type("look"));

				// Paying again with the same receipt gives no gems and leaves the purchase count
				// at 1 and moneyspent unchanged. It sets is_cheater to 1 instead.
				AndroidIAPModule<IAPProduct>.AnswerNextPurchasePaid("receipt-1");
				player.Type("purchaseproduct com.example.gems_small");
				Assert.Equal(gems, Data.GetValue("gems"));
				Assert.Equal(1, Vars.GetValue(IAPManager.NumIapPurchasedVarKey));
				Assert.Equal(1, Vars.GetValue("is_cheater"));
				Assert.Equal(spent, Vars.GetValue("moneyspent"));
			}
		}
	}
}
