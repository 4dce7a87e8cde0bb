/*
 * Adds level and fame ranges to a task option's requirements and, on completion, refreshes quest
 * chat windows and awards one point of the option's mastery if one is set.
 */
using pellaNo.GameSystems;
using UnityEngine;

public class TaskOption : gtTaskOption
{
	public override void CompleteTaskOption(Vector3 rewardPosition, gtTask task)
	{
		base.CompleteTaskOption(rewardPosition, task);

        GameManager.Instance.GetGtComponent<QuestManager>().RefreshAllChatWindows();

        if (!string.IsNullOrEmpty(Mastery))
		{
			MasteryManager masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();
			if (masteryManager)
			{
				masteryManager.AwardMastery(Mastery, 1);
			}
		}
	}

	public override bool PassVarReqs()
	{
		// A limit of zero or below means no bound on that side: MinLevel 5 with MaxLevel 0 locks
		// the option only below level 5.
		return base.PassVarReqs() && !IsLevelLocked() && !IsFameLocked();
	}

	private bool IsLevelLocked()
	{
		Player player = GameManager.Instance.GetGtComponent<Player>();
		return (MinLevel > 0 && MinLevel > player.Data.CurrentLevel) ||
			   (MaxLevel > 0 && MaxLevel < player.Data.CurrentLevel);
	}

	private bool IsFameLocked()
	{
		FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();
		return (MinFame > 0 && MinFame > fameManager.PlayerFame) ||
			   (MaxFame > 0 && MaxFame < fameManager.PlayerFame);
	}
}
