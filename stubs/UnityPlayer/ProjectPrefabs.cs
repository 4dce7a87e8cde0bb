// Stand-in for the project manager's inspector values: its project files (Resources/Projects/*.json),
// the roles they name (the performance asked for, the time, the rewards), a prefix and the date
// settings by relationship mastery, as the editor would have saved them; and the "Add date" and "Add
// costar" button prefabs their placers load (Prefabs/UI).
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Manager;

namespace UnityPlayer
{
	internal static class ProjectPrefabs
	{
		/// <summary>The project files under Resources/Projects.</summary>
		static readonly string[] ProjectFiles = { "office_shoot", "project_date_santa_monica_beach", "loft_video", "loft_ad", "resort_show", "gig_beach_party" };

		public static void Assign(Component component)
		{
			ProjectManager projects = component as ProjectManager;
			if (projects == null)
			{
				return;
			}

			List<TextAsset> files = new List<TextAsset>();
			foreach (string name in ProjectFiles)
			{
				files.Add(Resources.Load<TextAsset>("Projects/" + name));
			}
			SceneObjects.SetField(projects, "projectFiles", files.ToArray());
			Button<AddDateButton>("add_date_button_canvas-dev");
			Button<AddCostarButton>("add_costar_button_canvas-dev");

			SceneObjects.SetField(projects, "projectRoles", new List<gtProjectManager.ProjectRole>
			{
				Role("model", 10, 3600, Reward("cash", 100, 200), Reward("xp", 20, 20), Reward("fame", 50, 100)),
				Role("dancer", 10, 3600, Reward("cash", 80, 80), Reward("fame", 20, 40)),
			});

			gtProjectManager.ProjectPrefix indie = new gtProjectManager.ProjectPrefix { Id = "indie", Name = "Indie" };
			indie.ProjectRewardScales.Add(new ProjectRewardScale { Name = "fame", Scale = 1.5 });
			SceneObjects.SetField(projects, "projectPrefixes", new List<gtProjectManager.ProjectPrefix> { indie });

			SceneObjects.SetField(projects, "dateDatas", new List<gtProjectManager.ProjectDateData>
			{
				new gtProjectManager.ProjectDateData { MinMastery = 0, MaxMastery = 100000, MinFame = 10, MaxFame = 30, Duration = 1800,
					TargetPerformance = 10, CashReward = 50, XpReward = 10, GiftboxId = "box_daily", NumGiftboxes = 1 },
			});
		}

		/// <summary>A button prefab: a blank canvas carrying the button's script.</summary>
		static void Button<T>(string name) where T : MonoBehaviour
		{
			GameObject prefab = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(T));
			prefab.SetActive(false);
			Resources.Register("Prefabs/UI/" + name, prefab);
		}

		static gtProjectManager.ProjectRole Role(string id, float target, int seconds, params ProjectReward[] rewards)
		{
			gtProjectManager.ProjectRole role = new gtProjectManager.ProjectRole { Id = id, TargetPerformance = target, TimeSeconds = seconds };
			role.ProjectRewards.AddRange(rewards);
			return role;
		}

		static ProjectReward Reward(string name, double min, double max)
		{
			return new ProjectReward { Name = name, Min = min, Max = max, Chance = 1 };
		}
	}
}
