using System.Collections.Generic;

namespace pellaNo.Manager
{
	/// <summary>
	/// A quest definition: its name, its goals in order, what succeeding gives, and its timing (a
	/// fail time in seconds after the start, or an absolute Unix time when absoluteTime is set;
	/// 0 = no time limit). hidePopup skips the quest-complete popup; a lowPriority quest does not
	/// become the current quest over another one.
	/// </summary>
	public class QuestData
	{
		public string questName = string.Empty;

		public List<QuestGoalData> questGoals = new List<QuestGoalData>();

		public QuestOutcomeData successOutcome = new QuestOutcomeData();

		public uint failTime;

		public bool absoluteTime;

		public bool hidePopup;

		public bool lowPriority;
	}
}
