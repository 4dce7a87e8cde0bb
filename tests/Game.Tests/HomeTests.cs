using System;
using System.IO;
using UnityEngine;
using Xunit;
using UnityPlayer;
using pellaNo.GameSystems;

namespace Game.Tests
{
	/// <summary>
	/// The home as a user drives it in the player: furniture spots bought and placed for cash or
	/// K-Gems, the pet and its food bowl, the console's home check and the quest events of the home.
	/// </summary>
	public class HomeTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "home-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameHost.CleanUp(dataFolder);
		}

		static gtPlayerData Data { get { return GameManager.Instance.GetGtComponent<Player>().Data; } }

		static FurnitureManager Furniture { get { return GameManager.Instance.GetGtComponent<FurnitureManager>(); } }

		/// <summary>A new player, taken home.</summary>
		static StandInPlayer BootAtHome(string folder)
		{
			StandInPlayer player = StandInPlayer.Boot(folder);
			GameHost.GoHome(player);
			return player;
		}

		/// <summary>Taps a furniture spot, then the options (the n-th in the bar) in turn.</summary>
		static void Buy(StandInPlayer player, string node, params int[] options)
		{
			player.Type("tap FurnitureClickable@" + node + "_spot");
			foreach (int option in options)
			{
				Assert.StartsWith("tapped", player.Type("tap FurnitureOption#" + option));
			}
		}

		/// <summary>Taps the bar's first pet option and waits for its progress bar to fill.</summary>
		static void TapOption(StandInPlayer player)
		{
			Assert.StartsWith("tapped", player.Type("tap PetOption#1"));
			player.RunFrames(100);
		}

		[Fact]
		public void FurnitureBoughtForItsPriceStaysPlacedAfterARestartAndTooLittleCashIsRefused()
		{
			using (StandInPlayer player = BootAtHome(dataFolder))
			{
				int cash = Data.GetValue("cash");
				player.Type("tap FurnitureClickable@furniture_couch_spot");
				Assert.Contains("optionText: Velvet Couch", player.Type("look"));
				player.Type("tap FurnitureOption#1");
				Assert.Contains("cashText: 200", player.Type("look"));
				player.Type("tap FurnitureOption#1");
				Assert.Equal(cash - 200, Data.GetValue("cash"));
				Assert.Contains("[couch_basic]", player.Type("look"));

				// The dog costs more than is left: refused, nothing spent or placed.
				player.Type("addcash " + (100 - Data.GetValue("cash")));
				Buy(player, "furniture_pet", 1);
				Assert.Equal(100, Data.GetValue("cash"));
				Assert.False(Furniture.IsFurniturePurchased("pet_dog_01"));
				Assert.Contains("popups: NotEnoughPopup", player.Type("look"));
				player.Quit();
			}

			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.True(Furniture.IsFurniturePurchased("couch_basic"));
				string look = player.Type("look");
				Assert.Contains("[couch_basic]", look);
				Assert.DoesNotContain("[pet_dog_01]", look);

				// Owned pieces are placed again for free.
				Buy(player, "furniture_couch", 1);
				Assert.Contains("optionText: place", player.Type("look"));
			}
		}

		[Fact]
		public void GemPiecesAreBoughtOnlyAfterTheAlertIsConfirmed()
		{
			using (StandInPlayer player = BootAtHome(dataFolder))
			{
				int gems = Data.GetValue("gems");
				Buy(player, "furniture_couch", 2, 1);
				Assert.Contains("Are you sure you want to spend 5 K-Gems?", player.Type("look"));
				player.Type("tap Alert.HandleNegativeButtonPressed");
				Assert.Equal(gems, Data.GetValue("gems"));
				Assert.DoesNotContain("[couch_velvet]", player.Type("look"));

				Buy(player, "furniture_couch", 2, 1);
				player.Type("tap Alert.HandlePositiveButtonPressed");
				Assert.Equal(gems - 5, Data.GetValue("gems"));
				Assert.True(Furniture.IsFurniturePurchased("couch_velvet"));
				Assert.Contains("[couch_velvet]", player.Type("look"));

				// Previewing another piece and cancelling brings the placed one back.
				Buy(player, "furniture_couch", 1, 2);
				string look = player.Type("look");
				Assert.Contains("[couch_velvet]", look);
				Assert.DoesNotContain("[couch_basic]", look);
			}
		}

		[Fact]
		public void AFedPetIsHappyAndCantBeFedAgainUntilItsCooldownPasses()
		{
			using (StandInPlayer player = BootAtHome(dataFolder))
			{
				player.Type("addcash 1000");
				Buy(player, "furniture_pet", 1);
				Assert.Contains("FoodBowl@FoodBowl(Clone)", player.Type("look"));
				Assert.Equal("key: pet_dog_01_fed, value: 1", player.Type("vars pet_dog_01_fed"));
				Assert.Equal("key: first_dog_purchase, value: 1", player.Type("vars first_dog_purchase"));

				// A happy pet is offered play and cuddle, not food; play then cools down.
				player.Type("tap FoodBowl");
				string look = player.Type("look");
				Assert.Contains("optionText: play", look);
				Assert.DoesNotContain("optionText: feed", look);
				TapOption(player);
				player.Type("tap FoodBowl");
				look = player.Type("look");
				Assert.DoesNotContain("optionText: play", look);
				Assert.Contains("optionText: cuddle", look);

				// Past the feed cooldown the pet is sad and only food is offered.
				player.Type("timeskip 300");
				Assert.Equal("key: pet_dog_01_fed, value: 0", player.Type("vars pet_dog_01_fed"));
				player.Type("tap FoodBowl");
				look = player.Type("look");
				Assert.Contains("optionText: feed", look);
				Assert.DoesNotContain("optionText: cuddle", look);
				TapOption(player);
				Assert.Equal("key: pet_dog_01_fed, value: 1", player.Type("vars pet_dog_01_fed"));
				player.Type("tap FoodBowl");
				Assert.DoesNotContain("optionText: feed", player.Type("look"));
			}
		}

		[Fact]
		public void HomeAnswersWhetherThePlayerOwnsTheHomeAndQuestEventsReachThePetAndTheHome()
		{
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.Equal("False", player.Type("home"));
				player.Type("setv owns_loft 1");
				player.Type("loc loft_small");
				Assert.Equal("True", player.Type("home"));

				player.Type("timeskip 300");
				player.Type("queste feed_pet pet_dog_01");
				Assert.Equal("key: pet_dog_01_fed, value: 1", player.Type("vars pet_dog_01_fed"));
				player.Type("queste log_home_purchased loft_small 5000 cash");
				Assert.Equal("key: first_home_purchase, value: 1", player.Type("vars first_home_purchase"));

				// An NPC's home (an entrance's target) is picked by fame, and the visit names the NPC.
				HomeManager homes = GameManager.Instance.GetGtComponent<HomeManager>();
				string homeId = homes.GetHomeLocationId(true, 10);
				Assert.True(homes.SceneIsNPCHome(homeId));
				pellaNo.Manager.gtSceneManager scenes = GameManager.Instance.GetGtComponent<pellaNo.Manager.gtSceneManager>();
				homes.GoToNpcHomeScene(new NPC { UniqueId = "rival", FirstName = "Riley" }, scenes.GetLocationDataFromLocationId(homeId));
				player.Type("home");
				Assert.Equal(homeId, Application.loadedLevelName);
				Assert.Equal("rival", GameManager.Instance.GetGtComponent<VariableTable>().GetString("npc_home"));
			}
		}
	}
}
