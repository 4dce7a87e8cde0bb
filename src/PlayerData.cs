using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.GameSystems;

/// <summary>
/// The player's values, level and energy (gtPlayerData), with the level-up notifications the game
/// hangs its reactions on: OnLevelPrePopup just before the level-up popup shows, OnLevelPostPopup
/// with the level's rewards once it has closed.
/// </summary>
public class PlayerData : gtPlayerData
{
	/// <summary>
	/// Called just before the level-up popup opens.
	/// </summary>
	public delegate void LevelUpPrePopup();

	public event LevelUpPrePopup OnLevelPrePopup = delegate {};

	public event Action<List<LevelReward>> OnLevelPostPopup = delegate {};

	public PlayerData(TextAsset levelUpTable) : base(levelUpTable)
	{
	}

	/// <summary>
	/// A level reached shows its level-up popup (OnLevelPrePopup just before it opens); once it closes,
	/// OnLevelPostPopup hands out the level's rewards (dropped at the avatar, paid when picked up) and the
	/// next level is checked. Where the popup shows nothing (a UI-screen location) the level waits for the
	/// next check; ignorePopup reaches it without the popup.
	/// </summary>
	public override bool LevelUpCheck(bool ignorePopup = false)
	{
		PlayerLevelData current = CurrentLevelData;
		if (current == null || current.IsMaxLevel || GetValue("xp") < current.XpCutoff)
		{
			return false;
		}
		PlayerLevelData data = NextLevelData;
		if (!ignorePopup && !GameManager.Instance.GetGtComponent<PopupManager>().PopupLevelup(data, popup => LevelReached(data), OnLevelPrePopup))
		{
			return false;
		}
		SetCurrentLevel(CurrentLevel + 1);
		if (ignorePopup)
		{
			LevelReached(data);
		}
		return true;
	}

	void LevelReached(PlayerLevelData data)
	{
		OnLevelPostPopup(data.Rewards);
		LevelUpCheck();
	}
}
