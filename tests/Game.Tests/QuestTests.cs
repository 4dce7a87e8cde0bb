using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using UnityPlayer;
using pellaNo.Manager;

namespace Game.Tests
{
	/// <summary>
	/// Quests, goals, chat-script events, chats and mastery, through the game booted as the player
	/// boots it.
	/// </summary>
	public class QuestTests : IDisposable
	{
		/// <summary>
		/// A new GUID per instance, and xUnit makes a new instance for each test, so no test sees
		/// another test's save.
		/// </summary>
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "quest-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			// Removes the folder after each test, along with any save a Quit wrote into it.
			GameHost.CleanUp(dataFolder);
		}

		/// <summary>
		/// Boots a new player.
		/// </summary>
		StandInPlayer Boot()
		{
			FrameDriver.Reset();
			// Points the game's persistent data at this test's empty folder before the boot, so
			// the game starts as a new player and lands in PlayerSelect.
			Application.persistentDataPath = dataFolder;
			// A popup left open when an earlier game in this process ended leaves the popups' static
			// "a popup is open" flag set; a device starts each game in a new process.
			typeof(Popup).GetField("popupIsActive", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			// The restart in the first test calls StandInPlayer.Boot directly instead, so it keeps
			// the save and skips these resets.
			return StandInPlayer.Boot(dataFolder);
		}

		/// <summary>
		/// Looked up on each use, so after a restart it gives the newly booted game's quest
		/// manager, not the old one.
		/// </summary>
		static QuestManager Quests
		{
			get { return GameManager.Instance.GetGtComponent<QuestManager>(); }
		}

		/// <summary>
		/// The back key until no screen is open (a running event opens its promo screen by itself
		/// once the player arrives).
		/// </summary>
		static void CloseScreens(StandInPlayer player)
		{
			// Arrival runs for 30 frames first so a promo screen that opens by itself is already
			// up; the five-back cap keeps a screen that keeps reopening from looping forever.
			player.RunFrames(30);
			for (int i = 0; i < 5 && GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen != null; i++)
			{
				player.Type("back");
			}
		}

		/// <summary>
		/// Skips active entries with no linked quest; gives null when no active quest has that
		/// name, which the tests use to check that a quest has ended.
		/// </summary>
		static ActiveQuest FindActive(string questName)
		{
			return Quests.Data.GetActiveQuests().Find(q => q.linkedQuest != null && q.linkedQuest.questName == questName);
		}

		[Fact]
		public void ANewPlayersFirstQuestSendsThemToPlayerSelectAndArrivingHomeCompletesItsGoal()
		{
			using (StandInPlayer player = Boot())
			{
				Assert.Equal("PlayerSelect", Application.loadedLevelName);
				// The first quest is active at once and is also the current one.
				ActiveQuest quest = FindActive("Create Your Star");
				Assert.NotNull(quest);
				Assert.Same(quest, Quests.CurrentQuest);
				Assert.Contains("GoalNotification(Clone)/goalText: Choose your look and head home", player.Type("look"));
				Assert.Contains("Create Your Star", player.Type("listquests location"));
				// listquests filters by goal category; a category no goal has gives this message,
				// not an empty list.
				Assert.Equal("No quests contain a goal of type nosuchgoal", player.Type("listquests nosuchgoal"));

				player.Type("loc downtown");
				// Going downtown is not the goal's location, so the goal stays Incomplete.
				Assert.Equal(GoalStatus.Incomplete, quest.activeGoals[0].currentStatus);
				// The way to the goal's location is marked on the navigation button that leads there.
				NavigationButton hint = Array.Find(UnityEngine.Object.FindObjectsOfType<NavigationButton>(), b => b.ClosestNode);
				Assert.Equal("nav_home_marker", hint.markerName);

				player.Type("loc PlayerSelect");
				// Done in PlayerSelect takes the player home, which is what completes the location
				// goal.
				player.Type("tap PlayerSelectUI.OnDoneClicked");
				Assert.Equal(GoalStatus.Complete, quest.activeGoals[0].currentStatus);
				Assert.True(quest.goalsComplete);
				Assert.Contains("message: You've completed Create Your Star.\n", player.Type("look"));
				// Quitting with the completion popup still open saves the quest as complete but
				// uncollected.
				player.Quit();
			}

			// The running quest, its goal state and its link to the quest data survive a restart, and
			// its popup shows again as it was not collected.
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				ActiveQuest quest = FindActive("Create Your Star");
				Assert.NotNull(quest);
				Assert.True(quest.goalsComplete);
				Assert.Equal(GoalStatus.Complete, quest.activeGoals[0].currentStatus);
				// After the reload the goal is linked to its quest data again, so its category
				// reads back as location.
				Assert.Equal("location", quest.activeGoals[0].linkedGoal.goalCategory);
				Assert.Contains("You've completed Create Your Star.", player.Type("look"));

				// Collected, it ends; its variable changes and events start the next quest and show
				// the HUDs, whose goals button is unlocked.
				player.RunFrames(30);
				// Collecting ends the quest; its variable change sets tutorial_step to 1 and
				// starts Explore the City as the current quest.
				player.Type("tap GoalCompletePopup.HandleButtonPressed");
				Assert.Null(FindActive("Create Your Star"));
				Assert.Equal("key: tutorial_step, value: 1", player.Type("vars tutorial_step"));
				ActiveQuest next = FindActive("Explore the City");
				Assert.Same(next, Quests.CurrentQuest);
				string screen = player.Type("look");
				Assert.Contains("popups: none", screen);
				Assert.Contains("goalText: Go Downtown", screen);
				Assert.Contains("[SwipeGuide(Clone)]", screen);
				Assert.Contains("[TopHUD]", screen);
				CloseScreens(player);
				player.Type("tap goalsButton");
				Assert.Contains("QuestName: Explore the City", player.Type("look"));
				// Only the new quest is active: the finished one is gone from the list.
				Assert.Single(Quests.Data.GetActiveQuests());
				CloseScreens(player);

				// The next one, done by play, pays its rewards once when collected and starts the next.
				player.Type("loc downtown");
				player.RunFrames(30);
				// The goal popup lists +50 cash; the cash drop is tapped by name and the rest by
				// CollectDrops, so cash rises by exactly 50 and xp by 10.
				Assert.Contains("cash/amount: +50", player.Type("look"));
				int cash = Value("cash"), xp = Value("xp");
				player.Type("tap GoalCompletePopup.HandleButtonPressed");
				RewardObject cashDrop = Array.Find(UnityEngine.Object.FindObjectsOfType<RewardObject>(), r => r.name.StartsWith("cash"));
				player.Type("tap RewardObject@" + cashDrop.name);
				Assert.Equal(cash + 50, Value("cash"));
				CollectDrops(player);
				Assert.Equal(xp + 10, Value("xp"));
				// Collecting again after the popup leaves no new drops, so the rewards are paid
				// only once, and the quest after it becomes current.
				Quests.Data.CollectQuest(next.questIdentifier);
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<RewardObject>());
				Assert.Null(FindActive("Explore the City"));
				Assert.Equal("Dress to Impress", Quests.CurrentQuest.linkedQuest.questName);
			}
		}

		static int Value(string name)
		{
			return GameManager.Instance.GetGtComponent<Player>().Data.GetValue(name);
		}

		/// <summary>Taps every reward pickup on screen.</summary>
		static void CollectDrops(StandInPlayer player)
		{
			// Ends only when no RewardObject is left in the scene; each tap on the first pickup is
			// expected to remove it.
			while (UnityEngine.Object.FindObjectsOfType<RewardObject>().Length > 0)
			{
				player.Type("tap RewardObject#1");
			}
		}

		[Fact]
		public void UlqUnlocksAQuestWhichStartsAtItsLocationAndCompletegoalCompletesIt()
		{
			using (StandInPlayer player = Boot())
			{
				// An unknown quest file is answered with an error line and nothing is unlocked.
				Assert.StartsWith("File with name \"nosuch\" does not exist", player.Type("ulq nosuch"));

				// Unlocking tutorial_shop sets tutorial_step to 2 and loads downtown, the quest's
				// location, where it starts.
				string answer = player.Type("ulq tutorial_shop");
				Assert.Contains("Setting \"tutorial_step\" to 2", answer);
				Assert.Equal("downtown", Application.loadedLevelName);
				ActiveQuest shop = FindActive("Dress to Impress");
				Assert.NotNull(shop);

				// The oldest quest not yet done is the first one; the next call completes the shop quest.
				player.Type("completegoal");
				// completegoal acts on the oldest unfinished quest: the first call completes
				// Create Your Star, and only the second call completes the shop quest.
				Assert.True(FindActive("Create Your Star").goalsComplete);
				Assert.False(shop.goalsComplete);
				player.Type("completegoal");
				Assert.True(shop.goalsComplete);
				Assert.Equal(GoalStatus.Complete, shop.activeGoals[0].currentStatus);
			}
		}

		[Fact]
		public void FinishingATaskCompletesTheLastTutorialQuestWhichEndsTheTutorial()
		{
			using (StandInPlayer player = Boot())
			{
				// With tutorial_step at 3, arriving downtown starts Get to Work, whose only
				// checked goal is a task.
				player.Type("setv tutorial_step 3");
				player.Type("loc downtown");
				CloseScreens(player);
				ActiveQuest work = FindActive("Get to Work");
				Assert.Equal("task", work.activeGoals[0].linkedGoal.goalCategory);

				player.Type("tap TaskUIObject@search_street.OpenTaskOptions");
				player.Type("tap TaskOptionUIObject#1.ClickOption");
				// Picking the task's first option completes the goal, but the tutorial ends only
				// once its popup is collected.
				Assert.True(work.goalsComplete);
				Assert.False(GameManager.Instance.IsTutorialDone);
				player.RunFrames(30);
				player.Type("tap GoalCompletePopup.HandleButtonPressed");
				Assert.True(GameManager.Instance.IsTutorialDone);
			}
		}

		[Fact]
		public void ATimedQuestFailsWhenItsTimeIsUp()
		{
			using (StandInPlayer player = Boot())
			{
				// Built in code with a fail time of 600 seconds and one location goal.
				QuestData timed = new QuestData { questName = "Beat the Clock", failTime = 600 };
				timed.questGoals.Add(new QuestGoalData { goalName = "Go to the office", goalCategory = "location", goalLocation = "npc_office" });
				Quests.Data.AddQuest(timed);
				Quests.Data.StartQuest("Beat the Clock", string.Empty);
				// An unknown quest name starts nothing, so the count stays at two: Create Your
				// Star and Beat the Clock.
				Quests.Data.StartQuest("No Such Quest", string.Empty);
				Assert.Equal(2, Quests.Data.GetActiveQuests().Count);
				Assert.Equal("Beat the Clock", Quests.CurrentQuest.linkedQuest.questName);

				// At 300 seconds the quest is still running; at 601 in total, past its 600, it
				// fails, leaves the active list and Create Your Star is current again.
				GameHost.PassTime(player, 300);
				Assert.NotNull(FindActive("Beat the Clock"));
				GameHost.PassTime(player, 301);
				Assert.Null(FindActive("Beat the Clock"));
				Assert.Equal("Create Your Star", Quests.CurrentQuest.linkedQuest.questName);
			}
		}

		[Fact]
		public void TheQuestScreenListsTheActiveQuestsAndTheirGoals()
		{
			using (StandInPlayer player = Boot())
			{
				// Both variables are set before the goals button is tapped; with them the button
				// opens the Quest screen listing both active quests.
				player.Type("setv show_bot_hud 1");
				player.Type("setv quest_menu 1");
				player.Type("ulq tutorial_shop");
				CloseScreens(player);
				player.Type("tap goalsButton");
				string screen = player.Type("look");
				Assert.Contains("screen: Quest", screen);
				Assert.Contains("QuestName: Create Your Star", screen);
				Assert.Contains("GoalName: Choose your look and head home", screen);
				Assert.Contains("QuestName: Dress to Impress", screen);
				Assert.Contains("GoalName: Buy something new to wear", screen);
				Assert.Contains("ProgressText: 0/1", screen);

				player.Type("tap QuestScreenUI.OnAchievementsButton");
				string achievements = player.Type("look");
				Assert.Contains("AchievementName: Modeling", achievements);
				Assert.Contains("AchievementDescription: Finish 2 modeling jobs", achievements);
			}
		}

		[Fact]
		public void QuesteRunsAChatScriptEventAndChecksItsParameters()
		{
			using (StandInPlayer player = Boot())
			{
				// With no event name the command answers with its usage line.
				Assert.Equal("Usage: queste <event name> <event parameters...>", player.Type("queste"));

				// load_scene without its location is refused; with it, the scene changes.
				player.Type("queste load_scene");
				// load_scene without a location is refused, so the scene stays PlayerSelect.
				Assert.Equal("PlayerSelect", Application.loadedLevelName);
				Assert.Equal("Attempted to trigger quest event load_scene", player.Type("queste load_scene downtown"));
				Assert.Equal("downtown", Application.loadedLevelName);
				// The event keeps its destination in load_scene_dest as well as changing the
				// scene.
				Assert.Equal("downtown", GameManager.Instance.GetGtComponent<VariableTable>().GetString("load_scene_dest"));

				// The swipe hint shows until the player touches it.
				player.Type("queste swipe_prompt_left");
				Assert.Contains("[SwipeGuide(Clone)]", player.Type("look"));
				player.Type("tap SwipeGuide");
				Assert.DoesNotContain("SwipeGuide", player.Type("look"));
			}
		}

		[Fact]
		public void AChatAtItsLocationSpendsItsOptionCostsAndChangesTheVariables()
		{
			using (StandInPlayer player = Boot())
			{
				gtChatDataManager chats = gtChatDataManager.Instance;
				// No chat is offered at the marker until tutorial_step reaches 2; then Perry's
				// start node appears with two options.
				Assert.Null(chats.GetChatNodeForEntity("downtown", string.Empty, "_chat0_marker", 0));

				player.Type("setv tutorial_step 2");
				ChatNodeData start = chats.GetChatNodeForEntity("downtown", string.Empty, "_chat0_marker", 0);
				Assert.Equal("perry_young", start.entityName);
				Assert.Equal(2, start.options.Count);

				// The chat handed out is a copy: changing it leaves the chat data as it was.
				start.text[0] = "changed";
				Assert.NotEqual("changed", chats.GetChatTree("tutorial_shop").nodes[0].text[0]);

				ChatNodeData next;
				// Selecting returns true and gives the following node through the out value; its
				// second option costs cash.
				Assert.True(chats.ChatOptionSelected(start.options[1], out next));
				ChatOptionData coffee = next.options[1];
				Assert.Equal("cash", coffee.costs[0].costName);

				Player playerComponent = GameManager.Instance.GetGtComponent<Player>();
				player.Type("makepoor");
				// With too little cash the selection fails and nothing changes: met_perry stays 0.
				Assert.False(chats.ChatOptionSelected(coffee, out next));
				Assert.Equal("key: met_perry, value: 0", player.Type("vars met_perry"));

				player.Type("addcash 25");
				int cash = playerComponent.Data.GetValue("cash");
				// After addcash 25 the 10-cash cost is taken exactly once, a null next node ends
				// the chat, both variables become 1, and the marker offers no chat any more.
				Assert.True(chats.ChatOptionSelected(coffee, out next));
				Assert.Null(next);
				Assert.Equal(cash - 10, playerComponent.Data.GetValue("cash"));
				Assert.Equal("key: met_perry, value: 1", player.Type("vars met_perry"));
				Assert.Equal("key: perry_coffee, value: 1", player.Type("vars perry_coffee"));
				Assert.Null(chats.GetChatNodeForEntity("downtown", string.Empty, "_chat0_marker", 0));
			}
		}

		[Fact]
		public void PerrysChatGreetsThePlayerByName()
		{
			using (StandInPlayer player = Boot())
			{
				player.Type("tap AvatarSelecter.SetSex girl");
				player.Type("tap PlayerSelectUI.OnDoneClicked");
				player.Type("setv tutorial_step 2");
				player.Type("loc downtown");
				CloseScreens(player);
				player.Type("tap ChatWindow@perry_young_chat");
				// Read after the chat opens; the greeting carries whatever name the player commit
				// stored.
				string name = GameManager.Instance.GetGtComponent<VariableTable>().GetString("player_name");
				Assert.Contains("chatText: Hi " + name + ", I'm Perry", player.Type("look"));
			}
		}

		[Fact]
		public void CompletingTheFirstOfTwoGoalsShowsTheGoalCompleteBanner()
		{
			using (StandInPlayer player = Boot())
			{
				// The tutorial's way: home, then downtown, where collecting "Explore the City" starts it;
				// Perry is there on that first arrival.
				player.Type("loc home_apartment");
				player.RunFrames(30);
				// Collecting the home arrival popup, then the downtown one, moves tutorial_step to
				// 2 and starts the shop quest with Perry present.
				player.Type("tap GoalCompletePopup.HandleButtonPressed");
				player.Type("loc downtown");
				player.RunFrames(30);
				player.Type("tap GoalCompletePopup.HandleButtonPressed");
				Assert.Equal("key: tutorial_step, value: 2", player.Type("vars tutorial_step"));
				ActiveQuest shop = FindActive("Dress to Impress");
				player.Type("tap ChatWindow@perry_young_chat");
				player.Type("tap gtButton@OptionButton#1");
				// The first chat option completes only the quest's first goal; another goal
				// remains, so the quest is not done, and a goal_complete banner is queued.
				Assert.Equal(GoalStatus.Complete, shop.activeGoals[0].currentStatus);
				Assert.False(shop.goalsComplete);
				Assert.True(GameManager.Instance.GetGtComponent<NotificationTray>().IsQueued("goal_complete"));
				// Once the location's banner has had its time.
				player.Type("timeskips 4");
				// The banner waits behind the location's own; after four skipped seconds it shows
				// the completed goal's text.
				Assert.Contains("GoalNotification(Clone)/goalText: Meet Perry, your agent", player.Type("look"));
			}
		}

		[Fact]
		public void ShowMeOnAMasteryPopupOpensTheAchievementsTabAtItsFirstRow()
		{
			using (StandInPlayer player = Boot())
			{
				player.Type("loc downtown");
				player.Type("mastery hair 2");
				player.RunFrames(30);
				// mastery hair 2 downtown opens the mastery popup; its Show button opens the Quest
				// screen on the achievements tab, whose first row is Glam.
				Assert.StartsWith("tapped", player.Type("tap MasteryPopup.HandleShowButtonPressed"));
				string screen = player.Type("look");
				Assert.Contains("screen: Quest", screen);
				Assert.Contains("AchievementName: Glam", screen);
			}
		}

		[Fact]
		public void MasteryPointsReachALevelAndShowItsPopup()
		{
			using (StandInPlayer player = Boot())
			{
				MasteryManager mastery = GameManager.Instance.GetGtComponent<MasteryManager>();
				// With the amount missing the command answers with its usage line.
				Assert.Equal("Usage: mastery <masteryId> <amount>", player.Type("mastery glam"));

				Assert.Equal("1 added to mastery with id hair", player.Type("addmastery hair 1"));
				Assert.Equal(0, mastery.GetMasteryLevel("hair"));
				// One point leaves the level at 0 and half way, 0.5; the second point brings level
				// 1.
				Assert.Equal(0.5f, mastery.GetLevelPercent("hair"));
				Assert.False(mastery.MaxLevel("hair", 1));
				Assert.Equal("Buy 2 hairstyles", mastery.GetMasteryLevelInfo("hair", 1).description);

				player.Type("mastery nosuch 5");
				// An unknown mastery id gains no points.
				Assert.Equal(0, mastery.GetMasterPoints("nosuch"));

				// Points that complete a level show its popup with the level's rewards.
				player.Type("loc downtown");
				player.Type("mastery hair 1");
				Assert.Equal(1, mastery.GetMasteryLevel("hair"));
				string screen = player.Type("look");
				// GetMasteryLevel counts from 0, so internal level 1 is shown to the player as
				// Level 2.
				Assert.Contains("title: Hair Level 2!", screen);
				Assert.Contains("message: Buy 2 hairstyles", screen);
				Assert.Contains("cash/amount: +50", screen);
				Assert.True(GameManager.Instance.GetGtComponent<UIManager>().IsCalloutVisible("mastery"));

				// Collected, the level's rewards drop.
				int cash = Value("cash");
				player.RunFrames(30);
				// Closing the popup drops the level's rewards, and collecting them adds the listed
				// 50 cash.
				player.Type("tap MasteryPopup.HandleButtonPressed");
				CollectDrops(player);
				Assert.Equal(cash + 50, Value("cash"));
			}
		}
	}
}
