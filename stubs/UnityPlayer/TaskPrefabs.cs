// Stand-in for the task and reward prefabs that the editor assigns: the task manager's task bubble (a
// TaskUIObject, whose option card is a TaskOptionUIObject with its text, progress bar and cost badges, each
// badge an icon and its amount) and the reward manager's pickups (a blank canvas object carrying RewardObject
// per reward type, and the event currency's) and the "+amount" halo a collected pickup shows.
using UnityEngine;
using pellaNo;
using pellaNo.UI;

namespace UnityPlayer
{
	internal static class TaskPrefabs
	{
		/// <summary>The reward types a pickup is dropped for.</summary>
		static readonly string[] RewardTypes = { "cash", "gems", "xp", "energy", "energy_max", "droplets", "project", "date", "giftbox", "npcdate", "npcprof", "promoEvent" };

		/// <summary>
		/// Sets the task and reward prefabs on the component that holds them in the inspector.
		/// </summary>
		public static void Assign(Component component)
		{
			TaskManager tasks = component as TaskManager;
			if (tasks != null)
			{
				SceneObjects.SetField(tasks, "taskObjectPrefab", MakeTaskObject());
			}

			RewardManager rewards = component as RewardManager;
			if (rewards != null)
			{
				foreach (string rewardType in RewardTypes)
				{
					rewards.rewardPrefabs.Add(new gtRewardManager.RewardPrefab { rewardName = rewardType, prefab = MakePickup(rewardType) });
				}
				rewards.eventRewardObject = MakePickup("promoEvent");

				// The "+amount" a collected pickup shows, a canvas object of its own.
				GameObject halo = new GameObject("TextHalo", typeof(RectTransform), typeof(Canvas));
				halo.SetActive(false);
				TextHalo textHalo = halo.AddComponent<TextHalo>();
				SceneObjects.FillUIFields(textHalo);
				Resources.Register("Prefabs/UI/TextHalo", halo);
				rewards.textHaloPrefab = textHalo;
			}
		}

		static TaskUIObject MakeTaskObject()
		{
			GameObject card = new GameObject("TaskOption", typeof(RectTransform));
			card.SetActive(false);
			TaskOptionUIObject option = card.AddComponent<TaskOptionUIObject>();
			SceneObjects.FillUIFields(option);
			foreach (RectTransform badge in new RectTransform[] { option.cashCost, option.energyCost, option.starsCost })
			{
				new GameObject("icon", typeof(RectTransform), typeof(gtImage)).transform.SetParent(badge, false);
				new GameObject("amount", typeof(RectTransform), typeof(gtUIText)).transform.SetParent(badge, false);
			}
			Resources.Register("Prefabs/UI/TaskOption", card);

			GameObject bubble = new GameObject("TaskObject", typeof(RectTransform));
			bubble.SetActive(false);
			TaskUIObject task = bubble.AddComponent<TaskUIObject>();
			task.taskOptionPrefab = option;
			SceneObjects.FillUIFields(task);
			Resources.Register("Prefabs/UI/TaskObject", bubble);
			return task;
		}

		static RewardObject MakePickup(string rewardType)
		{
			GameObject pickup = new GameObject(rewardType, typeof(RectTransform), typeof(Canvas));
			pickup.SetActive(false);
			RewardObject reward = pickup.AddComponent<RewardObject>();
			SceneObjects.FillUIFields(reward);
			Resources.Register("Prefabs/Rewards/" + rewardType, pickup);
			return reward;
		}
	}
}
