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
	/// markers, their entrances (costs, locks, air travel) and the saved location.
	/// </summary>
	public class LocationTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "location-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			FrameDriver.Reset();
			if (Directory.Exists(dataFolder))
			{
				Directory.Delete(dataFolder, true);
			}
		}

		static gtPlayerData Data { get { return GameManager.Instance.GetGtComponent<Player>().Data; } }

		/// <summary>Taps the navigation button on the marker, then its entrance to the location.</summary>
		static void TapEntrance(StandInPlayer player, string markerName, string targetLocation)
		{
			NavigationButton button = UnityEngine.Object.FindObjectsOfType<NavigationButton>().Single(b => b.markerName == markerName);
			if (!button.IsShowingOptions)
			{
				button.OnNavButtonClicked();
			}
			player.RunFrames(2);
			EntranceUIObject entrance = UnityEngine.Object.FindObjectsOfType<EntranceUIObject>()
				.Single(e => e.LocationData != null ? e.LocationData.UniqueId == targetLocation : e.optionText.text == targetLocation);
			entrance.ClickOption();
			player.Type("");
		}

		[Fact]
		public void AnEntranceTakesThePlayerThereForItsCostAndTheNextStartBeginsThere()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.Contains("resort_town", player.Type("loclist"));
				TapEntrance(player, "nav_door_marker", "downtown");
				Assert.Equal("downtown", Application.loadedLevelName);

				// Each marker with entrances got its button; the scene's other markers are there too.
				string[] buttons = UnityEngine.Object.FindObjectsOfType<NavigationButton>().Select(b => b.markerName).OrderBy(n => n).ToArray();
				Assert.Equal(new[] { "nav_airport_marker", "nav_home_marker", "nav_street_marker" }, buttons);
				Assert.Equal(3, GameManager.Instance.GetGtComponent<SceneManager>().NavigationButtonsInScene.Count);
				Assert.NotNull(gtLocation.CurrentLocation.mainScene.FindMarkerByName("task_0_marker"));
				Assert.Equal("fountain_marker", GameObject.Find("fountain_anim_1").transform.parent.name); // scene_anims.csv

				int cash = Data.GetValue("cash");
				int energy = Data.GetValue("energy");
				TapEntrance(player, "nav_street_marker", "npc_office");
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
				player.Type("loc downtown");
				int gems = Data.GetValue("gems");

				TapEntrance(player, "nav_home_marker", "loft_small");
				Assert.Equal("downtown", Application.loadedLevelName);
				TapEntrance(player, "nav_home_marker", "loft_large");
				Assert.Equal("downtown", Application.loadedLevelName);
				TapEntrance(player, "nav_street_marker", "beach_house");
				Assert.Equal("downtown", Application.loadedLevelName);
				Assert.Equal(gems, Data.GetValue("gems"));

				Assert.Equal("Locks have been disabled.", player.Type("locktoggle"));
				TapEntrance(player, "nav_home_marker", "loft_small");
				Assert.Equal("loft_small", Application.loadedLevelName);
			}
		}

		[Fact]
		public void AirTravelShowsTheFlightAndChargesOnArrival()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				player.Type("loc downtown");
				int cash = Data.GetValue("cash");

				TapEntrance(player, "nav_airport_marker", "resort_town");
				Assert.Equal("AirTravel", Application.loadedLevelName);
				Assert.False(pellaNo.Manager.gtUIManager.AllowTouches);
				Assert.Equal(cash, Data.GetValue("cash"));

				UnityEngine.Object.FindObjectOfType<AirTravel>().FinishedAnimation();
				player.Type("");
				Assert.Equal("resort_town", Application.loadedLevelName);
				Assert.True(pellaNo.Manager.gtUIManager.AllowTouches);
				Assert.Equal(cash - 200, Data.GetValue("cash"));
			}
		}
	}
}
