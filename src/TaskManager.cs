using System;
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.Objects;

/// <summary>
/// The game's task component: the tap-to-progress tasks of scenes, projects, pets and group gigs.
/// Task categories are started and ended per scene, tasks are registered when their scene
/// places them, and their saved state is kept; group gig tasks report option opens, clicks and
/// completions to the gig manager through the events.
/// </summary>
public class TaskManager : gtTaskManager
{
	/// <summary>Raised when the options of a group gig task are opened.</summary>
	public event Action<GigTask> OnGigTaskOptionsOpened = delegate { };

	/// <summary>Raised when an option of a group gig task is clicked; the gig manager answers through the callback.</summary>
	public event Action<GigTask, gtTaskOption, GigManager.ServerCallResponse> OnGigTaskOptionClicked = delegate { };

	/// <summary>Raised when an option of a group gig task completes; the gig manager answers through the callback.</summary>
	public event Action<GigTask, gtTaskOption, GigManager.ServerCallResponse> OnGigTaskOptionCompleted = delegate { };

	/// <summary>The task whose options are open, if any.</summary>
	public TaskUIObject CurrentlyOpenTask { get; set; }

	#region Categories

	/// <summary>
	/// Starts a task category in a scene (a project's tasks), showing at most displayAmt of its
	/// tasks at a time.
	/// </summary>
	public void StartCategory(TaskTypes taskType, string sceneName, string categoryId, int displayAmt)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Whether the scene's task category should end when the player leaves the scene.
	/// </summary>
	public bool ShouldEndSceneCategory(string locationId, string categoryId)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Ends the scene's task category and everything started with it.
	/// </summary>
	public void EndCategory(string locationId, string categoryId)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Ends only the scene's task category itself, keeping the tasks' saved state.
	/// </summary>
	public void EndCategoryOnly(string locationId, string categoryId)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The task definitions of a category in a scene.
	/// </summary>
	public List<TaskDefinition> GetTaskDefinitions(string categoryId, string sceneName)
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Tasks

	/// <summary>
	/// Registers tasks placed in a location; activate says whether they start active.
	/// </summary>
	public void RegisterTasks(gtLocationData location, gtTask[] tasks, bool activate)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The registered task with this id, or null.
	/// </summary>
	public gtTask GetTaskById(string taskId)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Loads the task's saved state into it.
	/// </summary>
	public void GetTaskSaveData(gtTask task)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Attaches (or with attach false, detaches) the task manager's handlers to the task's events.
	/// </summary>
	public void AttachTaskEvents(gtTask task, bool attach = true)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The registered tasks as text (console "ptasks").
	/// </summary>
	public string DebugPrintTasks()
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Group gigs

	public GigTask GetGigTask(string taskId)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Makes exactly the group gig tasks with these ids active.
	/// </summary>
	public void SetGigTasksActive(List<string> activeTaskIds)
	{
		throw new NotImplementedException();
	}

	#endregion
}
