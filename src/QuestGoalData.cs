using System.Collections.Generic;

/// <summary>
/// One goal of a quest definition: what it is called, the category of progress that counts for it
/// (e.g. "task", "location", "trigger") with the ids that must match (hashData), how many times it
/// must be done and where it is done.
/// </summary>
public class QuestGoalData
{
	public string goalName;
	public string localizedName;
	public string goalCategory;
	public string goalLocation;
	public List<string> hashData = new List<string>();

	/// <summary>A goal is done once unless its definition asks for more.</summary>
	public int timesToComplete = 1;
}
