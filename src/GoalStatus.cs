/// <summary>
/// State of a quest goal. Saved as its integer value (QuestManager "GoalStatus").
/// </summary>
public enum GoalStatus
{
	Incomplete = 0,
	Current = 1,
	Complete = 2
}
