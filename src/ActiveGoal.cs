/// <summary>
/// One goal of a running quest: the goal definition it tracks, its status and how far it has
/// progressed. Only the status and progress are saved; the link is filled in after loading.
/// </summary>
public class ActiveGoal
{
	public QuestGoalData linkedGoal;
	public GoalStatus currentStatus = GoalStatus.Incomplete;
	public int progressCount;
}
