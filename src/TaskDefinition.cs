using System.Collections.Generic;
using pellaNo.GameSystems;

/// <summary>
/// A task as defined in the task data: its id, the category and scene marker it belongs to, its
/// options and how many of them are shown at once.
/// </summary>
public class TaskDefinition
{
	public string TaskId { get; set; }
	public string CategoryId { get; set; }
	public string MarkerName { get; set; }
	public List<gtTaskOption> TaskOptions { get; set; }
	public int VisibleOptions { get; set; }
}
