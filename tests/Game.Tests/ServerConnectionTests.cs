using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;
using GameServer;
using UnityPlayer;

namespace Game.Tests
{
	/// <summary>
	/// The game booted against a server stand-in started on its own (as players sharing one server
	/// are): messages, remote constants and kill switches set at the server, the soft update's files and the
	/// version gate it offers, the app settings and the clock (check, settime), and the can't-connect alert
	/// while no server answers.
	/// </summary>
	public class ServerConnectionTests : IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));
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

		/// <summary>Another player sends a message of that type to playerId, as its game would.</summary>
		void SendAsAnotherPlayer(string from, string playerId, uint type, string json)
		{
			string url = string.Format("{0}/msg/{1}?id={2}&type={3}", server.BaseUrl, playerId, from, type);
			client.PostAsync(url, new StringContent(json, Encoding.UTF8)).Result.EnsureSuccessStatusCode();
		}

		/// <summary>A server whose asset folder holds these files (each holding its name).</summary>
		void StartServerWithAssets(params string[] files)
		{
			server = LocalServer.Start();
			server.AssetFolder = Path.Combine(dataFolder, "assets");
			Directory.CreateDirectory(server.AssetFolder);
			foreach (string file in files)
				File.WriteAllText(Path.Combine(server.AssetFolder, file), file);
		}

		string MessageBox(string playerId)
		{
			return client.GetStringAsync(server.BaseUrl + "/msg/" + playerId).Result;
		}

		[Fact]
		public void MessagesReachTheirHandlerOnceAndAreDeleted()
		{
			server = LocalServer.Start();
			GivePlayerId("alice");
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				Assert.Equal(server.BaseUrl, player.Type("network"));
				List<gtMessage> received = new List<gtMessage>();
				GameManager.Instance.GetGtComponent<MessagingManager>().RegisterHandler(42, messages => received.AddRange(messages));

				SendAsAnotherPlayer("bob", "alice", 42, "{\"msg_data\":{\"data\":7,\"moreData\":\"hi\"}}");
				SendAsAnotherPlayer("bob", "alice", 7, "{\"msg_data\":{}}");
				Assert.Equal("Test Message Sent!", player.Type("msgsnd"));
				Assert.Equal("Messages being checked!", player.Type("msgchk"));
				player.RunFrames(20);

				Assert.Equal(2, received.Count);
				Assert.Equal("bob", received[0].FromUuid);
				Assert.Equal(7L, ((Dictionary<string, object>)received[0].MsgData["msg_data"])["data"]);
				Assert.Equal("alice", received[1].FromUuid);
				Assert.Equal("some more data", ((Dictionary<string, object>)received[1].MsgData["msg_data"])["moreData"]);
				// Handled messages are gone from the box; the one of a type nobody handles stays.
				Assert.Contains("\"type\":7", MessageBox("alice"));
				Assert.DoesNotContain("\"type\":42", MessageBox("alice"));

				player.Type("msgchk");
				player.RunFrames(20);
				Assert.Equal(2, received.Count);

				// In web console mode the game looks for messages every second by itself.
				player.Type("webcon");
				SendAsAnotherPlayer("bob", "alice", 42, "{\"msg_data\":{\"data\":8,\"moreData\":\"\"}}");
				player.RunFrames(60);
				Assert.Equal(3, received.Count);

				Assert.Equal("AssetGroupPanel enabled", player.Type("assetgroups"));
				Assert.Equal("AssetGroupPanel disabled", player.Type("assetgroups"));
			}
		}

		[Fact]
		public void KillSwitchesAndConstantsSetAtTheServerHoldInAPlayerStartedAfter()
		{
			server = LocalServer.Start();
			Assert.Equal("feed = 1", server.Command("set feed 1"));
			server.Command("set enable_clock_manipulation_fix 0");
			Assert.StartsWith("Usage:", server.Command("set feed"));

			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				Assert.Equal("feed is  KILLED", player.Type("kill feed"));
				Assert.Equal("gacha is  NOT killed", player.Type("kill gacha"));
				Assert.Contains("KillSwitch feed is active.", player.Type("killswitches"));

				// With the clock fix off at the server, a clock jump does not restart the game.
				Player before = GameManager.Instance.GetGtComponent<Player>();
				player.Type("timeskips 200");
				player.RunFrames(120);
				Assert.Same(before, GameManager.Instance.GetGtComponent<Player>());
			}
		}

		[Fact]
		public void AClockJumpRestartsTheGame()
		{
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Player before = GameManager.Instance.GetGtComponent<Player>();
				player.Type("timeskips 200");
				player.RunFrames(300);

				Assert.False(GameManager.Instance.IsLoading);
				Assert.NotSame(before, GameManager.Instance.GetGtComponent<Player>());
			}
		}

		/// <summary>
		/// Loading downloads the bundle and video the server offers; a bundle offered later is found at the
		/// next update check (the IAP screen closing) and restarts the game, whose loading downloads it.
		/// </summary>
		[Fact]
		public void OfferedBundlesAndVideosDownloadAndANewOneRestartsTheGame()
		{
			StartServerWithAssets("clothes.unity3d", "intro.mp4", "hair.unity3d");
			server.Command("offer bundles clothes.unity3d 1");
			server.Command("offer videos intro.mp4 1");
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				Assert.Contains("/assets/clothes.unity3d", player.Type("assetbundles"));
				Assert.Equal("intro.mp4", File.ReadAllText(Path.Combine(dataFolder, "videos", "intro.mp4")));

				Player before = GameManager.Instance.GetGtComponent<Player>();
				server.Command("offer bundles hair.unity3d 2");
				GameManager.Instance.GetGtComponent<IAPManager>().EnterIAPPurchaseMode(false);
				GameHost.Until(player, () => before != GameManager.Instance.GetGtComponent<Player>() && !GameManager.Instance.IsLoading);

				Assert.Contains("/assets/hair.unity3d", player.Type("assetbundles"));
			}
		}

		/// <summary>
		/// A video kept from the last start (that version), a soft-update one or a background level one, is not
		/// downloaded again, and plays from the video folder.
		/// </summary>
		[Fact]
		public void AVideoKeptFromTheLastStartIsNotDownloadedAgain()
		{
			StartServerWithAssets("intro.mp4", "clip.mp4");
			server.Command("offer videos intro.mp4 1");
			server.Command("offer level_videos clip.mp4 1 1 0");
			string earlier = Path.Combine(dataFolder, "earlier"), device = Path.Combine(dataFolder, "device");
			StandInPlayer first = StandInPlayer.Boot(earlier, server.BaseUrl);
			GameHost.Until(first, () => File.Exists(Path.Combine(earlier, "videos", "clip.mp4")));
			first.Quit();
			// The saves move to another folder: the first start's registrations, which this process keeps
			// and a new one would not, name the old one.
			Directory.Move(earlier, device);
			File.WriteAllText(Path.Combine(server.AssetFolder, "intro.mp4"), "changed");
			File.WriteAllText(Path.Combine(server.AssetFolder, "clip.mp4"), "changed");
			using (StandInPlayer player = StandInPlayer.Boot(device, server.BaseUrl))
			{
				player.RunFrames(30);
				foreach (string name in new[] { "intro", "clip" })
				{
					string kept = Path.Combine(device, "videos", name + ".mp4");
					Assert.Equal(name + ".mp4", File.ReadAllText(kept));
					TextWriter console = Console.Out;
					StringWriter output = new StringWriter();
					Console.SetOut(output);
					player.Type("playmovie " + name);
					Console.SetOut(console);
					Assert.Contains("PlayFullScreenMovie(\"" + kept, output.ToString());
				}
			}
		}

		/// <summary>
		/// A level pack (streamed in the background) downloads while loading once the player is at its level,
		/// and the device keeps it in its list for the next start; one of a higher level waits.
		/// </summary>
		[Fact]
		public void ALevelPackDownloadsAtItsLevel()
		{
			StartServerWithAssets("level1.unity3d", "level5.unity3d");
			server.Command("offer level_packs level1.unity3d 1 1 0 restart");
			server.Command("offer level_packs level5.unity3d 1 5 0 restart");
			// Its download restarts the game: the loading scene is loaded again once the pack is there.
			bool reloaded = false;
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl, p => reloaded |= PlayerPrefs.GetString("downloaded_bundle_list") != "" && Application.loadedLevelName == "Loading"))
			{
				Assert.Equal(server.BaseUrl + "/assets/level1.unity3d+1", PlayerPrefs.GetString("downloaded_bundle_list"));
				Assert.DoesNotContain("level5", player.Type("assetbundles"));
				Assert.True(reloaded);
			}
		}

		/// <summary>
		/// An immediate level pack downloaded while loading restarts the game, and the background pack of the
		/// player's level downloads after it.
		/// </summary>
		[Fact]
		public void AnImmediateLevelPackRestartsTheGameAndTheBackgroundPackFollows()
		{
			StartServerWithAssets("now.unity3d", "later.unity3d");
			server.Command("offer level_packs now.unity3d 1 0 1");
			server.Command("offer level_packs later.unity3d 1 1 0");
			bool reloaded = false;
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl, p => reloaded |= PlayerPrefs.GetString("downloaded_bundle_list") != "" && Application.loadedLevelName == "Loading"))
			{
				GameHost.Until(player, () => player.Type("assetbundles").Contains("later.unity3d"));
				Assert.Contains("/assets/later.unity3d", player.Type("assetbundles"));
				Assert.True(reloaded);
			}
		}

		/// <summary>A video whose download fails (not yet on the server) is tried again, not kept as the error's text.</summary>
		[Fact]
		public void AVideoWhoseDownloadFailsIsTriedAgain()
		{
			StartServerWithAssets();
			server.Command("offer videos intro.mp4 1");
			int frames = 0;
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl, p =>
			{
				if (++frames == 60)
					File.WriteAllText(Path.Combine(server.AssetFolder, "intro.mp4"), "intro.mp4");
			}))
			{
				Assert.Equal("intro.mp4", File.ReadAllText(Path.Combine(dataFolder, "videos", "intro.mp4")));
			}
		}

		/// <summary>A live version above the app's holds loading at the version check until it is the app's again.</summary>
		[Fact]
		public void AnOutOfDateAppWaitsAtTheVersionCheck()
		{
			server = LocalServer.Start();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder, server.BaseUrl))
			{
				Assert.Equal("live_version = 0.0.1, min_version = 0.0.0", server.Command("version 0.0.1"));
				player.Type("timeskips 200");
				GameHost.Until(player, () => GameManager.Instance.IsLoading);
				player.RunFrames(300);
				Assert.True(GameManager.Instance.IsLoading);
				Assert.Equal(gtGameVersionCheck.VersionStatus.OutOfDate, GameManager.Instance.VersionStatus);

				server.Command("version 0.0.0");
				GameHost.Until(player, () => !GameManager.Instance.IsLoading);
				Assert.Equal(gtGameVersionCheck.VersionStatus.UpToDate, GameManager.Instance.VersionStatus);
			}
		}

		/// <summary>The build's app settings hold its bundle id.</summary>
		[Fact]
		public void AppInfoShowsTheBundleId()
		{
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.Equal("AppName 0.0.0 com.zenmetor.kandk", player.Type("appinfo"));
			}
		}

		/// <summary>settime measures from the time without the debug offset, which "time raw" shows.</summary>
		[Fact]
		public void SetTimeAnswersTheTimeSetAfterASkip()
		{
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				player.Type("timeskips 300");
				Assert.Equal("Time is now 1800000000", player.Type("settime 1800000000"));
				long raw = long.Parse(player.Type("time raw").Substring("Current time: ".Length));
				Assert.InRange(raw, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 2, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			}
		}

		[Fact]
		public void LoadingWaitsAtTheCantConnectAlertUntilTheServerAnswers()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			System.Threading.Tasks.Task.Delay(3000).ContinueWith(_ => server = LocalServer.Start(port));

			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			Stopwatch clock = Stopwatch.StartNew();
			try
			{
				using (StandInPlayer player = StandInPlayer.Boot(dataFolder, "http://127.0.0.1:" + port))
				{
					Assert.False(GameManager.Instance.IsLoading);
				}
			}
			finally
			{
				Console.SetOut(console);
			}

			Assert.True(clock.Elapsed.TotalSeconds >= 3);
			Assert.Contains("\"Can't Connect\"", output.ToString());
			Assert.Contains("alert answered(\"Try Again\")", output.ToString());
		}
	}
}
