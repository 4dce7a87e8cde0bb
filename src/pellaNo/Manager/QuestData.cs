using System.Collections.Generic;

namespace pellaNo.Manager
{
	/// <summary>
	/// A quest definition: its name, its goals in order, what succeeding gives, and its timing (a
	/// fail time in seconds after the start, or an absolute Unix time when absoluteTime is set;
	/// 0 = no time limit). hidePopup skips the quest-complete popup; a lowPriority quest does not
	/// become the current quest over another one. A quest with requirements starts by itself once
	/// the variables meet them and the player is at its start location (any location when empty);
	/// one without is started by the game. startOutcome runs when it starts.
	/// </summary>
	public class QuestData
	{
		public string questName = string.Empty;

		public List<QuestGoalData> questGoals = new List<QuestGoalData>();

		public QuestOutcomeData successOutcome = new QuestOutcomeData();

		public QuestOutcomeData startOutcome = new QuestOutcomeData();

		public List<ChatRequirementItem> requirements = new List<ChatRequirementItem>();

		public string startLocation = string.Empty;

		public uint failTime;

		public bool absoluteTime;

		public bool hidePopup;

		public bool lowPriority;
	}
}
