using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.GameSystems;
using pellaNo.Objects;

/// <summary>
/// Achievements ("masteries"): points the player earns per mastery (selfie, hair, dates, ...),
/// the levels those points reach, each level's rewards, and the mastery icons.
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
	}

	readonly Dictionary<string, MasteryDef> masteries = new Dictionary<string, MasteryDef>();

	/// <summary>The masteries by id.</summary>
	public Dictionary<string, MasteryDef> Masteries
	{
		get { return masteries; }
	}

	/// <summary>
	/// Adds points to a mastery; reaching a new level pays its rewards and tells the player.
	/// </summary>
	public void AwardMastery(string masteryId, int points)
	{
		throw new NotImplementedException();
	}

	public int GetMasterPoints(string masteryId)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The mastery's current level; 0 until its first level is reached.
	/// </summary>
	public int GetMasteryLevel(string masteryId)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// How far the points are from the current level to the next, from 0 to 1.
	/// </summary>
	public float GetLevelPercent(string masteryId)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The definition of the given level of a mastery (levels count from 1), or null.
	/// </summary>
	public MasteryLevel GetMasteryLevelInfo(string masteryId, int level)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Whether the given level is the mastery's last.
	/// </summary>
	public bool MaxLevel(string masteryId, int level)
	{
		throw new NotImplementedException();
	}

	public Sprite GetMasterySprite(string masteryId, MasteryDef mastery)
	{
		throw new NotImplementedException();
	}
}
