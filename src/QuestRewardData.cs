/// <summary>
/// One reward of a quest outcome: what is given ("cash", "gems", an item id...) and how much.
/// </summary>
public class QuestRewardData
{
	public string rewardId;
	public int rewardAmount;
}
