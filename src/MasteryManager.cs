using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Utilities;

/// <summary>
/// Achievements ("masteries"): points the player earns per mastery (selfie, hair, dates, ...),
/// the levels those points reach, each level's rewards, and the mastery icons.
/// The masteries come from masteryCSV, a header row then one row per level:
///   id,name,task_icon,level,target,description,rewards
/// where level counts from 1, target is the total of points that completes the level (empty on
/// the last level, which is never completed), and rewards are name:amount pairs split by ';'.
/// A mastery's points are kept in the variable table as "mastery_&lt;id&gt;".
/// </summary>
public class MasteryManager : gtComponent
{
	/// <summary>
	/// One mastery: its display name and the icon a task option of this mastery shows.
	/// </summary>
	public class MasteryDef
	{
		public string name;
		public string taskIconName;
	}

	/// <summary>
	/// One level of a mastery: its description and what reaching it pays.
	/// </summary>
	public class MasteryLevel
	{
		public string description;
		public List<TaskCurrency> rewards = new List<TaskCurrency>();
		/// <summary>The total of points that completes this level; 0 on the last level.</summary>
		public int target;
	}

	const string PointsVariablePrefix = "mastery_";
	const string MasteryCallout = "mastery";
	const string ProgressNotification = "MasteryProgress";

	[SerializeField] private TextAsset masteryCSV;

	readonly Dictionary<string, MasteryDef> masteries = new Dictionary<string, MasteryDef>();
	readonly Dictionary<string, List<MasteryLevel>> levels = new Dictionary<string, List<MasteryLevel>>();

	/// <summary>The masteries by id.</summary>
	public Dictionary<string, MasteryDef> Masteries
	{
		get { return masteries; }
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		ParseMasteryCSV();
	}

	void ParseMasteryCSV()
	{
		if (masteryCSV == null)
		{
			gtLogger.LogError("mastery", "No mastery data is assigned.");
			return;
		}

		List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(masteryCSV);
		for (int line = 1; line < rows.Count; line++)
		{
			List<string> row = rows[line];
			if (row.Count < 6 || string.IsNullOrEmpty(row[0]))
			{
				gtLogger.LogWarning("mastery", "Mastery line {0} is too short; skipped.", line);
				continue;
			}

			string id = row[0];
			if (!masteries.ContainsKey(id))
			{
				MasteryDef def = new MasteryDef();
				def.name = row[1];
				def.taskIconName = row[2];
				masteries[id] = def;
				levels[id] = new List<MasteryLevel>();
			}

			MasteryLevel level = new MasteryLevel();
			int.TryParse(row[4], out level.target);
			level.description = row[5];
			if (row.Count > 6 && !string.IsNullOrEmpty(row[6]))
			{
				foreach (string reward in row[6].Split(';'))
				{
					string[] parts = reward.Split(':');
					int amount;
					if (parts.Length == 2 && int.TryParse(parts[1], out amount))
					{
						level.rewards.Add(new TaskCurrency(parts[0], amount));
					}
				}
			}
			levels[id].Add(level);
		}
	}

	/// <summary>
	/// Adds points to a mastery; reaching a new level pays its rewards and tells the player.
	/// </summary>
	public void AwardMastery(string masteryId, int points)
	{
		MasteryDef def;
		if (masteryId == null || !masteries.TryGetValue(masteryId, out def))
		{
			gtLogger.LogWarning("mastery", "Tried to award points to the mastery {0}, which does not exist.", masteryId);
			return;
		}

		int levelBefore = GetMasteryLevel(masteryId);
		VariableTable variables = GameManager.Instance.GetGtComponent<VariableTable>();
		variables.SetValue(PointsVariablePrefix + masteryId, GetMasterPoints(masteryId) + points);
		int levelAfter = GetMasteryLevel(masteryId);
		gtLogger.Log("mastery", "Mastery {0}: {1} points, level {2}.", masteryId, GetMasterPoints(masteryId), levelAfter + 1);

		NotificationTray tray = GameManager.Instance.GetGtComponent<NotificationTray>();
		GameObject notification = tray != null ? tray.QueueItem(ProgressNotification) : null;
		if (notification != null)
		{
			notification.GetComponent<MasteryNotification>().Init(def.name, GetLevelPercent(masteryId), GetMasterySprite(masteryId, def));
		}

		// Each level completed by these points: the callouts show, and its popup pays its rewards
		// when collected.
		for (int completed = levelBefore + 1; completed <= levelAfter; ++completed)
		{
			UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
			uiManager.EnableCalloutVisibility(MasteryCallout, true);
			uiManager.EnableCalloutVisibility(masteryId, true);

			MasteryLevel levelInfo = GetMasteryLevelInfo(masteryId, completed);
			GameManager.Instance.GetGtComponent<PopupManager>().PopupMastery(
				string.Format("{0} Level {1}!", def.name, completed + 1),
				levelInfo.description,
				levelInfo.rewards,
				masteryId,
				completed,
				CollectLevelRewards);
		}
	}

	/// <summary>
	/// Pays the rewards of the mastery's level (the mastery popup's buttons).
	/// </summary>
	void CollectLevelRewards(string masteryId, int level)
	{
		MasteryLevel levelInfo = GetMasteryLevelInfo(masteryId, level);
		if (levelInfo == null)
		{
			return;
		}

		for (int i = 0; i < levelInfo.rewards.Count; ++i)
		{
			gtStaticComponent<gtRewardManager>.Instance.GenerateReward(Camera.main.transform.position, levelInfo.rewards[i].Name, levelInfo.rewards[i].Amount, string.Empty, true);
		}
	}

	public int GetMasterPoints(string masteryId)
	{
		return GameManager.Instance.GetGtComponent<VariableTable>().GetValue(PointsVariablePrefix + masteryId);
	}

	/// <summary>
	/// The mastery's current level, counted from 0 (the first level): how many of its levels
	/// the points have completed.
	/// </summary>
	public int GetMasteryLevel(string masteryId)
	{
		List<MasteryLevel> masteryLevels;
		if (masteryId == null || !levels.TryGetValue(masteryId, out masteryLevels))
		{
			return 0;
		}

		int points = GetMasterPoints(masteryId);
		int level = 0;
		while (level < masteryLevels.Count - 1 && points >= masteryLevels[level].target)
		{
			++level;
		}
		return level;
	}

	/// <summary>
	/// How far the points are from the current level to the next, from 0 to 1 (1 on the last
	/// level).
	/// </summary>
	public float GetLevelPercent(string masteryId)
	{
		List<MasteryLevel> masteryLevels;
		if (masteryId == null || !levels.TryGetValue(masteryId, out masteryLevels))
		{
			return 0f;
		}

		int level = GetMasteryLevel(masteryId);
		if (level >= masteryLevels.Count - 1)
		{
			return 1f;
		}

		int start = level > 0 ? masteryLevels[level - 1].target : 0;
		int end = masteryLevels[level].target;
		return end > start ? Mathf.Clamp01((float)(GetMasterPoints(masteryId) - start) / (end - start)) : 1f;
	}

	/// <summary>
	/// The definition of the given level of a mastery (levels count from 1), or null.
	/// </summary>
	public MasteryLevel GetMasteryLevelInfo(string masteryId, int level)
	{
		List<MasteryLevel> masteryLevels;
		if (masteryId == null || !levels.TryGetValue(masteryId, out masteryLevels) || level < 1 || level > masteryLevels.Count)
		{
			return null;
		}
		return masteryLevels[level - 1];
	}

	/// <summary>
	/// Whether the given level (counted from 1) is the mastery's last.
	/// </summary>
	public bool MaxLevel(string masteryId, int level)
	{
		List<MasteryLevel> masteryLevels;
		return masteryId != null && levels.TryGetValue(masteryId, out masteryLevels) && level >= masteryLevels.Count;
	}

	/// <summary>
	/// The mastery's icon ("mastery_&lt;id&gt;" from the icon cache); null when there is none.
	/// </summary>
	public Sprite GetMasterySprite(string masteryId, MasteryDef mastery)
	{
		CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		return iconCache != null ? iconCache.GetIconFromCache(PointsVariablePrefix + masteryId) : null;
	}
}
