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
}
