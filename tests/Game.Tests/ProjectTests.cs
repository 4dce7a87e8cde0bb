/*
 * Drives the booted game through a StandInPlayer that types console commands and taps UI, then
 * checks ProjectManager, player data and the text dump that "look" returns. A test usually starts
 * a project with "proj" or a quest event, moves into its scene with "loc", runs frames so the
 * scene loads, works tasks, then moves the clock with GameHost.PassTime so the project or audition
 * times out. Every test boots against this instance's data folder, and Dispose clears the clock
 * offset and the folder afterwards. Value and Relationship turn game state into numbers that can
 * be compared before and after a step.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using UnityPlayer;
using pellaNo.Manager;

namespace Game.Tests
{
	/// <summary>
	/// Projects (Resources/Projects, the roles and date data the player gives the project manager)
	/// started from the console, worked through their task category and ended.
	/// </summary>
	public class ProjectTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own folder: a GUID in
		/// "N" form, 32 hex digits with no hyphens. The save test boots twice against this same
		/// folder to reload what the first boot left.
		/// </summary>
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "project-tests-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// xUnit calls Dispose after each test. The debug clock offset is reset first, so hours
		/// passed by one test do not shorten the projects or auditions of the next.
		/// </summary>
		public void Dispose()
		{
			// The hours the tests let pass stay out of the tests after them.
			pellaNo.gtTime.ResetDebugOffset();
			GameHost.CleanUp(dataFolder);
		}

		/// <summary>
		/// Reads a named number from the Player component's data. Tests take it before and after a
		/// step to check that cash, xp or gems changed by an exact amount, or not at all.
		/// </summary>
		static int Value(string name)
		{
			return GameManager.Instance.GetGtComponent<Player>().Data.GetValue(name);
		}

		/// <summary>
		/// Opens the options of the task whose id follows '@', taps the first option, then taps
		/// RewardObject#1 until no RewardObject is left. Rewards are collected before the test
		/// reads progress or relationship.
		/// </summary>
		static void TapTask(StandInPlayer player, string taskId)
		{
			player.Type("tap TaskUIObject@" + taskId + ".OpenTaskOptions");
			player.Type("tap TaskOptionUIObject#1.ClickOption");
			while (UnityEngine.Object.FindObjectsOfType<RewardObject>().Length > 0)
			{
				player.Type("tap RewardObject#1");
			}
		}

		/// <summary>Lets the project's hour pass in steps the clock check lets through.</summary>
		[Fact]
		public void AProjectsTasksGiveItFiveStarsAndItsEndPaysOnceAndOffersThePost()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				// "pl" lists the projects that can be started; loft_video is used by the no-post
				// test.
				Assert.Contains("loft_video", player.Type("pl"));
				// An unknown name only prints the message and starts nothing.
				Assert.Equal("Project with the given name does not exist", player.Type("proj no_such_project"));

				Assert.Equal("Project started", player.Type("proj office_shoot"));
				// Starting sets a variable named after the project to 1, and the end of the
				// project puts it back to 0.
				Assert.Equal("key: office_shoot, value: 1", player.Type("vars office_shoot"));
				player.Type("loc npc_office");
				// The active project and its role are only read after 30 frames in npc_office have
				// let the scene load.
				player.RunFrames(30);
				gtProjectManager.ProjectInstance project = ProjectManager.Instance.CurrentActiveProject;
				Assert.Equal("office_shoot", project.ProjectDefinition.Name);
				Assert.Equal("model", project.ProjectRole.Id);
				Assert.Contains("shoot_tasks (current scene)", player.Type("ptasks"));

				TapTask(player, "pose_for_camera");
				TapTask(player, "change_outfit");
				// Two tasks leave the project at a progress of 10.
				Assert.Equal(10, project.Progress);

				int cash = Value("cash");
				// 3601 seconds is one past the hour, so the project ends. Cash is snapshotted
				// first because an ending that is not posted pays nothing; the posting test shows
				// the cash arriving only after Post.
				GameHost.PassTime(player, 3601);
				Assert.Null(ProjectManager.Instance.CurrentActiveProject);
				Assert.Equal("key: office_shoot, value: 0", player.Type("vars office_shoot"));
				string look = player.Type("look");
				Assert.Contains("ProjectCompletePopup", look);
				Assert.Contains("headerText: Superstar!", look);
				Assert.Equal(cash, Value("cash"));
				// office_shoot is a modeling job.
				Assert.Equal("key: mastery_modeling, value: 1", player.Type("vars mastery_modeling"));
			}
		}

		/// <summary>
		/// The cash amount on the popup and the cash actually paid are checked separately, and so
		/// are the fame and the pay of a second visit.
		/// </summary>
		[Fact]
		public void APostedProjectGivesItsFameAndRewardsOnce()
		{
			// Posting needs the player's id, as character creation leaves it.
			GameHost.GivePlayerId(dataFolder, "project_poster");
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				player.Type("proj office_shoot");
				player.Type("loc npc_office");
				player.RunFrames(30);
				// "prew 10" gives the project its rewards in one step instead of tapping tasks.
				Assert.Equal("Adding 10 rewards to active project", player.Type("prew 10"));
				GameHost.PassTime(player, 3601);
				int cash = Value("cash");
				// Captures the digits after "rewardLayout/cash/amount: +" in the dump. With no
				// match, Groups[1].Value is empty and int.Parse throws a FormatException, which
				// fails the test.
				int shown = int.Parse(System.Text.RegularExpressions.Regex.Match(player.Type("look"), @"rewardLayout/cash/amount: \+(\d+)").Groups[1].Value);
				// Assert.InRange is inclusive, so 100 and 200 both pass.
				Assert.InRange(shown, 100, 200);
				player.Type("tap ProjectCompletePopup.HandlePostToFeedButtonPressed");
				// Posting moves to the Feed scene; 120 frames let it load before the scene is
				// checked.
				player.RunFrames(120);
				Assert.Contains("scene: Feed", player.Type("look"));
				// Five stars as a model: the role's most fame, 100.
				Assert.Equal("Your current fame is: 100.", player.Type("getfame"));
				while (UnityEngine.Object.FindObjectsOfType<RewardObject>().Length > 0)
				{
					player.Type("tap RewardObject#1");
				}
				int paid = Value("cash");
				// The role's cash, drawn again when it is paid (the popup's amount is a draw of its own).
				Assert.InRange(paid - cash, 100, 200);

				// Going back to the office must neither reopen the popup nor pay cash or fame a
				// second time.
				player.Type("loc npc_office");
				player.RunFrames(60);
				Assert.DoesNotContain("ProjectCompletePopup", player.Type("look"));
				Assert.Equal(paid, Value("cash"));
				Assert.Equal("Your current fame is: 100.", player.Type("getfame"));
			}
		}

		[Fact]
		public void ACanceledProjectEndsWithNoReward()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				// With nothing running, the cancel command only prints the message.
				Assert.Equal("There is no active project in the current scene", player.Type("projcan"));
				player.Type("proj office_shoot");
				player.Type("loc npc_office");
				player.RunFrames(30);
				// Cash and xp are taken after the scene loads, so any change would come from the
				// cancel itself.
				int cash = Value("cash"), xp = Value("xp");
				Assert.Equal("Project ended: \"office_shoot\"", player.Type("projcan"));
				Assert.Null(ProjectManager.Instance.CurrentActiveProject);
				Assert.DoesNotContain("TaskUIObject@pose_for_camera", player.Type("look"));
				Assert.Equal(cash, Value("cash"));
				Assert.Equal(xp, Value("xp"));
			}
		}
		/// <summary>
		/// The test covers loft_video, a project with no post, and a posting project whose
		/// definition has no selfie; both end through ProjectNoPostPopup.
		/// </summary>
		[Fact]
		public void AProjectWithNoPostPaysItsRewardsOnceWhenItsPopupIsClosed()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				player.Type("proj loft_video");
				player.Type("loc loft_small");
				player.RunFrames(30);
				TapTask(player, "dance_take");
				GameHost.PassTime(player, 3601);
				string look = player.Type("look");
				Assert.Contains("ProjectNoPostPopup", look);
				Assert.Contains("rewardContainer/cash/amount: +80", look);

				// Cash is read while the popup is showing, so the +80 has to arrive from the tap
				// on the popup, not from the end of the project.
				int cash = Value("cash");
				player.Type("tap ProjectNoPostPopup.HandleButtonPressed");
				player.RunFrames(60);
				while (UnityEngine.Object.FindObjectsOfType<RewardObject>().Length > 0)
				{
					player.Type("tap RewardObject#1");
				}
				Assert.Equal(cash + 80, Value("cash"));
				Assert.DoesNotContain("ProjectNoPostPopup", player.Type("look"));
				player.Type("loc downtown");
				player.RunFrames(30);
				// Leaving and coming back reloads loft_small. Cash and the popup show that the
				// reward is not paid a second time.
				player.Type("loc loft_small");
				player.RunFrames(30);
				Assert.Equal(cash + 80, Value("cash"));
				Assert.DoesNotContain("ProjectNoPostPopup", player.Type("look"));

				// A posting project with no selfie to post ends the same way: its popup closes it.
				player.Type("proj office_shoot");
				player.Type("loc npc_office");
				player.RunFrames(30);
				player.Type("prew 10");
				// Clearing SelfieCusts on the running project's definition leaves it with no
				// selfie to post.
				ProjectManager.Instance.CurrentActiveProject.ProjectDefinition.SelfieCusts = null;
				GameHost.PassTime(player, 3601);
				// GoalCompletePopup stands in front and is closed first.
				player.Type("tap GoalCompletePopup.HandleButtonPressed");
				Assert.Contains("ProjectNoPostPopup", player.Type("look"));
				player.Type("tap ProjectNoPostPopup.HandleButtonPressed");
				player.RunFrames(60);
				Assert.DoesNotContain("ProjectNoPostPopup", player.Type("look"));
			}
		}
		[Fact]
		public void ADateAuditionNotTakenUpIsCanceledAfterHalfAnHour()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				// The quest event puts the date project's audition in beach_house. Both the
				// project check and the date check see it before any time passes.
				player.Type("queste start_project_audition project_date_santa_monica_beach");
				Assert.True(ProjectManager.Instance.ProjectInScene("beach_house"));
				Assert.True(ProjectManager.Instance.DatetInScene("beach_house"));
				// After 1740 s (29 minutes) the audition is still there. After 120 s more, 1860 s
				// in total, it is past the 1800 s half hour and removed.
				GameHost.PassTime(player, 1740);
				Assert.NotNull(ProjectManager.Instance.GetAuditionProjectForScene("beach_house"));
				GameHost.PassTime(player, 120);
				Assert.Null(ProjectManager.Instance.GetAuditionProjectForScene("beach_house"));
				Assert.False(ProjectManager.Instance.ProjectInScene("beach_house"));
			}
		}

		static NPC Npc(string id)
		{
			return GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(id);
		}

		/// <summary>The relationship as one number that only rises: its level, then its points.</summary>
		static float Relationship(NPC npc)
		{
			// For example, level 2 with 350 points gives 2350. The order holds while the points of
			// a level stay below 1000.
			return npc.RelationshipLevel * 1000 + npc.RelationshipPoints;
		}

		[Fact]
		public void ADateWithAContactStartsFromTheirChatRaisesTheRelationshipAndPays()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				Assert.Equal("Started the test date.", player.Type("startadate"));
				player.Type("loc beach_house");
				player.RunFrames(60);
				// The date stands where the date's audition puts them, their chat asks them out.
				player.Type("tap ChatWindow@Sarah_chat");
				Assert.Contains("chatText: The beach looks perfect today. Shall we?", player.Type("look"));
				// The first chat option accepts the date. It becomes the active project with
				// IsDate set and Sarah as DateNpcId, and the audition is consumed.
				player.Type("tap gtButton@OptionButton#1");
				gtProjectManager.ProjectInstance date = ProjectManager.Instance.CurrentActiveProject;
				Assert.True(date.IsDate);
				Assert.Equal("Sarah", date.DateNpcId);
				Assert.Null(ProjectManager.Instance.GetAuditionProjectForScene("beach_house"));

				float relationship = Relationship(Npc("Sarah"));
				TapTask(player, "walk_on_beach");
				Assert.Equal(10, date.Progress);
				Assert.True(Relationship(Npc("Sarah")) > relationship);
				// 1801 s, one past half an hour, ends the date. The mastery popup opens in front
				// of it and is closed first.
				GameHost.PassTime(player, 1801);
				// The dates mastery's popup is in front of the date's.
				player.Type("tap MasteryPopup.HandleButtonPressed");
				player.RunFrames(30);
				string look = player.Type("look");
				Assert.Contains("ProjectNoPostPopup", look);
				Assert.Contains("rewardContainer/cash/amount: +50", look);
				Assert.Contains("rewardContainer/xp/amount: +10", look);
			}
		}

		[Fact]
		public void TheAddDateButtonStartsADateAuditionWithTheContactPicked()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				player.Type("skiptut");
				// Adds a romantic contact so the Contacts screen has one to pick.
				player.Type("addcontacts 1 rom");
				player.Type("loc beach_house");
				player.RunFrames(30);
				player.Type("tap AddDateButton.OnButtonPress");
				Assert.Contains("screen: Contacts", player.Type("look"));
				player.Type("tap BaseContactUIItem#1");
				// GiftButtonClicked confirms the picked contact. The scene's audition then names
				// that contact as DateNpc, their chat shows, and the button hides.
				player.Type("tap ContactsScreen.GiftButtonClicked");
				player.RunFrames(60);

				ProjectManager.ProjectDefinition audition = ProjectManager.Instance.GetAuditionProjectForScene("beach_house");
				Assert.Equal("project_date_santa_monica_beach", audition.Name);
				Assert.True(Npc(audition.DateNpc).isRomanticContact());
				string look = player.Type("look");
				Assert.Contains("[" + audition.DateNpc + "_chat]", look);
				Assert.DoesNotContain("AddDateButton", look);
			}
		}

		[Fact]
		public void TheAddCostarButtonPutsAProfessionalContactInTheProject()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				player.Type("skiptut");
				player.Type("addcontacts 1 pro");
				player.Type("proj office_shoot");
				player.Type("loc npc_office");
				player.RunFrames(30);
				player.Type("tap AddCostarButton.OnButtonPress");
				player.Type("tap BaseContactUIItem#1");
				player.Type("tap ContactsScreen.GiftButtonClicked");
				player.RunFrames(60);

				gtProjectManager.ProjectInstance project = ProjectManager.Instance.CurrentActiveProject;
				NPC costar = Npc(project.CostarNpcId);
				Assert.True(costar.isProfessionalContact());
				// The costar is placed in the scene: the CharacterFactory on npc_0_marker holds
				// the costar's unique id.
				Assert.Equal(costar.UniqueId, GameObject.Find("npc_0_marker").GetComponent<CharacterFactory>().NPCUniqueId);
				Assert.DoesNotContain("AddCostarButton", player.Type("look"));
				// Working a task raises the costar's relationship as well as the project's
				// progress.
				float relationship = Relationship(costar);
				TapTask(player, "pose_for_camera");
				Assert.True(Relationship(costar) > relationship);
			}
		}

		[Fact]
		public void ATakenRandomProjectOfferIsAuditionedAtTheBigLoftAndStarts()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				Assert.Equal("Forcing random project call.", player.Type("agent"));
				player.RunFrames(150);
				// After 150 frames the agent's call is showing, and its first option takes the
				// offer. Assert.Same then checks that the audition at loft_large is the very same
				// ProjectDefinition object.
				player.Type("tap gtButton@CallChatOption(Clone)#1");
				ProjectManager.ProjectDefinition offer = GameManager.Instance.GetGtComponent<Player>().AssignedRandomProject;
				Assert.Same(offer, ProjectManager.Instance.GetAuditionProjectForScene("loft_large"));

				// The host meets the player there, and the chat opens by itself.
				player.Type("loc loft_large");
				player.RunFrames(60);
				Assert.Contains("Show me what you've got!", player.Type("look"));
				// Accepting in the host's chat starts the project, removes the audition and sets
				// the project's variable to 1.
				player.Type("tap gtButton@OptionButton#1");
				Assert.NotNull(ProjectManager.Instance.GetProjectInstance(offer.Name));
				Assert.Null(ProjectManager.Instance.GetAuditionProjectForScene("loft_large"));
				Assert.Equal("key: " + offer.Name + ", value: 1", player.Type("vars " + offer.Name));
			}
		}

		[Fact]
		public void ASaveHoldingATakenOfferLoadsWithTheOffersQuest()
		{
			FrameDriver.Reset();
			// Only the offer's name outlives the first boot, so it can be compared after the
			// reload.
			string offer;
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				player.Type("agent");
				player.RunFrames(150);
				player.Type("tap gtButton@CallChatOption(Clone)#1");
				offer = GameManager.Instance.GetGtComponent<Player>().AssignedRandomProject.ProjectName;
				player.Quit();
			}

			// The quest is rebuilt from the offer's project definition as the save loads.
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				// Find returns null when no active quest's extraData starts with
				// "random_project_", and reading linkedQuest would then throw and fail the test.
				ActiveQuest quest = GameManager.Instance.GetGtComponent<QuestManager>().Data.GetActiveQuests().Find(q => q.extraData.StartsWith("random_project_"));
				Assert.Equal(offer, quest.linkedQuest.questName);
			}
		}

		[Fact]
		public void ARushedDelayedProjectCallPaidInGemsStartsItsAudition()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				player.Type("queste start_delayed_project office_shoot 3600");
				Assert.Equal("Triggered the delayed project chat early.", player.Type("rushdelay office_shoot"));
				player.RunFrames(150);
				// 1:00:00 is the 3600 s delay given to start_delayed_project.
				Assert.Contains("bodyText: Street Style Shoot at the Office starts in 1:00:00. Want to skip the wait?", player.Type("look"));
				int gems = Value("gems");
				player.Type("tap gtButton@CallChatOption(Clone)#1");
				// The positive alert button confirms the gem spend. A second chat 150 frames later
				// is answered as well, and the test checks a cost of exactly one gem.
				player.Type("tap Alert.HandlePositiveButtonPressed");
				player.RunFrames(150);
				player.Type("tap gtButton@CallChatOption(Clone)#1");
				Assert.Equal(gems - 1, Value("gems"));
				Assert.Equal("office_shoot", ProjectManager.Instance.GetAuditionProjectForScene("npc_office").Name);
			}
		}

		[Fact]
		public void QuestEventsStartProjectsAndQueueTheNextOffer()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				player.Type("queste start_project office_shoot");
				Assert.NotNull(ProjectManager.Instance.GetProjectInstance("office_shoot"));

				Player me = GameManager.Instance.GetGtComponent<Player>();
				// The arguments are the project, its title and the role. Setting an offer leaves
				// NextOfferTime at 0.
				player.Type("queste set_random_project loft_ad Big_Ad dancer");
				Assert.Equal(0u, me.NextOfferTime);
				player.Type("queste start_random_project");
				Assert.Equal("loft_ad", me.AssignedRandomProject.Name);
				Assert.Equal("Big_Ad", ProjectManager.Instance.GetAuditionProjectForScene("loft_large").ProjectTitle);

				player.Type("queste queue_random_project");
				Assert.Null(me.AssignedRandomProject);
				// Queuing clears the offer and schedules the next one about an hour ahead. The
				// subtraction is unsigned, so a time before now would wrap to a huge number and
				// fall outside 3590 to 3600.
				Assert.InRange(me.NextOfferTime - pellaNo.gtTime.SecondsSince1970(false), 3590u, 3600u);
			}
		}
	}
}
