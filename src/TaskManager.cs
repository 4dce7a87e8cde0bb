using System;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using UnityEngine;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;

/// <summary>
/// The game's task component: the tap-to-progress tasks of scenes, projects, pets and group gigs.
/// Task categories are started and ended per scene, tasks are registered when their scene
/// places them, and their saved state is kept; group gig tasks report option opens, clicks and
/// completions to the gig manager through the events.
/// </summary>
public class TaskManager : gtTaskManager
{
	const string SaveBucket = "TaskManager";
	const int CurrentSaveVersion = 1;
	const string TasksKey = "tasks";

	const string TaskIdKey = "task_id";
	const string MarkerNameKey = "marker_name";
	const string VisibleOptionsKey = "visible_options";
	const string OptionsKey = "options";

	/// <summary>
	/// The task definitions (tasks.json): each task category id holds its tasks, each with its id
	/// ("task_id"), the scene marker it stands on ("marker_name"), how many of its options show at
	/// once ("visible_options") and its options ("options", in the keys gtTaskOption names). A task
	/// some option names as its target is a child task: it stands only in its chain.
	/// </summary>
	[SerializeField]
	private TextAsset tasksJson = null;

	/// <summary>The bubble a task shows on its marker.</summary>
	[SerializeField]
	private TaskUIObject taskObjectPrefab = null;

	/// <summary>A running task category: the location it runs in and how it was started.</summary>
	class ActiveCategory
	{
		public string LocationId;
		public string CategoryId;
		public int DisplayAmt;
		public bool FromProject;
	}

	Dictionary<string, object> categoryDefinitions = new Dictionary<string, object>();
	readonly List<ActiveCategory> activeCategories = new List<ActiveCategory>();

	/// <summary>The tasks this manager placed from their categories (shown again when their cooldown ends).</summary>
	readonly List<gtTask> categoryTasks = new List<gtTask>();

	/// <summary>The saved state of every task, by task id.</summary>
	Dictionary<string, object> savedTasks = new Dictionary<string, object>();
	SaveFile saveData;

	/// <summary>Raised when the options of a group gig task are opened.</summary>
	public event Action<GigTask> OnGigTaskOptionsOpened = delegate { };

	/// <summary>Raised when an option of a group gig task is clicked; the gig manager answers through the callback.</summary>
	public event Action<GigTask, gtTaskOption, GigManager.ServerCallResponse> OnGigTaskOptionClicked = delegate { };

	/// <summary>Raised when an option of a group gig task completes; the gig manager answers through the callback.</summary>
	public event Action<GigTask, gtTaskOption, GigManager.ServerCallResponse> OnGigTaskOptionCompleted = delegate { };

	/// <summary>The task whose options are open, if any.</summary>
	public TaskUIObject CurrentlyOpenTask { get; set; }

	#region Component

	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();

		categoryDefinitions = new Dictionary<string, object>();
		if (tasksJson == null)
		{
			gtLogger.LogError("tasks", "TaskManager is missing a tasks json reference in the inspector.");
		}
		else
		{
			categoryDefinitions = Json.Deserialize(tasksJson.text) as Dictionary<string, object>;
			if (categoryDefinitions == null)
			{
				gtLogger.LogError("tasks", "{0} is not a JSON object of task categories.", tasksJson.name);
				categoryDefinitions = new Dictionary<string, object>();
			}
		}

		SaveGameManager saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> loadedData = saveGameManager.GetSaveData(SaveBucket) as Dictionary<string, object>;
		savedTasks = new Dictionary<string, object>();
		if (loadedData != null && loadedData.ContainsKey("META") && loadedData.ContainsKey(TasksKey))
		{
			SaveMetaData metaData = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
			if (metaData.Version == CurrentSaveVersion)
			{
				savedTasks = loadedData[TasksKey] as Dictionary<string, object> ?? savedTasks;
			}
		}

		saveData = new SaveFile(new SaveMetaData(SaveBucket, CurrentSaveVersion));
		saveData.AddToSave(TasksKey, savedTasks);
		saveGameManager.OnGameSaveHighestTriggered += OnSaveTriggered;
	}

	/// <summary>The tasks of the scene being left go with it.</summary>
	public override void OnPreSceneChange(gtLocationData sceneData)
	{
		base.OnPreSceneChange(sceneData);
		tasks.Clear();
		categoryTasks.Clear();
	}

	/// <summary>
	/// The player arrived: the location's own task category starts, and the tasks of every
	/// category running there are placed on their markers.
	/// </summary>
	public override void OnPostSceneChange(gtLocationData sceneData)
	{
		base.OnPostSceneChange(sceneData);

		CurrentlyOpenTask = null;
		if (sceneData == null)
		{
			return;
		}

		if (!string.IsNullOrEmpty(sceneData.taskCatagory) && FindCategory(sceneData.UniqueId, sceneData.taskCatagory) == null)
		{
			AddCategory(sceneData.UniqueId, sceneData.taskCatagory, int.MaxValue, false);
		}

		// A project running here since an earlier session (restored from the save) runs its category again.
		ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
		gtProjectManager.ProjectInstance project = projectManager != null ? projectManager.GetProjectInstanceForScene(sceneData.UniqueId) : null;
		for (int i = 0; project != null && i < project.ProjectDefinition.ProjectScenes.Count; ++i)
		{
			gtProjectManager.ProjectScene scene = project.ProjectDefinition.ProjectScenes[i];
			if (scene.SceneName == sceneData.UniqueId && !string.IsNullOrEmpty(scene.TaskCategory.CategoryId) && FindCategory(scene.SceneName, scene.TaskCategory.CategoryId) == null)
			{
				AddCategory(scene.SceneName, scene.TaskCategory.CategoryId, scene.TaskCategory.DisplayType == gtProjectManager.TaskDisplayType.Random ? scene.TaskCategory.DisplayAmt : int.MaxValue, true);
			}
		}

		for (int i = 0; i < activeCategories.Count; ++i)
		{
			if (activeCategories[i].LocationId == sceneData.UniqueId)
			{
				PlaceCategoryTasks(activeCategories[i]);
			}
		}
	}

	/// <summary>
	/// A hidden task comes back once it is available again (its cooldown is over, its
	/// requirements are met), unless it stands aside for a child of its chain.
	/// </summary>
	protected override void OnUpdate()
	{
		base.OnUpdate();

		for (int i = categoryTasks.Count - 1; i >= 0; --i)
		{
			gtTask task = categoryTasks[i];
			if (task == null || !tasks.Contains(task))
			{
				categoryTasks.RemoveAt(i);
				continue;
			}

			if (!task.IsActive() && !task.SaveData.isActiveChild && !task.IsDisabled() && task.IsAvailable())
			{
				task.ResetTaskOptions(false);
				task.SetActive(true);
				SaveTaskData(task);
			}
		}
	}

	#endregion

	#region Categories

	/// <summary>
	/// Starts a task category in a scene (a project's tasks), showing at most displayAmt of its
	/// tasks at a time.
	/// </summary>
	public void StartCategory(TaskTypes taskType, string sceneName, string categoryId, int displayAmt)
	{
		ActiveCategory category = FindCategory(sceneName, categoryId);
		if (category == null)
		{
			category = AddCategory(sceneName, categoryId, displayAmt, taskType == TaskTypes.Project);
		}

		gtLocation location = gtLocation.CurrentLocation;
		gtSceneManager sceneManager = GameManager.Instance.GetGtComponent<gtSceneManager>();
		if (location != null && location.Data != null && location.Data.UniqueId == sceneName && (sceneManager == null || !sceneManager.IsChangingScenes))
		{
			PlaceCategoryTasks(category);
		}
	}

	/// <summary>
	/// Whether the scene's task category should end when the player leaves the scene.
	/// </summary>
	public bool ShouldEndSceneCategory(string locationId, string categoryId)
	{
		// A project's category runs as long as the project.
		ActiveCategory category = FindCategory(locationId, categoryId);
		return category != null && !category.FromProject;
	}

	/// <summary>
	/// Ends the scene's task category and everything started with it.
	/// </summary>
	public void EndCategory(string locationId, string categoryId)
	{
		EndCategoryOnly(locationId, categoryId);

		for (int i = tasks.Count - 1; i >= 0; --i)
		{
			gtTask task = tasks[i];
			if (task != null && task.Definition != null && task.Definition.CategoryId == categoryId)
			{
				// Their state stays in the save for the next time the category starts.
				AttachTaskEvents(task, false);
				RemoveTask(task);
			}
		}
	}

	/// <summary>
	/// Ends only the scene's task category itself, keeping the tasks' saved state.
	/// </summary>
	public void EndCategoryOnly(string locationId, string categoryId)
	{
		ActiveCategory category = FindCategory(locationId, categoryId);
		if (category != null)
		{
			activeCategories.Remove(category);
			gtLogger.Log("tasks", "Task category {0} ended at {1}.", categoryId, locationId);
		}
	}

	/// <summary>
	/// The task definitions of a category in a scene.
	/// </summary>
	public List<TaskDefinition> GetTaskDefinitions(string categoryId, string sceneName)
	{
		List<TaskDefinition> definitions = new List<TaskDefinition>();
		object categoryData;
		if (string.IsNullOrEmpty(categoryId) || !categoryDefinitions.TryGetValue(categoryId, out categoryData) || !(categoryData is List<object>))
		{
			gtLogger.LogWarning("tasks", "No task definitions for category {0} (scene {1}).", categoryId, sceneName);
			return definitions;
		}

		foreach (object taskData in (List<object>)categoryData)
		{
			Dictionary<string, object> json = taskData as Dictionary<string, object>;
			if (json != null)
			{
				definitions.Add(ParseTaskDefinition(categoryId, json));
			}
		}

		return definitions;
	}

	ActiveCategory FindCategory(string locationId, string categoryId)
	{
		for (int i = 0; i < activeCategories.Count; ++i)
		{
			if (activeCategories[i].LocationId == locationId && activeCategories[i].CategoryId == categoryId)
			{
				return activeCategories[i];
			}
		}

		return null;
	}

	ActiveCategory AddCategory(string locationId, string categoryId, int displayAmt, bool fromProject)
	{
		ActiveCategory category = new ActiveCategory { LocationId = locationId, CategoryId = categoryId, DisplayAmt = displayAmt, FromProject = fromProject };
		activeCategories.Add(category);
		gtLogger.Log("tasks", "Task category {0} started at {1}.", categoryId, locationId);
		return category;
	}

	/// <summary>
	/// Places the category's tasks (not its child tasks, which stand only in their chains) on
	/// their markers of the current location, at most DisplayAmt of them, picked at random when
	/// there are more; a parent whose chain is under way brings back its child.
	/// </summary>
	void PlaceCategoryTasks(ActiveCategory category)
	{
		gtLocation location = gtLocation.CurrentLocation;
		if (location == null || location.mainScene == null)
		{
			return;
		}

		List<TaskDefinition> definitions = GetTaskDefinitions(category.CategoryId, category.LocationId);
		HashSet<string> childIds = new HashSet<string>();
		for (int i = 0; i < definitions.Count; ++i)
		{
			for (int j = 0; j < definitions[i].TaskOptions.Count; ++j)
			{
				if (!string.IsNullOrEmpty(definitions[i].TaskOptions[j].TaskTargetId))
				{
					childIds.Add(definitions[i].TaskOptions[j].TaskTargetId);
				}
			}
		}
		definitions.RemoveAll(definition => childIds.Contains(definition.TaskId) || FindTask(definition.TaskId) != null);

		while (definitions.Count > category.DisplayAmt)
		{
			definitions.RemoveAt(UnityEngine.Random.Range(0, definitions.Count));
		}

		for (int i = 0; i < definitions.Count; ++i)
		{
			TaskDefinition definition = definitions[i];
			gtMarker marker = location.mainScene.FindMarkerByName(definition.MarkerName);
			if (marker == null)
			{
				gtLogger.LogWarning("tasks", "Task {0} stands on marker {1}, which scene {2} lacks.", definition.TaskId, definition.MarkerName, category.LocationId);
				continue;
			}

			if (marker.GetComponent<gtTask>() != null)
			{
				gtLogger.LogWarning("tasks", "Marker {0} already holds a task; task {1} is not placed.", definition.MarkerName, definition.TaskId);
				continue;
			}

			gtTask task = CreateTask(definition, marker.gameObject, null);
			if (task.SaveData.isActiveChild)
			{
				foreach (KeyValuePair<string, object> saved in savedTasks)
				{
					Dictionary<string, object> childData = saved.Value as Dictionary<string, object>;
					if (childData != null && childData.ContainsKey(gtTask.ParentIdKey) && (childData[gtTask.ParentIdKey] as string) == definition.TaskId)
					{
						TaskDefinition childDefinition = LoadTaskDefinition(definition.CategoryId, saved.Key);
						if (childDefinition != null)
						{
							CreateTask(childDefinition, marker.gameObject, definition.TaskId);
						}
						break;
					}
				}
			}
		}
	}

	protected override TaskDefinition LoadTaskDefinition(string categoryId, string taskId)
	{
		List<TaskDefinition> definitions = GetTaskDefinitions(categoryId, string.Empty);
		return definitions.Find(definition => definition.TaskId == taskId);
	}

	#endregion

	#region Tasks

	protected override gtTask CreateTask(TaskDefinition definition, GameObject markerObject, string parentId)
	{
		// The tasks of a group gig's project are gig tasks.
		ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
		ProjectManager.ProjectInstance project = projectManager != null && gtLocation.CurrentLocation != null ? projectManager.GetProjectInstanceForScene(gtLocation.CurrentLocation.Data.UniqueId) : null;
		gtTask task = project != null && project.ProjectDefinition.IsCollab() ? markerObject.AddComponent<GigTask>() : markerObject.AddComponent<Task>();

		task.Definition = definition;
		task.ParentId = parentId;
		AttachTaskEvents(task);

		object saved;
		savedTasks.TryGetValue(definition.TaskId, out saved);
		task.Initialize(taskObjectPrefab, saved as Dictionary<string, object>);
		RegisterTasks(gtLocation.CurrentLocation.Data, new gtTask[] { task }, task.IsActive() && task.IsAvailable());
		if (task.IsActive() && !task.IsAvailable())
		{
			task.SetActive(false);
		}
		categoryTasks.Add(task);
		SaveTaskData(task);

		// The bubble is known by its task's id.
		for (int i = 0; i < markerObject.transform.childCount; ++i)
		{
			Transform child = markerObject.transform.GetChild(i);
			gtTaskUIObject taskObject = child.GetComponent<gtTaskUIObject>();
			if (taskObject == null && child.childCount > 0)
			{
				taskObject = child.GetChild(0).GetComponent<gtTaskUIObject>();
			}
			if (taskObject != null && taskObject.Task == task)
			{
				taskObject.name = definition.TaskId;
			}
		}

		return task;
	}

	/// <summary>
	/// Registers tasks placed in a location; activate says whether they start active. A task
	/// placed without a definition (a pet's feed task) takes the one made for the marker it sits
	/// on, from the location's task category first.
	/// </summary>
	public void RegisterTasks(gtLocationData location, gtTask[] tasks, bool activate)
	{
		for (int i = 0; i < tasks.Length; ++i)
		{
			gtTask task = tasks[i];
			if (task.Definition == null)
			{
				task.Definition = FindDefinitionForMarker(location.taskCatagory, task.gameObject.name);
			}

			if (!this.tasks.Contains(task))
			{
				this.tasks.Add(task);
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
		return FindTask(taskId);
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
		task.OnTaskProgressed -= SaveTaskData;
		task.OnTaskAdded -= SaveTaskData;
		task.OnTaskCooldownUpdate -= OnTaskCooldownUpdate;
		task.OnTaskComplete -= OnTaskComplete;
		task.OnTaskDestroyed -= OnTaskDestroyed;

		if (attach)
		{
			task.OnTaskProgressed += SaveTaskData;
			task.OnTaskAdded += SaveTaskData;
			task.OnTaskCooldownUpdate += OnTaskCooldownUpdate;
			task.OnTaskComplete += OnTaskComplete;
			task.OnTaskDestroyed += OnTaskDestroyed;
		}
		else
		{
			tasks.Remove(task);
		}
	}

	TaskDefinition FindDefinitionForMarker(string categoryId, string markerName)
	{
		TaskDefinition found = string.IsNullOrEmpty(categoryId) ? null : GetTaskDefinitions(categoryId, string.Empty).Find(definition => definition.MarkerName == markerName);
		foreach (string otherCategory in categoryDefinitions.Keys)
		{
			if (found == null)
			{
				found = GetTaskDefinitions(otherCategory, string.Empty).Find(definition => definition.MarkerName == markerName);
			}
		}

		return found;
	}

	/// <summary>
	/// The registered tasks as text (console "ptasks").
	/// </summary>
	public string DebugPrintTasks()
	{
		StringBuilder text = new StringBuilder();
		text.Append("<b>Task categories:</b>");
		for (int i = 0; i < activeCategories.Count; ++i)
		{
			text.AppendFormat(" {0} at {1}{2};", activeCategories[i].CategoryId, activeCategories[i].LocationId, activeCategories[i].FromProject ? " (project)" : string.Empty);
		}
		text.Append("\n<b>Tasks:</b>\n");

		uint now = gtTime.SecondsSince1970();
		for (int i = 0; i < tasks.Count; ++i)
		{
			gtTask task = tasks[i];
			if (task == null || task.Definition == null)
			{
				continue;
			}

			text.AppendFormat("\t{0} ({1}, {2}{3}): {4}\n", task.Definition.TaskId, task.Definition.CategoryId, task.Definition.MarkerName,
				string.IsNullOrEmpty(task.ParentId) ? string.Empty : ", child of " + task.ParentId, task.IsActive() ? "shown" : "hidden");
			for (int j = 0; j < task.Definition.TaskOptions.Count; ++j)
			{
				gtTaskOption option = task.Definition.TaskOptions[j];
				text.AppendFormat("\t\t{0}: {1}/{2} clicks{3}\n", option.Text, option.TotalClicks, option.TotalClicksRequired,
					option.IsFinishedCooldown() ? string.Empty : string.Format(", cooldown {0}s", option.CooldownTimer - now));
			}
		}

		return text.ToString();
	}

	void SaveTaskData(gtTask task)
	{
		if (!tasks.Contains(task) || task.Definition == null || task.SaveData == null)
		{
			return;
		}

		savedTasks[task.Definition.TaskId] = task.GetSaveDataDictionary();
		saveData.UpdateInSave(TasksKey, savedTasks);
	}

	/// <summary>A task that is no longer available (on cooldown, say) hides until it is.</summary>
	void OnTaskCooldownUpdate(gtTask task)
	{
		if (categoryTasks.Contains(task) && task.IsActive() && !task.IsAvailable())
		{
			task.SetActive(false);
		}

		SaveTaskData(task);
	}

	/// <summary>
	/// A completed child task with no further child ends its chain: it goes, and the parent
	/// comes back (once it is available).
	/// </summary>
	void OnTaskComplete(gtTask task)
	{
		if (string.IsNullOrEmpty(task.ParentId) || !tasks.Contains(task))
		{
			return;
		}

		gtTask parent = FindTask(task.ParentId);
		savedTasks.Remove(task.Definition.TaskId);
		saveData.UpdateInSave(TasksKey, savedTasks);
		RemoveTask(task);

		if (parent != null)
		{
			gtLogger.Log("tasks", "Task chain of {0} is complete.", parent.Definition.TaskId);
			parent.SaveData.isActiveChild = false;
			parent.ResetTaskOptions(false);
			if (parent.IsAvailable())
			{
				parent.SetActive(true);
			}
			SaveTaskData(parent);
		}
	}

	void OnTaskDestroyed(gtTask task)
	{
		tasks.Remove(task);
		categoryTasks.Remove(task);
		if (CurrentlyOpenTask != null && CurrentlyOpenTask.Task == task)
		{
			CurrentlyOpenTask = null;
		}
	}

	bool OnSaveTriggered(string bucket)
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

		gtLogger.LogWarning(SaveBucket, "Failed to finalize save data!");
		return false;
	}

	#endregion

	#region Definitions

	/// <summary>A task definition from its JSON, with fresh options (no clicks, no cooldown).</summary>
	TaskDefinition ParseTaskDefinition(string categoryId, Dictionary<string, object> json)
	{
		TaskDefinition definition = new TaskDefinition();
		definition.TaskId = ReadString(json, TaskIdKey);
		definition.CategoryId = categoryId;
		definition.MarkerName = ReadString(json, MarkerNameKey);
		definition.VisibleOptions = (int)ReadNumber(json, VisibleOptionsKey, 1);
		definition.TaskOptions = new List<gtTaskOption>();

		List<object> options = ReadValue(json, OptionsKey) as List<object>;
		if (options != null)
		{
			foreach (object optionData in options)
			{
				Dictionary<string, object> optionJson = optionData as Dictionary<string, object>;
				if (optionJson != null)
				{
					definition.TaskOptions.Add(ParseTaskOption(optionJson));
				}
			}
		}

		return definition;
	}

	gtTaskOption ParseTaskOption(Dictionary<string, object> json)
	{
		TaskOption option = new TaskOption();
		option.TaskTargetId = ReadString(json, gtTaskOption.TargetIdKey);
		option.Text = ReadString(json, gtTaskOption.TitleKey);
		option.MinLevel = (int)ReadNumber(json, gtTaskOption.MinLevelKey, 0);
		option.MaxLevel = (int)ReadNumber(json, gtTaskOption.MaxLevelKey, 0);
		option.MinFame = ReadNumber(json, gtTaskOption.MinFameKey, 0);
		option.MaxFame = ReadNumber(json, gtTaskOption.MaxFameKey, 0);
		option.TotalClicksRequired = (int)ReadNumber(json, gtTaskOption.TotalClicksKey, 1);
		option.Cooldown = (int)ReadNumber(json, gtTaskOption.CooldownKey, 0);
		option.FameReward = ReadNumber(json, gtTaskOption.FameRewardKey, 0);
		option.Mastery = ReadString(json, gtTaskOption.MasteryKey);

		Dictionary<string, object> costs = ReadValue(json, gtTaskOption.CostsKey) as Dictionary<string, object>;
		if (costs != null)
		{
			option.PerClickCosts = ReadCurrencies(costs, gtTaskOption.PerClickCostsKey);
			option.FirstTimeCosts = ReadCurrencies(costs, gtTaskOption.FirstTimeCostsKey);
		}
		option.Rewards = ReadCurrencies(json, gtTaskOption.RewardsKey);

		Dictionary<string, object> energyReward = ReadValue(json, gtTaskOption.EnergyRewardKey) as Dictionary<string, object>;
		if (energyReward != null)
		{
			option.EnergyRewardAmount = (int)ReadNumber(energyReward, gtTaskOption.EnergyRewardAmountKey, 0);
			option.EnergyRewardChance = (float)ReadNumber(energyReward, gtTaskOption.EnergyRewardChanceKey, 0);
		}

		// "var_reqs": variable name -> its ranges, pairs of min and max.
		Dictionary<string, object> varReqs = ReadValue(json, gtTaskOption.VarReqsKey) as Dictionary<string, object>;
		if (varReqs != null)
		{
			foreach (KeyValuePair<string, object> varReq in varReqs)
			{
				TaskVarReq req = new TaskVarReq { Name = varReq.Key, Ranges = new List<int>() };
				foreach (object bound in (varReq.Value as List<object>) ?? new List<object>())
				{
					req.Ranges.Add(Convert.ToInt32(bound));
				}
				option.VarReqs.Add(req);
			}
		}

		// "var_changes": a list of {"name", "type" (set or change), "amount"}.
		List<object> varChanges = ReadValue(json, gtTaskOption.VarChangesKey) as List<object>;
		if (varChanges != null)
		{
			foreach (object changeData in varChanges)
			{
				Dictionary<string, object> change = changeData as Dictionary<string, object>;
				if (change != null)
				{
					option.VarChanges.Add(new TaskVarChange { Name = ReadString(change, "name"), Type = ReadString(change, "type"), Amount = (int)ReadNumber(change, "amount", 0) });
				}
			}
		}

		Dictionary<string, object> taskEvent = ReadValue(json, gtTaskOption.EventKey) as Dictionary<string, object>;
		if (taskEvent != null)
		{
			option.Event = new TaskEvent { Name = ReadString(taskEvent, gtTaskOption.EventNameKey), EventParams = ReadValue(taskEvent, gtTaskOption.EventParamsKey) as List<object> ?? new List<object>() };
		}

		return option;
	}

	/// <summary>Currency name -> amount, as TaskCurrency in the file's order.</summary>
	static List<TaskCurrency> ReadCurrencies(Dictionary<string, object> json, string key)
	{
		List<TaskCurrency> currencies = new List<TaskCurrency>();
		Dictionary<string, object> amounts = ReadValue(json, key) as Dictionary<string, object>;
		if (amounts != null)
		{
			foreach (KeyValuePair<string, object> amount in amounts)
			{
				currencies.Add(new TaskCurrency(amount.Key, Convert.ToInt32(amount.Value)));
			}
		}

		return currencies;
	}

	static object ReadValue(Dictionary<string, object> json, string key)
	{
		object value;
		return json.TryGetValue(key, out value) ? value : null;
	}

	static string ReadString(Dictionary<string, object> json, string key)
	{
		object value = ReadValue(json, key);
		return value != null ? Convert.ToString(value) : string.Empty;
	}

	static double ReadNumber(Dictionary<string, object> json, string key, double fallback)
	{
		object value = ReadValue(json, key);
		return value != null ? Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) : fallback;
	}

	#endregion

	#region Group gigs

	public GigTask GetGigTask(string taskId)
	{
		return FindTask(taskId) as GigTask;
	}

	/// <summary>A group gig task's options were opened (GigTask.OptionsOpened).</summary>
	public void GigTaskOptionsOpened(GigTask task)
	{
		OnGigTaskOptionsOpened(task);
	}

	/// <summary>A group gig task's option was clicked; the gig manager decides whether it progresses.</summary>
	public void GigTaskOptionClicked(GigTask task, gtTaskOption option, GigManager.ServerCallResponse response)
	{
		OnGigTaskOptionClicked(task, option, response);
	}

	/// <summary>A group gig task's option completed; the gig manager reports it to the server.</summary>
	public void GigTaskOptionCompleted(GigTask task, gtTaskOption option, GigManager.ServerCallResponse response)
	{
		OnGigTaskOptionCompleted(task, option, response);
	}

	/// <summary>
	/// Makes exactly the group gig tasks with these ids active.
	/// </summary>
	public void SetGigTasksActive(List<string> activeTaskIds)
	{
		for (int i = 0; i < tasks.Count; ++i)
		{
			GigTask gigTask = tasks[i] as GigTask;
			if (gigTask != null && gigTask.Definition != null)
			{
				// An inactive gig task is also disabled, so it does not come back by itself.
				bool active = activeTaskIds.Contains(gigTask.Definition.TaskId);
				gigTask.SetDisabled(!active);
				gigTask.SetActive(active);
				SaveTaskData(gigTask);
			}
		}
	}

	#endregion
}
