using UnityEngine;

/// <summary>
/// A reward drop waiting to be spawned (saved in the "RewardManager" bucket): what to spawn, how
/// many, where on screen, and extra data for the reward.
/// </summary>
public class DelayedRewardData
{
	public string toSpawnName = string.Empty;
	public int toSpawnAmount;
	public Vector2 toSpawnPosition;
	public string extraData = string.Empty;
}
