using System;
using System.Collections.Generic;

/// <summary>
/// The most-followed leaderboard: NPCs ranked by fame around the player, which ranks' rewards have
/// been collected, and events when the player changes rank or passes a rank threshold.
/// </summary>
public class FameLeaderboard
{
	public enum PositionChange
	{
		Neutral,
		Increase,
		Decrease
	}

	/// <summary>
	/// One NPC row of the leaderboard and how its position moved since the last refresh.
	/// </summary>
	public class LeaderboardItemData
	{
		public string npcId;
		public string npcName;
		public double npcFame;
		public PositionChange positionChange = PositionChange.Neutral;
	}

	/// <summary>Raised with (old rank, new rank) when the player's rank changes.</summary>
	public event Action<int, int> OnPlayerRankChanged = delegate { };

	/// <summary>Raised with (old rank, new rank) when the player passes a rank threshold.</summary>
	public event Action<int, int> OnPlayerPassedRank = delegate { };

	private readonly List<LeaderboardItemData> leaderboard = new List<LeaderboardItemData>();
	private readonly List<int> rankCollectedStatus = new List<int>();

	public List<LeaderboardItemData> Leaderboard
	{
		get { return leaderboard; }
	}

	/// <summary>Ranks whose threshold reward has been collected.</summary>
	public List<int> RankCollectedStatus
	{
		get { return rankCollectedStatus; }
	}

	public void RefreshLeaderboard()
	{
		throw new NotImplementedException();
	}

	public string GetCharacterIdAtRank(int rank)
	{
		throw new NotImplementedException();
	}

	public void RankCollected(int rank)
	{
		throw new NotImplementedException();
	}
}
