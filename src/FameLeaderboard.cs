using System;
using System.Collections.Generic;
using System.Linq;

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

	/// <summary>
	/// Ranks the player and the NPCs the player knows (contacts and social friends) by fame, notes
	/// how each moved, and tells listeners when the player's rank changed (up, past an NPC) or passed
	/// a rank threshold.
	/// </summary>
	public void RefreshLeaderboard()
	{
		Player player = GameManager.Instance.GetGtComponent<Player>();
		NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
		FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();
		if (player == null || npcManager == null || fameManager == null)
		{
			return;
		}

		string playerId = player.PlayerId ?? string.Empty;
		List<LeaderboardItemData> ranked = new List<LeaderboardItemData>();
		ranked.Add(new LeaderboardItemData { npcId = playerId, npcName = player.FriendRecord.Name ?? string.Empty, npcFame = fameManager.PlayerFame });
		foreach (NPC npc in npcManager.Contacts.Concat(npcManager.Friends).Distinct())
		{
			ranked.Add(new LeaderboardItemData { npcId = npc.UniqueId, npcName = npc.Name ?? string.Empty, npcFame = npc.Fame });
		}
		// The player goes before NPCs of equal fame.
		ranked = ranked.OrderByDescending(item => item.npcFame).ThenBy(item => item.npcId == playerId ? 0 : 1).ToList();

		int oldPlayerRank = IndexOf(leaderboard, playerId);
		for (int i = 0; i < ranked.Count; i++)
		{
			int oldRank = IndexOf(leaderboard, ranked[i].npcId);
			ranked[i].positionChange = oldRank < 0 || oldRank == i ? PositionChange.Neutral
				: (i < oldRank ? PositionChange.Increase : PositionChange.Decrease);
		}

		leaderboard.Clear();
		leaderboard.AddRange(ranked);

		int newPlayerRank = IndexOf(leaderboard, playerId);
		if (oldPlayerRank < 0 || newPlayerRank >= oldPlayerRank)
		{
			return;
		}

		gtLogger.Log("fame", "Player rank {0} to {1}.", oldPlayerRank + 1, newPlayerRank + 1);
		OnPlayerRankChanged(oldPlayerRank, newPlayerRank);
		foreach (RankThreshold threshold in fameManager.RankThresholds)
		{
			if (newPlayerRank <= threshold.rankToPass && threshold.rankToPass < oldPlayerRank)
			{
				OnPlayerPassedRank(oldPlayerRank, newPlayerRank);
				break;
			}
		}
	}

	/// <summary>The id of whoever is at the rank (0 the top), or null.</summary>
	public string GetCharacterIdAtRank(int rank)
	{
		return rank >= 0 && rank < leaderboard.Count ? leaderboard[rank].npcId : null;
	}

	/// <summary>
	/// Collects the reward of the rank threshold, once: its energy, cash and gems drop as pickups.
	/// </summary>
	public void RankCollected(int rank)
	{
		FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();
		RankThreshold threshold = fameManager.RankThresholds.Find(t => t.rankToPass == rank);
		if (threshold == null || rankCollectedStatus.Contains(rank))
		{
			gtLogger.LogWarning("fame", "Rank {0} has no reward to collect.", rank + 1);
			return;
		}

		rankCollectedStatus.Add(rank);
		RewardManager rewardManager = GameManager.Instance.GetGtComponent<RewardManager>();
		AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
		UnityEngine.Vector3 position = UnityEngine.Camera.main != null ? UnityEngine.Camera.main.transform.position : UnityEngine.Vector3.zero;
		if (threshold.energyReward > 0)
		{
			rewardManager.GenerateReward(position, "energy", threshold.energyReward, string.Empty, true);
		}
		if (threshold.gemsReward > 0)
		{
			rewardManager.GenerateReward(position, "gems", threshold.gemsReward, string.Empty, true);
			analytics.LogCurrencySource(threshold.gemsReward, Zenmetor.ZenmetorAnalytic.CurrencySourceType.HC_SOURCE, "Game", "rank_threshold");
		}
		if (threshold.cashReward > 0)
		{
			rewardManager.GenerateReward(position, "cash", threshold.cashReward, string.Empty, true);
			analytics.LogCurrencySource(threshold.cashReward, Zenmetor.ZenmetorAnalytic.CurrencySourceType.SC_SOURCE, "Game", "rank_threshold");
		}
		gtLogger.Log("fame", "Rank {0} reward collected.", rank + 1);
	}

	static int IndexOf(List<LeaderboardItemData> list, string id)
	{
		return list.FindIndex(item => item.npcId == id);
	}
}
