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
			GameHost.CleanUp(dataFolder);
		}

		static int Gems()
		{
			return GameManager.Instance.GetGtComponent<Player>().Data.GetValue("gems");
		}

		[Fact]
		public void AHuntIsFoundByTappingPaysItsRewardAndWaitsForItsTime()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				// A new player's first quest has sent them to PlayerSelect; Done takes them home.
				player.Type("tap PlayerSelectUI.OnDoneClicked");
				Assert.Equal("search_closet_hunt", UnityEngine.Object.FindObjectOfType<HuntPeck>().name);

				// A task named by a hunt's target gets that hunt when its scene fades in.
				GameObject taskObject = new GameObject("task");
				UnityEngine.Object.DontDestroyOnLoad(taskObject);
				gtTask task = taskObject.AddComponent<gtTask>();
				task.Definition = new TaskDefinition { TaskId = "search_street" };
				player.Type("loc downtown");
				HuntPeck hunt = (HuntPeck)task.HuntPeckObj;
				Assert.Equal("search_street_hunt", hunt.name);

				int gems = Gems();
				bool finished = false;
				task.HuntPeckObj.ActivateHunt(() => finished = true);
				Assert.Contains("taps: HuntPeck, gtButton@wallet, gtButton@keys", player.Type("look"));
				player.Type("tap wallet");
				Assert.False(finished);
				Assert.Equal(gems, Gems());
				player.Type("tap keys");
				Assert.True(finished);
				Assert.Equal(gems + 2, Gems());
				Assert.Empty(hunt.GetComponentsInChildren<gtButton>());

				hunt.ActivateHunt(null);
				Assert.Empty(hunt.GetComponentsInChildren<gtButton>());
				player.Quit();
			}

			// Its next available time is saved; once it has passed the hunt can be played again.
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				HuntPeck hunt = UnityEngine.Object.FindObjectOfType<HuntPeck>();
				hunt.ActivateHunt(null);
				Assert.Empty(hunt.GetComponentsInChildren<gtButton>());
				player.Type("timeskiph 3");
				hunt.ActivateHunt(null);
				Assert.Equal(2, hunt.GetComponentsInChildren<gtButton>().Length);
			}
		}

		/// <summary>The tray item shown now: the active item's script name, else "".</summary>
		static string Shown()
		{
			foreach (MonoBehaviour item in NotificationTray.Instance.GetComponentsInChildren<MonoBehaviour>())
			{
				if (item is LocationUI || item is GoalNotification || item is EventPopIn || item is ProjectProgressUI)
				{
					return item.GetType().Name;
				}
			}
			return string.Empty;
		}

		[Fact]
		public void TrayItemsShowInTurnAndCanBeRemoved()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				// The first quest's goal preview stays out of the tray.
				PlayerPrefs.SetInt("goal_previews_are_off", 1);
				player.Type("ntr goal");
				Assert.Equal("Item queued", player.Type("ntq LocationNotif"));
				player.Type("ntq goal");
				player.Type("ntq EventProgress");
				Assert.Equal("Object does not exists in the list of tray items.", player.Type("ntq nosuchitem"));
				Assert.Equal("LocationUI", Shown());

				// Each shows for its display time, then the next opens.
				player.Type("timeskips 4");
				player.RunFrames(30);
				Assert.Equal("GoalNotification", Shown());

				// A scene change closes the tray; it opens again, on the next item, once faded in.
				player.Type("loc downtown");
				Assert.Equal("EventPopIn", Shown());

				Assert.Equal("Removing the item", player.Type("ntr EventProgress"));
				player.RunFrames(30);
				Assert.Equal(string.Empty, Shown());
			}
		}

		/// <summary>True when sound plays and every audio source is muted.</summary>
		static bool Silent()
		{
			AudioSource[] sources = GameManager.Instance.GetGtComponent<AudioManager>().GetComponentsInChildren<AudioSource>();
			return sources.Length > 0 && Array.TrueForAll(sources, source => source.mute);
		}

		[Fact]
		public void MuteKeepsTheGameSilentAfterARestart()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.False(Silent());
				Assert.Equal("Usage: mute [true|false]", player.Type("mute maybe"));
				Assert.Equal("Turning sound off", player.Type("mute"));
				Assert.True(Silent());
				player.Quit();
			}

			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.Equal("Playing BGM: city", player.Type("playbgm city"));
				Assert.True(Silent());
				Assert.Equal("Turning sound on", player.Type("mute false"));
				Assert.False(Silent());
			}
		}

		[Fact]
		public void TweensRunOverFramesAndFinishAtTheirEnd()
		{
			FrameDriver.Reset();
			GameObject screen = new GameObject("screen");
			TweenerAnimationCurve open = new GameObject("open").AddComponent<TweenerAnimationCurve>();
			open.id = "list_open";
			open.transform.SetParent(screen.transform);
			Assert.Same(open, TweenerAnimationCurve.FindTweenerAnimationCurveById("list_open", screen));
			Assert.Null(TweenerAnimationCurve.FindTweenerAnimationCurveById("list_close", screen));

			int finished = 0;
			open.duration = 0.5f;
			open.onFinished = tween => finished++;
			open.Play();
			FrameDriver.Step();
			Assert.Equal(0, finished);
			for (int i = 0; i < 30; i++)
			{
				FrameDriver.Step();
			}
			Assert.Equal(1, finished);

			// The test scene's tweener eases an object onto a rect over two seconds.
			GameObject moved = new GameObject("moved");
			GameObject target = new GameObject("target", typeof(RectTransform));
			target.transform.position = new Vector3(200f, 100f, 0f);
			TestTweener test = new GameObject("test").AddComponent<TestTweener>();
			test.tweenObj = moved;
			test.tweenToTrans = (RectTransform)target.transform;
			test.cam = new GameObject("camera").AddComponent<Camera>();
			Vector3 end = test.cam.ScreenToWorldPoint(new Vector3(200f, 100f, 0f));
			for (int i = 0; i < 31; i++)
			{
				FrameDriver.Step();
			}
			float halfway = moved.transform.position.x / end.x;
			Assert.True(halfway > 0.1f && halfway < 0.9f);
			for (int i = 0; i < 31; i++)
			{
				FrameDriver.Step();
			}
			Assert.Equal(end.x, moved.transform.position.x, 3);
			Assert.Equal(end.y, moved.transform.position.y, 3);
		}

		[Fact]
		public void FourQuickTapsShowTheDeviceId()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				// The button is on the Options screen.
				player.Type("skiptut");
				player.RunFrames(30);
				player.Type("back");
				player.RunFrames(30);
				player.Type("tap TopHUD.ToggleOptions");
				for (int i = 0; i < 3; i++)
				{
					player.Type("tap DebugDeviceIdButton.HandleShowDeviceIdTapped");
				}
				player.RunFrames(40);
				Assert.StartsWith("tapped", player.Type("tap DebugDeviceIdButton.HandleShowDeviceIdTapped"));
				Assert.DoesNotContain("Device ID", player.Type("look"));

				for (int i = 0; i < 3; i++)
				{
					player.Type("tap DebugDeviceIdButton.HandleShowDeviceIdTapped");
				}
				Assert.Contains("Device ID: " + gtDevice.DeviceGUID, player.Type("look"));
			}
		}

		[Fact]
		public void TappingAWaitingGoalOpensTheQuestScreen()
		{
			FrameDriver.Reset();
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				// A new player's first quest has sent them to PlayerSelect; its goal preview stays out
				// of the tray.
				PlayerPrefs.SetInt("goal_previews_are_off", 1);
				player.Type("loc downtown");
				player.Type("ntr goal");
				// A running event opens its promo screen by itself on arrival: closed first.
				player.RunFrames(30);
				for (int i = 0; i < 5 && GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen != null; i++)
				{
					player.Type("back");
				}
				ActiveGoal goal = new ActiveGoal { linkedGoal = new QuestGoalData { goalName = "waiting_for_new_random_project" } };
				Assert.True(NotificationTray.Instance.QueueItem("goal").GetComponent<GoalNotification>().Initialize(new ActiveQuest(), goal));
				player.RunFrames(10);
				Assert.Equal("tapped GoalNotification@GoalNotification(Clone).OnClicked", player.Type("tap GoalNotification"));
				Assert.Contains("screen: Quest", player.Type("look"));
			}
		}
	}
}
