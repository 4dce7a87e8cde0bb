using System;
using System.IO;
using System.Reflection;
using System.Net.Http;
using UnityEngine;
using Xunit;
using GameServer;
using UnityPlayer;
using pellaNo.Manager;

namespace Game.Tests
{
	/// <summary>
	/// Saves on the server: two devices (data folders) against one server stand-in, signed in to one
	/// Facebook account; the "save found" popup offers the other device's save, taking it gives its
	/// values, keeping the current game leaves them; wipesave, the kill switch "saving", togglesave
	/// and the console's save commands.
	/// </summary>
	public class ServerSaveTests : IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly string root = Path.Combine(Path.GetTempPath(), "server-save-tests-" + Guid.NewGuid().ToString("N"));
		readonly LocalServer server = LocalServer.Start();

		public ServerSaveTests()
		{
			ASocial_Wrapper.FacebookAccountId = "shared_account";
		}

		public void Dispose()
		{
			ASocial_Wrapper.Instance.LogoutFB();
			server.Dispose();
			GameHost.CleanUp(root);
		}

		/// <summary>A device whose player was already created (its id in PlayerPrefs), booted.</summary>
		StandInPlayer Boot(string playerId)
		{
			string folder = Path.Combine(root, playerId);
			GameHost.GivePlayerId(folder, playerId);
			ASocial_Wrapper.Instance.LogoutFB();
			PlayerPrefs.SetString("auth_code", playerId + "-auth");
			PlayerPrefs.Save();
			return StandInPlayer.Boot(folder, server.BaseUrl);
		}

		/// <summary>Signs in to Facebook from the contacts screen, as the player taps it.</summary>
		static void SignInToFacebook(StandInPlayer player)
		{
			player.Type("setv contacts_menu 1");
			player.Type("setv show_bot_hud 1");
			player.Type("reload");
			Assert.Equal("tapped BottomHUDButton@contactsButton", player.Type("tap contactsButton"));
			player.Type("tap ContactsScreen.FacebookSignInClicked");
			player.RunFrames(30);
		}

		static int Value(string name)
		{
			return GameManager.Instance.GetGtComponent<Player>().Data.GetValue(name);
		}

		string SaveInfo(string id)
		{
			return client.GetStringAsync(server.BaseUrl + "/save_info?ids=" + id).Result;
		}

		void Post(string path, string body)
		{
			client.PostAsync(server.BaseUrl + path, new StringContent(body)).Result.EnsureSuccessStatusCode();
		}

		string WaitForSaveInfo(StandInPlayer player, string id, string text)
		{
			GameHost.Until(player, () => SaveInfo(id).Contains(text));
			return SaveInfo(id);
		}

		/// <summary>Runs frames while the game fades out, restarts and loads again.</summary>
		static void WaitForRestart(StandInPlayer player)
		{
			GameHost.Until(player, () => GameManager.Instance.IsLoading);
			GameHost.Until(player, () => !GameManager.Instance.IsLoading);
		}

		static string WaitForPopup(StandInPlayer player, string text)
		{
			GameHost.Until(player, () => player.Type("look").Contains(text));
			return player.Type("look");
		}

		/// <summary>The first device: signs in and saves with more cash and gems than it started with.</summary>
		void SaveOnFirstDevice(out int cash, out int gems)
		{
			using (StandInPlayer first = Boot("ann"))
			{
				GameHost.GoHome(first);
				first.Type("addcash 700");
				first.Type("addgems 40");
				SignInToFacebook(first);
				first.Type("save");
				cash = Value("cash");
				gems = Value("gems");
				Assert.Contains("\"SoftCurrency\":" + cash, WaitForSaveInfo(first, "fb_shared_account", "\"SoftCurrency\":" + cash));
			}
		}

		[Fact]
		public void TakingTheFoundSaveGivesTheOtherDevicesGame()
		{
			int cash, gems;
			SaveOnFirstDevice(out cash, out gems);

			using (StandInPlayer second = Boot("ben"))
			{
				Assert.NotEqual(cash, Value("cash"));
				SignInToFacebook(second);
				string look = WaitForPopup(second, "popups: SaveFoundPopup");
				Assert.Contains("popups: SaveFoundPopup", look);
				Assert.Contains("levelText: 1", look);
				Assert.Contains("gemsText: " + gems, look);
				Assert.Contains("cashText: " + cash, look);

				second.Type("tap SaveFoundPopup.Button1Clicked");
				Assert.Contains("button1Text: use my saved game", second.Type("look"));
				second.Type("tap SaveFoundPopup.Button1Clicked");
				WaitForRestart(second);

				Assert.False(GameManager.Instance.IsLoading);
				Assert.Equal(cash, Value("cash"));
				Assert.Equal(gems, Value("gems"));
				Assert.Equal("Your PlayerId is: ann", second.Type("playerid"));
				Assert.Equal("ann-auth", second.Type("authcode"));
				// Signed in again after the restart, the save is this device's own: nothing is offered.
				Assert.Contains("popups: none", second.Type("look"));
			}
		}

		[Fact]
		public void KeepingTheCurrentGameLeavesItAndDeletesTheFoundSaves()
		{
			int cash, gems;
			SaveOnFirstDevice(out cash, out gems);
			// A third device of the account saved too (its game told to the server as the game tells it).
			Post("/labels_add/eve", "{\"labels\":[\"fb_shared_account\"]}");
			Post("/save/eve", "{\"meta\":{\"player_id\":\"eve\",\"auth_code\":\"e\",\"save_time\":1},\"summary\":{\"Level\":9,\"HardCurrency\":77,\"SoftCurrency\":4321},\"save\":{}}");

			using (StandInPlayer second = Boot("ben"))
			{
				int ownCash = Value("cash");
				SignInToFacebook(second);
				Assert.Contains("cashText: " + cash, WaitForPopup(second, "popups: SaveFoundPopup"));
				// Two saves found: the cancel button shows the next one, and after the last the first.
				second.Type("tap SaveFoundPopup.OnClickCancel");
				string look = second.Type("look");
				Assert.Contains("levelText: 9", look);
				Assert.Contains("cashText: 4321", look);
				second.Type("tap SaveFoundPopup.OnClickCancel");
				Assert.Contains("cashText: " + cash, second.Type("look"));

				second.Type("tap SaveFoundPopup.Button2Clicked");
				// "Go Back" returns to the offer; keeping the current game is asked once more.
				second.Type("tap SaveFoundPopup.Button2Clicked");
				Assert.Contains("cashText: " + cash, second.Type("look"));
				second.Type("tap SaveFoundPopup.Button2Clicked");
				second.Type("tap SaveFoundPopup.Button1Clicked");

				Assert.Contains("popups: none", second.Type("look"));
				Assert.Equal(ownCash, Value("cash"));
				Assert.Equal("Your PlayerId is: ben", second.Type("playerid"));
				// The found saves are gone; the account now finds this device's game.
				GameHost.Until(second, () => SaveInfo("fb_shared_account").StartsWith("{\"saves\":[{\"meta\":{\"player_id\":\"ben\"") && SaveInfo("fb_shared_account").EndsWith("}}]}"));
				string found = SaveInfo("fb_shared_account");
				Assert.Contains("\"player_id\":\"ben\"", found);
				Assert.DoesNotContain("\"ann\"", found);
				Assert.DoesNotContain("\"eve\"", found);
			}
		}

		[Fact]
		public void UploadsFollowTheSwitchesAndWipeSaveDeletesTheServerCopy()
		{
			using (StandInPlayer player = Boot("cat"))
			{
				Assert.Equal("{\"saves\":[]}", SaveInfo("cat"));
				player.Type("addcash 1");
				player.Type("save");
				Assert.Contains("\"SoftCurrency\":" + Value("cash"), WaitForSaveInfo(player, "cat", "\"SoftCurrency\":" + Value("cash")));

				// Kill switch "saving": the save is written here but not uploaded.
				player.Type("kill saving 1");
				player.Type("addcash 1");
				player.Type("save");
				player.RunFrames(20);
				Assert.DoesNotContain("\"SoftCurrency\":" + Value("cash"), SaveInfo("cat"));
				player.Type("kill saving 0");

				// Saving turned off in the preferences: nothing is saved.
				Assert.Equal("Saving is turned off.", player.Type("togglesave"));
				player.Type("save");
				player.RunFrames(20);
				Assert.DoesNotContain("\"SoftCurrency\":" + Value("cash"), SaveInfo("cat"));
				Assert.Equal("Saving is turned on.", player.Type("togglesave true"));
				player.Type("save");
				Assert.Contains("\"SoftCurrency\":" + Value("cash"), WaitForSaveInfo(player, "cat", "\"SoftCurrency\":" + Value("cash")));

				// Saving is off while the clock is not synced (as on a resume) until the next scene change.
				GameManager.Instance.GetGtComponent<gtSaveGameManager>().ToggleSaving(false);
				player.Type("addcash 1");
				player.Type("save");
				player.RunFrames(20);
				Assert.DoesNotContain("\"SoftCurrency\":" + Value("cash"), SaveInfo("cat"));
				player.Type("loc downtown");
				player.Type("save");
				Assert.Contains("\"SoftCurrency\":" + Value("cash"), WaitForSaveInfo(player, "cat", "\"SoftCurrency\":" + Value("cash")));

				player.Type("setv pet_count 3");
				Assert.Equal("key: pet_count, value: 3", player.Type("vars pet_count"));
				Assert.Equal("Key: player_name, value: ", player.Type("svars player_name"));

				Assert.Equal("Save wiped. Now restarting...", player.Type("wipesave"));
				GameHost.Until(player, () => SaveInfo("cat") == "{\"saves\":[]}");
				Assert.Equal("{\"saves\":[]}", SaveInfo("cat"));
				WaitForRestart(player);
				Assert.False(GameManager.Instance.IsLoading);
				Assert.Equal("key: pet_count, value: 0", player.Type("vars pet_count"));
			}
		}

		[Fact]
		public void SetSaveOffersASaveByPlayerIdAndAFailedDownloadSaysSo()
		{
			int cash, gems;
			SaveOnFirstDevice(out cash, out gems);

			using (StandInPlayer player = Boot("dan"))
			{
				Assert.Equal("Invalid Usage! Format: setsave <save_id>", player.Type("setsave"));
				player.Type("loadg nobody");
				player.RunFrames(20);
				Assert.Contains("popups: none", player.Type("look"));

				Assert.Equal("Set save to ann", player.Type("setsave ann"));
				Assert.Contains("cashText: " + cash, WaitForPopup(player, "cashText: " + cash));

				// The save goes from the server before it is taken.
				Post("/save_delete/ann", "{}");
				player.Type("tap SaveFoundPopup.Button1Clicked");
				player.Type("tap SaveFoundPopup.Button1Clicked");

				// The failure's popup waits behind the save popup: going back and keeping the current game closes it.
				SaveFoundPopup found = UnityEngine.Object.FindObjectOfType<SaveFoundPopup>();
				GameHost.Until(player, () => !(bool)typeof(SaveFoundPopup).GetField("isLoading", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(found));
				player.Type("tap SaveFoundPopup.Button2Clicked");
				player.Type("tap SaveFoundPopup.Button2Clicked");
				player.Type("tap SaveFoundPopup.Button1Clicked");
				Assert.Contains("Load Failed", WaitForPopup(player, "Load Failed"));
				Assert.Equal("Your PlayerId is: dan", player.Type("playerid"));
				Assert.NotEqual(cash, Value("cash"));
			}
		}
	}
}
