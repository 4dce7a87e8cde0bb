/// <summary>
/// A variable-table change made by a quest outcome.
/// </summary>
public class QuestVarChangeData
{
	public VarChangeType changeType;
	public string variableName;
	public int variableValue;
}
