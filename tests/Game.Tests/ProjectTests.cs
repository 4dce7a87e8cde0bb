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
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "project-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			FrameDriver.Reset();
			// The hours the tests let pass stay out of the tests after them.
			pellaNo.gtTime.ResetDebugOffset();
			if (Directory.Exists(dataFolder))
			{
				Directory.Delete(dataFolder, true);
			}
		}

		static int Value(string name)
		{
			return GameManager.Instance.GetGtComponent<Player>().Data.GetValue(name);
		}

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
		static void PassTime(StandInPlayer player, int seconds)
		{
			for (int i = 0; i < seconds; i += 60)
			{
				player.Type("timeskips 60");
			}
		}

		[Fact]
		public void AProjectsTasksGiveItFiveStarsAndItsEndPaysOnceAndOffersThePost()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				Assert.Contains("loft_video", player.Type("pl"));
				Assert.Equal("Project with the given name does not exist", player.Type("proj no_such_project"));

				Assert.Equal("Project started", player.Type("proj office_shoot"));
				Assert.Equal("key: office_shoot, value: 1", player.Type("vars office_shoot"));
				player.Type("loc npc_office");
				player.RunFrames(30);
				gtProjectManager.ProjectInstance project = ProjectManager.Instance.CurrentActiveProject;
				Assert.Equal("office_shoot", project.ProjectDefinition.Name);
				Assert.Equal("model", project.ProjectRole.Id);
				Assert.Contains("shoot_tasks (current scene)", player.Type("ptasks"));

				TapTask(player, "pose_for_camera");
				TapTask(player, "change_outfit");
				Assert.Equal(10, project.Progress);

				int cash = Value("cash");
				PassTime(player, 3601);
				Assert.Null(ProjectManager.Instance.CurrentActiveProject);
				Assert.Equal("key: office_shoot, value: 0", player.Type("vars office_shoot"));
				string look = player.Type("look");
				Assert.Contains("ProjectCompletePopup", look);
				Assert.Contains("headerText: Superstar!", look);
				Assert.Equal(cash, Value("cash"));
			}
		}

		[Fact]
		public void ACanceledProjectEndsWithNoReward()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				GameHost.GoHome(player);
				Assert.Equal("There is no active project in the current scene", player.Type("projcan"));
				player.Type("proj office_shoot");
				player.Type("loc npc_office");
				player.RunFrames(30);
				int cash = Value("cash"), xp = Value("xp");
				Assert.Equal("Project ended: \"office_shoot\"", player.Type("projcan"));
				Assert.Null(ProjectManager.Instance.CurrentActiveProject);
				Assert.DoesNotContain("TaskUIObject@pose_for_camera", player.Type("look"));
				Assert.Equal(cash, Value("cash"));
				Assert.Equal(xp, Value("xp"));
			}
		}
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
				PassTime(player, 3601);
				string look = player.Type("look");
				Assert.Contains("ProjectNoPostPopup", look);
				Assert.Contains("rewardContainer/cash/amount: +80", look);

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
				player.Type("loc loft_small");
				player.RunFrames(30);
				Assert.Equal(cash + 80, Value("cash"));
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
				player.Type("queste start_project_audition project_date_santa_monica_beach");
				Assert.True(ProjectManager.Instance.ProjectInScene("beach_house"));
				Assert.True(ProjectManager.Instance.DatetInScene("beach_house"));
				PassTime(player, 1740);
				Assert.NotNull(ProjectManager.Instance.GetAuditionProjectForScene("beach_house"));
				PassTime(player, 120);
				Assert.Null(ProjectManager.Instance.GetAuditionProjectForScene("beach_house"));
				Assert.False(ProjectManager.Instance.ProjectInScene("beach_house"));
			}
		}
	}
}
