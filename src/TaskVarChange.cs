/// <summary>
/// A variable-table change made when a task option completes ("var_changes"): Type "set" writes
/// Amount, "change" adds it.
/// </summary>
public class TaskVarChange
{
	public string Name { get; set; }
	public string Type { get; set; }
	public int Amount { get; set; }
}
