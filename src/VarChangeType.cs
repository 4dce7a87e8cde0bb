/// <summary>
/// How a quest outcome changes a variable: Change adds to its current value, Set replaces it.
/// </summary>
public enum VarChangeType
{
	Change,
	Set
}
