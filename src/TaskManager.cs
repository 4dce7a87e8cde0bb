using System;
using System.Collections.Generic;
using UnityEngine;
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

	const string SaveDataId = "TaskManager";
	const int currentSaveVersion = 1;
	const string TasksKey = "tasks";

	/// <summary>
	/// The task definitions (tasks.json): an object of task categories, each a list of tasks with
	/// task_id, marker_name, visible_options and options (the gtTaskOption keys).
	/// </summary>
	[SerializeField]
	private TextAsset tasksJson = null;

	/// <summary>Task definitions by category id.</summary>
	private readonly Dictionary<string, List<TaskDefinition>> categories = new Dictionary<string, List<TaskDefinition>>();

	/// <summary>Tasks placed in the current scene.</summary>
	private readonly List<gtTask> registeredTasks = new List<gtTask>();

	/// <summary>Categories started per location id.</summary>
	private readonly Dictionary<string, List<string>> startedCategories = new Dictionary<string, List<string>>();

	/// <summary>The tasks' saved state by task id.</summary>
	private Dictionary<string, object> savedTasks = new Dictionary<string, object>();

	private SaveFile saveData;

	protected override void OnAwake()
	{
		base.OnAwake();
		ParseTasksJson();
	}

	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();

		SaveGameManager saveMan = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> loadedData = saveMan.GetSaveData(SaveDataId) as Dictionary<string, object>;
		if (loadedData != null && loadedData.ContainsKey("META") && new SaveMetaData((Dictionary<string, object>)loadedData["META"]).Version == currentSaveVersion
			&& loadedData.ContainsKey(TasksKey))
		{
			savedTasks = loadedData[TasksKey] as Dictionary<string, object> ?? savedTasks;
		}

		saveData = new SaveFile(new SaveMetaData(SaveDataId, currentSaveVersion));
		saveData.AddToSave(TasksKey, savedTasks);
		saveMan.OnGameSaveHighestTriggered += OnSaveTriggered;
	}

	public override void OnPreSceneChange(gtLocationData sceneData)
	{
		base.OnPreSceneChange(sceneData);
		registeredTasks.Clear();
	}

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
		List<string> started;
		if (startedCategories.TryGetValue(locationId, out started))
		{
			started.Remove(categoryId);
		}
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
	/// <summary>
	/// A task placed without a definition (a pet's feed task) takes the one made for the marker it
	/// sits on, from the location's task category first.
	/// </summary>
	public void RegisterTasks(gtLocationData location, gtTask[] tasks, bool activate)
	{
		for (int i = 0; i < tasks.Length; i++)
		{
			gtTask task = tasks[i];
			if (task.Definition == null)
			{
				task.Definition = FindDefinitionForMarker(location.taskCatagory, task.gameObject.name);
			}
			if (!registeredTasks.Contains(task))
			{
				registeredTasks.Add(task);
			}
			if (activate)
			{
				task.SetActive(true);
			}
		}
	}

	/// <summary>
	/// The registered task with this id, or null.
	/// </summary>
	public gtTask GetTaskById(string taskId)
	{
		return registeredTasks.Find(task => task != null && task.Definition != null && task.Definition.TaskId == taskId);
	}

	/// <summary>
	/// Loads the task's saved state into it.
	/// </summary>
	public void GetTaskSaveData(gtTask task)
	{
		object saved;
		savedTasks.TryGetValue(task.Definition.TaskId, out saved);
		task.LoadDataFromSave(saved as Dictionary<string, object>);
	}

	/// <summary>
	/// Attaches (or with attach false, detaches) the task manager's handlers to the task's events.
	/// </summary>
	public void AttachTaskEvents(gtTask task, bool attach = true)
	{
		if (task == null)
		{
			return;
		}
		if (attach)
		{
			task.OnTaskProgressed += SaveTaskState;
			task.OnTaskCooldownUpdate += SaveTaskState;
		}
		else
		{
			task.OnTaskProgressed -= SaveTaskState;
			task.OnTaskCooldownUpdate -= SaveTaskState;
			registeredTasks.Remove(task);
		}
	}

	private TaskDefinition FindDefinitionForMarker(string categoryId, string markerName)
	{
		List<TaskDefinition> definitions;
		if (categoryId != null && categories.TryGetValue(categoryId, out definitions) && definitions.Exists(definition => definition.MarkerName == markerName))
		{
			return definitions.Find(definition => definition.MarkerName == markerName);
		}
		foreach (List<TaskDefinition> category in categories.Values)
		{
			TaskDefinition found = category.Find(definition => definition.MarkerName == markerName);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	private void SaveTaskState(gtTask task)
	{
		savedTasks[task.Definition.TaskId] = task.SaveData.GetDataAsDictionary();
		if (saveData != null)
		{
			saveData.UpdateInSave(TasksKey, savedTasks);
		}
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

	#region Data

	private bool OnSaveTriggered(string bucket)
	{
		if (saveData != null)
		{
			bool wasDirty = saveData.Dirty;
			if (saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
				return true;
			}
		}

		gtLogger.LogWarning("TaskManager", "Failed to finalize save data!");
		return false;
	}

	private void ParseTasksJson()
	{
		if (tasksJson == null)
		{
			gtLogger.LogError("tasks", "TaskManager is missing a tasks json reference in the inspector.");
			return;
		}

		Dictionary<string, object> data = MiniJSON.Json.Deserialize(tasksJson.text) as Dictionary<string, object>;
		if (data == null)
		{
			gtLogger.LogError("tasks", "{0} is not a JSON object of task categories.", tasksJson.name);
			return;
		}

		foreach (KeyValuePair<string, object> category in data)
		{
			List<TaskDefinition> definitions = new List<TaskDefinition>();
			foreach (object taskObj in (category.Value as List<object>) ?? new List<object>())
			{
				Dictionary<string, object> taskData = (Dictionary<string, object>)taskObj;
				TaskDefinition definition = new TaskDefinition();
				definition.TaskId = Convert.ToString(taskData["task_id"]);
				definition.CategoryId = category.Key;
				definition.MarkerName = taskData.ContainsKey("marker_name") ? Convert.ToString(taskData["marker_name"]) : string.Empty;
				definition.TaskOptions = new List<gtTaskOption>();
				foreach (object optionObj in (taskData["options"] as List<object>) ?? new List<object>())
				{
					definition.TaskOptions.Add(ParseOption((Dictionary<string, object>)optionObj));
				}
				definition.VisibleOptions = taskData.ContainsKey("visible_options") ? Convert.ToInt32(taskData["visible_options"]) : definition.TaskOptions.Count;
				definitions.Add(definition);
			}
			categories[category.Key] = definitions;
		}
	}

	private static gtTaskOption ParseOption(Dictionary<string, object> optionData)
	{
		TaskOption option = new TaskOption();
		object value;
		if (optionData.TryGetValue(gtTaskOption.TitleKey, out value))
		{
			option.Text = Convert.ToString(value);
		}
		if (optionData.TryGetValue(gtTaskOption.TotalClicksKey, out value))
		{
			option.TotalClicksRequired = Convert.ToInt32(value);
		}
		if (optionData.TryGetValue(gtTaskOption.CooldownKey, out value))
		{
			option.Cooldown = Convert.ToInt32(value);
		}
		Dictionary<string, object> costs = optionData.TryGetValue(gtTaskOption.CostsKey, out value) ? value as Dictionary<string, object> : null;
		if (costs != null)
		{
			option.PerClickCosts = ParseCurrencies(costs, gtTaskOption.PerClickCostsKey);
			option.FirstTimeCosts = ParseCurrencies(costs, gtTaskOption.FirstTimeCostsKey);
		}
		return option;
	}

	/// <summary>The currencies under key: an object of currency name to amount.</summary>
	private static List<TaskCurrency> ParseCurrencies(Dictionary<string, object> data, string key)
	{
		List<TaskCurrency> currencies = new List<TaskCurrency>();
		object value;
		Dictionary<string, object> amounts = data.TryGetValue(key, out value) ? value as Dictionary<string, object> : null;
		if (amounts != null)
		{
			foreach (KeyValuePair<string, object> amount in amounts)
			{
				currencies.Add(new TaskCurrency(amount.Key, Convert.ToInt32(amount.Value)));
			}
		}
		return currencies;
	}

	#endregion
}
