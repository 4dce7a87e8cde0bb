/// <summary>
/// The state a project's variable is set to (gtProjectManager.SetProjectVariable).
/// </summary>
public enum ProjectVariable
{
	/// <summary>
	/// The project has been started. 0, a variable's value before it is ever set, stays free for
	/// "not started".
	/// </summary>
	InProgress = 1
}
