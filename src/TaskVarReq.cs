using System.Collections.Generic;

/// <summary>
/// A variable-table requirement of a task option ("var_reqs"): the variable must lie in one of the
/// inclusive ranges, given as pairs of min and max in Ranges.
/// </summary>
public class TaskVarReq
{
	public string Name { get; set; }
	public List<int> Ranges { get; set; }
}
