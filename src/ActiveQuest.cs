using System.Collections.Generic;

/// <summary>
/// A running quest: the quest definition it follows, its goals in order, when it started and
/// whether all of its goals are done.
/// </summary>
public class ActiveQuest
{
	public string questIdentifier;
	public pellaNo.Manager.QuestData linkedQuest;
	public string extraData = string.Empty;
	public uint startTime;
	public bool goalsComplete;

	private readonly List<ActiveGoal> goals = new List<ActiveGoal>();

	public List<ActiveGoal> activeGoals
	{
		get { return goals; }
	}
}
