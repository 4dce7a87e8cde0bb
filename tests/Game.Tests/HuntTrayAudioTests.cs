using System;
using System.IO;
using UnityEngine;
using Xunit;
using UnityPlayer;
using pellaNo.GameSystems;

namespace Game.Tests
{
	/// <summary>
	/// Hunt-and-peck, the notification tray, audio and the tweens, through the game booted as the
	/// console player boots it.
	/// </summary>
	public class HuntTrayAudioTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "hunt-tray-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			FrameDriver.Reset();
			if (Directory.Exists(dataFolder))
			{
				Directory.Delete(dataFolder, true);
			}
		}

		static int Cash()
		{
			return GameManager.Instance.GetGtComponent<Player>().Data.GetValue("cash");
		}

		static void TapAll(HuntPeck hunt)
		{
			foreach (gtButton item in hunt.GetComponentsInChildren<gtButton>())
			{
				item.onClick.Invoke();
			}
		}

		[Fact]
		public void AHuntIsFoundByTappingPaysItsRewardAndWaitsForItsTime()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				HuntPeck hunt = UnityEngine.Object.FindObjectOfType<HuntPeck>();
				Assert.Equal("search_closet_hunt", hunt.name);

				// A task named by the hunt's target gets the hunt, which its option starts.
				GameObject taskObject = new GameObject("task", typeof(RectTransform));
				gtTask task = taskObject.AddComponent<gtTask>();
				task.Definition = new TaskDefinition { TaskId = "search_closet" };
				GameManager.Instance.GetGtComponent<HuntPeckManager>().OnPostFadeIn(gtLocation.CurrentLocation.Data);
				Assert.NotNull(task.HuntPeckObj);

				int cash = Cash();
				bool finished = false;
				hunt.ActivateHunt(() => finished = true);
				Assert.Equal(3, hunt.GetComponentsInChildren<gtButton>().Length);
				TapAll(hunt);
				player.RunFrames(2);
				Assert.True(finished);
				Assert.Equal(cash + 50, Cash());
				Assert.Empty(hunt.GetComponentsInChildren<gtButton>());

				hunt.ActivateHunt(null);
				Assert.Empty(hunt.GetComponentsInChildren<gtButton>());
				player.Type("save");
				player.Quit();
			}

			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				HuntPeck hunt = UnityEngine.Object.FindObjectOfType<HuntPeck>();
				hunt.ActivateHunt(null);
				Assert.Empty(hunt.GetComponentsInChildren<gtButton>());
			}
		}
	}
}
