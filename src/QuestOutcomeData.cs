using System.Collections.Generic;

/// <summary>
/// What happens when a quest succeeds or a chat option is chosen: the outcome events to raise
/// (QuestManager's outcome handler reads them) and the rewards to give.
/// </summary>
public class QuestOutcomeData
{
	public List<QuestEventData> outcomeEvents = new List<QuestEventData>();
	public List<QuestRewardData> outcomeRewards = new List<QuestRewardData>();
}
