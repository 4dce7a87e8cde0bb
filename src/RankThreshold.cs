/// <summary>
/// A most-followed leaderboard rank the player can pass, and what passing it pays.
/// </summary>
public class RankThreshold
{
	public int rankToPass;
	public int energyReward;
	public int cashReward;
	public int gemsReward;
}
