using System.Collections.Generic;

/// <summary>
/// What happens when a quest starts or succeeds or a chat option is chosen: the outcome events to
/// raise (QuestManager's outcome handler reads them), the rewards to give and the variables to
/// change.
/// </summary>
public class QuestOutcomeData
{
	public List<QuestEventData> outcomeEvents = new List<QuestEventData>();
	public List<QuestRewardData> outcomeRewards = new List<QuestRewardData>();
	public List<QuestVarChangeData> outcomeVarChanges = new List<QuestVarChangeData>();
}
