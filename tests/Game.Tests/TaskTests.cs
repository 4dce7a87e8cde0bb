using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using UnityPlayer;
using pellaNo.GameSystems;

namespace Game.Tests
{
	/// <summary>
	/// Scene tasks (tasks.json, started with the location's task category) tapped in the player, and
	/// the reward drops they leave.
	/// </summary>
	public class TaskTests : IDisposable
	{
		/// <summary>
		/// A unique folder for each test instance, removed in Dispose.
		/// </summary>
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "task-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameHost.CleanUp(dataFolder);
		}

		/// <summary>
		/// Reads from Player.Data on every call, so values taken before and after a tap compare the
		/// same running session.
		/// </summary>
		static int Value(string name)
		{
			return GameManager.Instance.GetGtComponent<Player>().Data.GetValue(name);
		}

		/// <summary>Taps the option card showing text (look's n-th TaskOptionUIObject).</summary>
		static string TapOption(StandInPlayer player, string text)
		{
			// The array index becomes the 1-based "#n" that tap expects: a card at index 2 is
			// tapped as "#3". A missing card gives -1 + 1 = 0, which fails the assert and names
			// the text.
			TaskOptionUIObject[] cards = UnityEngine.Object.FindObjectsOfType<TaskOptionUIObject>();
			int n = Array.FindIndex(cards, card => card.OptionData.Text == text) + 1;
			Assert.True(n > 0, "no card " + text);
			return player.Type("tap TaskOptionUIObject#" + n + ".ClickOption");
		}

		/// <summary>Taps every pickup on screen.</summary>
		static void CollectDrops(StandInPlayer player)
		{
			// Each pass taps the first pickup and searches again, until none remain.
			while (UnityEngine.Object.FindObjectsOfType<RewardObject>().Length > 0)
			{
				player.Type("tap RewardObject#1");
			}
		}

		[Fact]
		public void ATappedOptionSpendsProgressesAndItsDropsReachThePlayer()
		{
			// Reset is called before every Boot, including the second boot of the restart test.
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				Assert.Contains("TaskUIObject@search_closet", player.Type("look"));
				player.Type("tap TaskUIObject@search_closet.OpenTaskOptions");
				string look = player.Type("look");
				Assert.Contains("optionText: Search the closet", look);
				Assert.Contains("cashCost/amount: 10", look);

				int energy = Value("energy"), cash = Value("cash"), xp = Value("xp");
				TapOption(player, "Search the closet");
				// The first of two clicks costs 1 energy and only records progress 1/2. Nothing
				// drops yet.
				Assert.Equal(energy - 1, Value("energy"));
				Assert.Contains("Search the closet: 1/2 clicks", player.Type("ptasks"));
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<RewardObject>());

				// Complete: cash and xp drop, and the task's hunt starts.
				TapOption(player, "Search the closet");
				look = player.Type("look");
				Assert.Contains("[cash_", look);
				Assert.Contains("gtButton@lipstick", look);
				// Completing the task only spawns drops, so cash is unchanged until they are
				// tapped. Tapping them then adds 20 cash and 5 xp.
				Assert.Equal(cash, Value("cash"));
				CollectDrops(player);
				Assert.Equal(cash + 20, Value("cash"));
				Assert.Equal(xp + 5, Value("xp"));

				// A first-time cost, and a variable change.
				cash = Value("cash");
				TapOption(player, "Tidy the shelves");
				// Tidy the shelves takes the 10 cash shown as cashCost/amount when the options
				// opened, and sets closet_tidy to 1.
				Assert.Equal(cash - 10, Value("cash"));
				Assert.Equal("key: closet_tidy, value: 1", player.Type("vars closet_tidy"));
			}
		}

		[Fact]
		public void AnUnaffordableOptionSpendsNothingAndACooldownHidesTheTaskUntilOver()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				player.Type("loc downtown");
				player.Type("tap TaskUIObject@street_show.OpenTaskOptions");
				int gems = Value("gems");
				// An option the player can't afford opens NotEnoughPopup. It keeps the gems and
				// leaves progress at 0/1.
				TapOption(player, "Hire a stage");
				Assert.Contains("popups: NotEnoughPopup", player.Type("look"));
				Assert.Equal(gems, Value("gems"));
				Assert.Contains("Hire a stage: 0/1 clicks", player.Type("ptasks"));
				player.Type("back");

				player.Type("tap TaskUIObject@search_street.OpenTaskOptions");
				TapOption(player, "Look around");
				Assert.DoesNotContain("TaskUIObject@search_street", player.Type("look"));
				// After its one click, the task hides while its cooldown runs. It is still hidden
				// after 200 seconds and shown again after 301, so the cooldown ends in between,
				// and the click count is back at 0/1.
				Assert.Contains("Look around: 1/1 clicks, cooldown ", player.Type("ptasks"));
				GameHost.PassTime(player, 200);
				Assert.DoesNotContain("TaskUIObject@search_street", player.Type("look"));
				GameHost.PassTime(player, 101);
				Assert.Contains("TaskUIObject@search_street", player.Type("look"));
				Assert.Contains("Look around: 0/1 clicks", player.Type("ptasks"));
			}
		}

		[Fact]
		public void AChildChainAndItsProgressSurviveARestart()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				player.Type("tap TaskUIObject@read_script.OpenTaskOptions");
				TapOption(player, "Read a script");
				player.Type("tap TaskUIObject@rehearse_scene.OpenTaskOptions");
				TapOption(player, "Rehearse the scene");
				string tasks = player.Type("ptasks");
				// While the child rehearse_scene is in progress at 1/2, its parent read_script is
				// hidden. Quit saves this for the second boot.
				Assert.Contains("read_script (home_tasks, task_1_marker): hidden", tasks);
				Assert.Contains("Rehearse the scene: 1/2 clicks", tasks);
				player.Quit();
			}

			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				// The child and its 1/2 progress survive the restart, so one more click finishes
				// the chain.
				Assert.Contains("rehearse_scene (home_tasks, task_1_marker, child of read_script): shown", player.Type("ptasks"));
				player.Type("tap TaskUIObject@rehearse_scene.OpenTaskOptions");
				TapOption(player, "Rehearse the scene");

				// The chain is over: the parent is back, the variable changed.
				string tasks = player.Type("ptasks");
				Assert.DoesNotContain("rehearse_scene", tasks);
				Assert.Contains("read_script (home_tasks, task_1_marker): shown", tasks);
				Assert.Equal("key: rehearsed, value: 1", player.Type("vars rehearsed"));
			}
		}

		[Fact]
		public void TheRewardCommandDropsPickups()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				int cash = Value("cash");
				// The command reports 5 reward objects but spawns a single pickup, which pays 5
				// cash when tapped.
				Assert.Equal("Spawning 5 reward objects of type cash", player.Type("reward cash 5"));
				Assert.Single(UnityEngine.Object.FindObjectsOfType<RewardObject>());
				player.Type("tap RewardObject");
				Assert.Equal(cash + 5, Value("cash"));

				// Few gems drop one pickup each; an unknown type drops nothing.
				player.Type("reward gems 3");
				// Three gems spawn three pickups, one each. An unknown reward type spawns none.
				Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<RewardObject>().Length);
				CollectDrops(player);
				player.Type("reward nosuchreward 2");
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<RewardObject>());

				Assert.Equal("Task options will close when an option is completed", player.Type("ttoc"));
			}
		}
	}
}
