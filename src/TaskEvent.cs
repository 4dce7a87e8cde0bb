using System.Collections.Generic;

/// <summary>
/// The game event a task option raises when it completes ("event": {"name", "params"}), handed to
/// gtGameManager.HandledGameEvent.
/// </summary>
public class TaskEvent
{
	public string Name { get; set; }
	public List<object> EventParams { get; set; }
}
