using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using UnityPlayer;
using pellaNo.GameSystems;
using pellaNo.Objects;

namespace Game.Tests
{
	/// <summary>
	/// Locations (jobs.md J5, J6): the navigation buttons the scene manager places on a location's
	/// markers, their entrances (costs, locks, NPC homes, air travel), tapped as the player taps
	/// them, and the saved location.
	/// </summary>
	public class LocationTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "location-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameHost.CleanUp(dataFolder);
		}

		static gtPlayerData Data { get { return GameManager.Instance.GetGtComponent<Player>().Data; } }

		/// <summary>
		/// Goes to the location (a new player's first quest has sent them to PlayerSelect), then
		/// presses the back key until no screen is open (a running event opens its promo screen by
		/// itself on arrival).
		/// </summary>
		static void GoTo(StandInPlayer player, string location)
		{
			player.Type("loc " + location);
			player.RunFrames(30);
			for (int i = 0; i < 5 && GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen != null; i++)
			{
				player.Type("back");
			}
		}

		/// <summary>Taps the navigation button on the marker (opening its list), then the entrance.</summary>
		static string TapEntrance(StandInPlayer player, string markerName, string entranceId)
		{
			Assert.StartsWith("tapped", player.Type("tap NavigationButton@" + markerName + ".OnNavButtonClicked"));
			string shown = player.Type("look");
			Assert.StartsWith("tapped", player.Type("tap EntranceUIObject@" + entranceId + ".ClickOption"));
			return shown;
		}

		[Fact]
		public void AnEntranceTakesThePlayerThereForItsCostAndTheNextStartBeginsThere()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				player.Type("tap PlayerSelectUI.OnDoneClicked");
				GoTo(player, "home_apartment");
				Assert.Contains("resort_town", player.Type("loclist"));
				// The path tree from the current location: the other city is two hops away.
				gtLocationData resort = GameManager.Instance.GetGtComponent<SceneManager>().GetLocationDataFromLocationId("resort_town");
				Assert.Equal(2, resort.distance);
				Assert.Equal("downtown", resort.parent);

				Assert.Contains("optionText: Downtown", TapEntrance(player, "nav_door_marker", "home_to_downtown"));
				Assert.Equal("downtown", Application.loadedLevelName);

				// Each marker with entrances got its button; the scene's other markers are there too.
				string[] buttons = UnityEngine.Object.FindObjectsOfType<NavigationButton>().Select(b => b.markerName).OrderBy(n => n).ToArray();
				Assert.Equal(new[] { "nav_airport_marker", "nav_home_marker", "nav_street_marker" }, buttons);
				Assert.Equal(3, GameManager.Instance.GetGtComponent<SceneManager>().NavigationButtonsInScene.Count);
				Assert.NotNull(gtLocation.CurrentLocation.mainScene.FindMarkerByName("task_0_marker"));
				Assert.Equal("fountain_marker", GameObject.Find("fountain_anim_1").transform.parent.name); // scene_anims.csv

				// The scene's camera pans to a marker (as to a goal's navigation button), then calls back.
				SceneCamera camera = Camera.main.GetComponent<SceneCamera>();
				gtMarker airport = gtLocation.CurrentLocation.mainScene.FindMarkerByName("nav_airport_marker");
				bool panned = false;
				camera.PanCameraTo(camera.GetParallaxedMarkerPosition(airport, gtLocation.CurrentLocation.mainScene, airport.transform), 0.5f, () => panned = true);
				player.RunFrames(60);
				Assert.True(panned);
				Assert.Equal(600f, camera.transform.position.x);

				int cash = Data.GetValue("cash");
				int energy = Data.GetValue("energy");
				string shown = TapEntrance(player, "nav_street_marker", "downtown_to_office");
				Assert.Contains("downtown_to_office/cashCost/amount: 50", shown);
				Assert.Contains("downtown_to_office/energyCost/amount: 2", shown);
				Assert.Equal("npc_office", Application.loadedLevelName);
				Assert.Equal(cash - 50, Data.GetValue("cash"));
				Assert.Equal(energy - 2, Data.GetValue("energy"));
				player.Quit();
			}

			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.Equal("npc_office", Application.loadedLevelName);
			}
		}

		[Fact]
		public void LockedAndUnaffordableEntrancesKeepThePlayerWhereHeIs()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GoTo(player, "downtown");
				int gems = Data.GetValue("gems");

				// Locked by its variable, then by the player's level: both show "Locked!".
				Assert.Contains("downtown_to_loft_large/levelText: LVL3", TapEntrance(player, "nav_home_marker", "downtown_to_loft_small"));
				Assert.Contains("title: Locked!", player.Type("look"));
				player.Type("tap EntranceUIObject@downtown_to_loft_large.ClickOption");
				// The second waits behind the first.
				Assert.Single(UnityEngine.Object.FindObjectsOfType<SimplePopup>());
				player.Type("tap SimplePopup.HandleButtonPressed");
				Assert.Contains("title: Locked!", player.Type("look"));
				player.Type("tap SimplePopup.HandleButtonPressed");
				Assert.Equal("downtown", Application.loadedLevelName);

				TapEntrance(player, "nav_street_marker", "downtown_to_beach");
				Assert.Contains("NotEnoughPopup", player.Type("look"));
				Assert.Equal("downtown", Application.loadedLevelName);
				Assert.Equal(gems, Data.GetValue("gems"));

				Assert.Equal("Locks have been disabled.", player.Type("locktoggle"));
				player.Type("tap EntranceUIObject@downtown_to_loft_small.ClickOption");
				Assert.Equal("loft_small", Application.loadedLevelName);
			}
		}

		[Fact]
		public void AContactsHomeIsAnEntranceAndLongListsArePaged()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GoTo(player, "downtown");
				GameManager.Instance.GetGtComponent<NPCManager>().AddNPCtoContacts(new NPC { UniqueId = "ana", FirstName = "Ana", HomeLocationId = "npc_apartment" });

				player.Type("tap NavigationButton@nav_street_marker.OnNavButtonClicked");
				string shown = player.Type("look");
				Assert.Contains("optionText: Ana's place", shown);
				Assert.DoesNotContain("optionText: Store", shown);
				player.Type("tap EntranceMoreOption.MoreButtonClicked");
				shown = player.Type("look");
				Assert.Contains("optionText: Store", shown);
				Assert.DoesNotContain("optionText: Office", shown);
				player.Type("tap EntranceMoreOption.BackButtonClicked");

				player.Type("tap EntranceUIObject@downtown_to_npc_home_ana.ClickOption");
				Assert.Equal("npc_apartment", Application.loadedLevelName);
				Assert.Equal("ana", GameManager.Instance.GetGtComponent<VariableTable>().GetString("npc_home"));
			}
		}

		[Fact]
		public void AirTravelShowsTheFlightAndChargesOnArrival()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GoTo(player, "downtown");
				int cash = Data.GetValue("cash");
				player.Type("setv show_top_hud 1");

				TapEntrance(player, "nav_airport_marker", "downtown_flight");
				string shown = player.Type("look");
				Assert.Contains("destinationText: Resort Town", shown);
				Assert.Contains("originText: Downtown", shown);
				Assert.False(pellaNo.Manager.gtUIManager.AllowTouches);
				Assert.Equal(cash, Data.GetValue("cash"));
				// A tap on the top bar mid-flight reaches nothing.
				Assert.StartsWith("Touches are off", player.Type("tap TopHUD.OpenGemsIAPScreen"));
				Assert.Contains("screen: none", player.Type("look"));

				// The flight animation's end.
				player.Type("tap AirTravel.FinishedAnimation");
				Assert.Equal("resort_town", Application.loadedLevelName);
				Assert.True(pellaNo.Manager.gtUIManager.AllowTouches);
				Assert.Equal(cash - 200, Data.GetValue("cash"));
			}
		}
	}
}
