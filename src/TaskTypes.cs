/// <summary>
/// What started a task category (TaskManager.StartCategory).
/// </summary>
public enum TaskTypes
{
	/// <summary>The tasks of a project's scene, started with the project.</summary>
	Project
}
