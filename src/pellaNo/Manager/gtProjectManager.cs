using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using pellaNo.GameSystems;
using pellaNo.Objects;

namespace pellaNo.Manager
{
	/// <summary>
	/// Projects (jobs, shoots, dates, gigs) the player takes on: the definitions read from the
	/// project files, the roles, prefixes and date settings they draw from, and the running project
	/// instances. A project runs in its scenes (their task categories start with it), gains progress
	/// from the player's work there, and ends when its time is up.
	/// </summary>
	public class gtProjectManager : gtStaticComponent<gtProjectManager>
	{
		#region Types

		/// <summary>How many tasks of a project scene's category are shown: all, or a random few.</summary>
		public enum TaskDisplayType
		{
			All,
			Random
		}

		/// <summary>A name/value setting of a project definition ("location", "is_collab", "no_post"...).</summary>
		public class ProjectVar
		{
			public string Name = string.Empty;
			public string Value = string.Empty;
		}

		/// <summary>The NPC who works alongside the player in a project scene, by the marker node it stands on.</summary>
		public class WorkingHelper
		{
			public string NpcAnchorNode = string.Empty;
		}

		/// <summary>The task category a project scene runs.</summary>
		public class ProjectTaskCategory
		{
			public string CategoryId = string.Empty;
			public int DisplayAmt;
			public TaskDisplayType DisplayType = TaskDisplayType.All;
		}

		/// <summary>One scene (location id) a project runs in.</summary>
		public class ProjectScene
		{
			public string SceneName = string.Empty;
			public ProjectTaskCategory TaskCategory = new ProjectTaskCategory();
			public WorkingHelper WorkingHelper;
		}

		/// <summary>A role the player can hold in a project: the performance it asks for, its time and its rewards.</summary>
		[Serializable]
		public class ProjectRole
		{
			public string Id = string.Empty;
			public float TargetPerformance;
			public int TimeSeconds;
			public List<ProjectReward> ProjectRewards = new List<ProjectReward>();
		}

		/// <summary>A project name prefix and the factors it puts on the project's rewards.</summary>
		[Serializable]
		public class ProjectPrefix
		{
			public string Id = string.Empty;
			public string Name = string.Empty;
			public List<ProjectRewardScale> ProjectRewardScales = new List<ProjectRewardScale>();
		}

		/// <summary>The settings of a date for a range of relationship mastery.</summary>
		[Serializable]
		public class ProjectDateData
		{
			public int MinMastery;
			public int MaxMastery;
			public float MinFame;
			public float MaxFame;
			public int Duration;
			public float TargetPerformance;
			public int CashReward;
			public int XpReward;
			public int EventReward;
			public int GemsChance;
			public string GiftboxId = string.Empty;
			public float GiftboxChance;
			public int NumGiftboxes;
		}

		/// <summary>A project definition as read from its project file.</summary>
		public class gtProjectDefinition
		{
			public string Name = string.Empty;
			public string ProjectName = string.Empty;
			public string ProjectId = string.Empty;
			public string QuestLineId = string.Empty;
			public string Type = string.Empty;
			public string Platform = string.Empty;
			public string Genre = string.Empty;
			public string RoleName = string.Empty;
			public string MusicFile = string.Empty;
			public bool IsRandomlyAssigned;
			public List<string> PrefixNames = new List<string>();
			public List<ProjectScene> ProjectScenes = new List<ProjectScene>();
			public List<ProjectVar> Variables = new List<ProjectVar>();

			/// <summary>Selfie customizations by progress step ("0", "1"...).</summary>
			public Dictionary<string, List<string>> SelfieCusts;

			/// <summary>A group (gig) project: its "is_collab" variable is "yes".</summary>
			public bool IsCollab()
			{
				for (int i = 0; i < Variables.Count; i++)
				{
					if (Variables[i].Name == "is_collab")
					{
						return Variables[i].Value == "yes";
					}
				}

				return false;
			}
		}

		/// <summary>A running (or completed, not yet claimed) project.</summary>
		public class ProjectInstance
		{
			public gtProjectDefinition ProjectDefinition { get; set; }
			public ProjectRole ProjectRole { get; set; }
			public ProjectPrefix ProjectPrefix { get; set; }
			public ProjectDateData DateData { get; set; }
			public string ProjectTitle { get; set; }
			public uint StartTime { get; set; }
			public int Progress { get; set; }
			public bool IsDate { get; set; }
			public string DateNpcId { get; set; }
			public string CostarNpcId { get; set; }
			public int InitialMastery { get; set; }
			public double FameReward { get; set; }
			public bool RolledForRewards { get; set; }
			public int NumAwardedGiftboxes { get; set; }
			public string PopupTitle { get; set; }
			public string PopupMessage { get; set; }

			public ProjectInstance()
			{
				ProjectTitle = string.Empty;
				DateNpcId = string.Empty;
				CostarNpcId = string.Empty;
				PopupTitle = string.Empty;
				PopupMessage = string.Empty;
			}
		}

		#endregion

		#region Fields

		/// <summary>The project files (JSON), one definition each.</summary>
		[SerializeField]
		protected TextAsset[] projectFiles = new TextAsset[0];

		[SerializeField]
		protected List<ProjectRole> projectRoles = new List<ProjectRole>();

		[SerializeField]
		protected List<ProjectPrefix> projectPrefixes = new List<ProjectPrefix>();

		[SerializeField]
		protected List<ProjectDateData> dateDatas = new List<ProjectDateData>();

		readonly List<gtProjectDefinition> projectDefinitions = new List<gtProjectDefinition>();
		readonly List<ProjectInstance> projectInstances = new List<ProjectInstance>();
		readonly System.Random random = new System.Random();

		#endregion

		#region Properties

		public List<gtProjectDefinition> ProjectDefinitions
		{
			get { return projectDefinitions; }
		}

		public List<ProjectInstance> ProjectInstances
		{
			get { return projectInstances; }
		}

		/// <summary>
		/// The running project of the current location, or null.
		/// </summary>
		public ProjectInstance CurrentActiveProject
		{
			get
			{
				gtLocation location = gtLocation.CurrentLocation;
				if (location == null)
				{
					return null;
				}

				gtLocationData data = location.Data;
				return data == null ? null : GetProjectInstanceForScene(data.UniqueId);
			}
		}

		#endregion

		#region Component

		/// <summary>
		/// Reads the project files when the component is made, so that every component's
		/// OnPostLoadInit (QuestManager's rebuilds a taken offer's quest) finds the definitions.
		/// </summary>
		protected override void OnAwake()
		{
			base.OnAwake();

			projectDefinitions.Clear();
			for (int i = 0; i < projectFiles.Length; ++i)
			{
				TextAsset file = projectFiles[i];
				if (file == null)
				{
					continue;
				}

				TextAsset bundled = gtAssetBundleManager.LoadFile<TextAsset>(file.name);
				if (bundled != null)
				{
					file = bundled;
				}

				Dictionary<string, object> json = Json.Deserialize(file.text) as Dictionary<string, object>;
				if (json == null)
				{
					gtLogger.LogError("projects", "Project file {0} is not a JSON object.", file.name);
					continue;
				}

				gtProjectDefinition definition = ParseProjectFile<gtProjectDefinition>(file.name, json);
				if (definition != null)
				{
					projectDefinitions.Add(definition);
				}
			}
		}

		/// <summary>
		/// Ends every running project whose time is up (a date's duration, or its role's time),
		/// except group projects.
		/// </summary>
		protected override void OnUpdate()
		{
			uint now = gtTime.SecondsSince1970();
			for (int i = projectInstances.Count - 1; i >= 0; --i)
			{
				if (i >= projectInstances.Count)
				{
					continue;
				}

				ProjectInstance instance = projectInstances[i];
				// Group (gig) projects are ended by the gig, with the group's result.
				if (instance.ProjectDefinition != null && instance.ProjectDefinition.IsCollab())
				{
					continue;
				}

				long duration = GetDuration(instance);
				if (duration > 0 && now >= (long)instance.StartTime + duration)
				{
					EndProject(instance);
				}
			}
		}

		#endregion

		#region Definitions and lookups

		public gtProjectDefinition GetProjectDefinition(string projectName)
		{
			for (int i = 0; i < projectDefinitions.Count; ++i)
			{
				if (projectDefinitions[i].Name == projectName)
				{
					return projectDefinitions[i];
				}
			}

			return null;
		}

		/// <summary>
		/// The running instance of the named project, or null.
		/// </summary>
		public ProjectInstance GetProjectInstance(string projectName)
		{
			for (int i = 0; i < projectInstances.Count; ++i)
			{
				if (projectInstances[i].ProjectDefinition != null && projectInstances[i].ProjectDefinition.Name == projectName)
				{
					return projectInstances[i];
				}
			}

			return null;
		}

		/// <summary>
		/// The running project that has a scene at the given location, or null.
		/// </summary>
		public ProjectInstance GetProjectInstanceForScene(string sceneName)
		{
			for (int i = 0; i < projectInstances.Count; ++i)
			{
				gtProjectDefinition definition = projectInstances[i].ProjectDefinition;
				if (definition == null)
				{
					continue;
				}

				for (int j = 0; j < definition.ProjectScenes.Count; ++j)
				{
					if (definition.ProjectScenes[j].SceneName == sceneName)
					{
						return projectInstances[i];
					}
				}
			}

			return null;
		}

		public virtual bool ProjectInScene(string sceneName)
		{
			return GetProjectInstanceForScene(sceneName) != null;
		}

		public virtual bool DatetInScene(string sceneName)
		{
			ProjectInstance instance = GetProjectInstanceForScene(sceneName);
			return instance != null && instance.IsDate;
		}

		/// <summary>The role with that id (role names in the project files are role ids).</summary>
		public ProjectRole GetProjectRole(string roleName)
		{
			return GetProjectRoleById(roleName);
		}

		public ProjectRole GetProjectRoleById(string roleId)
		{
			for (int i = 0; i < projectRoles.Count; ++i)
			{
				if (projectRoles[i].Id == roleId)
				{
					return projectRoles[i];
				}
			}

			return null;
		}

		public ProjectRole GetRandomProjectRole()
		{
			if (projectRoles.Count == 0)
			{
				return null;
			}

			return projectRoles[random.Next(projectRoles.Count)];
		}

		/// <summary>
		/// The role with the given id, or a random role when there is none.
		/// </summary>
		public ProjectRole GetRoleForProject(gtProjectDefinition definition, string roleId)
		{
			ProjectRole role = GetProjectRoleById(roleId);
			if (role == null && definition != null && !string.IsNullOrEmpty(definition.RoleName))
			{
				role = GetProjectRoleById(definition.RoleName);
			}

			return role ?? GetRandomProjectRole();
		}

		public ProjectPrefix GetProjectPrefix(string prefixId)
		{
			for (int i = 0; i < projectPrefixes.Count; ++i)
			{
				if (projectPrefixes[i].Id == prefixId)
				{
					return projectPrefixes[i];
				}
			}

			return null;
		}

		/// <summary>
		/// One of the project's prefixes, at random, or null when it has none known.
		/// </summary>
		public ProjectPrefix GetPrefixForProject(gtProjectDefinition definition)
		{
			if (definition == null || definition.PrefixNames == null || definition.PrefixNames.Count == 0)
			{
				return null;
			}

			List<ProjectPrefix> candidates = new List<ProjectPrefix>();
			for (int i = 0; i < definition.PrefixNames.Count; ++i)
			{
				ProjectPrefix prefix = GetProjectPrefix(definition.PrefixNames[i]);
				if (prefix != null)
				{
					candidates.Add(prefix);
				}
			}

			return candidates.Count == 0 ? null : candidates[random.Next(candidates.Count)];
		}

		/// <summary>
		/// The date settings whose mastery range holds the given mastery, or null.
		/// </summary>
		public ProjectDateData GetDateDataForRelationshipMastery(float mastery)
		{
			for (int i = 0; i < dateDatas.Count; ++i)
			{
				if (mastery >= dateDatas[i].MinMastery && mastery <= dateDatas[i].MaxMastery)
				{
					return dateDatas[i];
				}
			}

			return null;
		}

		/// <summary>
		/// The date settings with exactly that mastery range and duration (as saved), or null.
		/// </summary>
		public ProjectDateData GetDateDataUsingValues(int minMastery, int maxMastery, int duration)
		{
			for (int i = 0; i < dateDatas.Count; ++i)
			{
				if (dateDatas[i].MinMastery == minMastery && dateDatas[i].MaxMastery == maxMastery && dateDatas[i].Duration == duration)
				{
					return dateDatas[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Up to count different randomly assigned projects of type T that are not running, in
		/// random order.
		/// </summary>
		public List<T> GetRandomProjects<T>(int count) where T : gtProjectDefinition
		{
			List<T> candidates = new List<T>();
			for (int i = 0; i < projectDefinitions.Count; ++i)
			{
				T definition = projectDefinitions[i] as T;
				if (definition != null && definition.IsRandomlyAssigned && GetProjectInstance(definition.Name) == null)
				{
					candidates.Add(definition);
				}
			}

			List<T> picked = new List<T>();
			while (picked.Count < count && candidates.Count > 0)
			{
				int index = random.Next(candidates.Count);
				picked.Add(candidates[index]);
				candidates.RemoveAt(index);
			}

			return picked;
		}

		#endregion

		#region Running projects

		/// <summary>
		/// Starts the named project: a new instance with its role, its scenes' task categories
		/// started, and its project variable set to in progress.
		/// </summary>
		public void StartProject(string projectName)
		{
			gtProjectDefinition definition = GetProjectDefinition(projectName);
			if (definition == null)
			{
				gtLogger.LogError("projects", "No project named {0} to start.", projectName);
				return;
			}

			if (GetProjectInstance(projectName) != null)
			{
				gtLogger.LogWarning("projects", "Project {0} is already running.", projectName);
				return;
			}

			ProjectInstance instance = new ProjectInstance();
			instance.ProjectDefinition = definition;
			instance.StartTime = gtTime.SecondsSince1970();
			instance.Progress = 0;
			instance.IsDate = definition.Type == "date";
			instance.ProjectRole = GetRoleForProject(definition, definition.RoleName);
			instance.ProjectPrefix = GetPrefixForProject(definition);
			instance.ProjectTitle = definition.ProjectName;
			projectInstances.Add(instance);

			for (int i = 0; i < definition.ProjectScenes.Count; ++i)
			{
				ProjectTaskCategory taskCategory = definition.ProjectScenes[i].TaskCategory;
				if (taskCategory == null || string.IsNullOrEmpty(taskCategory.CategoryId))
				{
					continue;
				}

				int displayAmount = taskCategory.DisplayType == TaskDisplayType.Random ? taskCategory.DisplayAmt : int.MaxValue;
				gtTaskManager.Instance.StartCategory(TaskTypes.Project, definition.ProjectScenes[i].SceneName, taskCategory.CategoryId, displayAmount);
			}

			SetProjectVariable(definition.Name, ProjectVariable.InProgress);
			ProjectStarted(instance);
		}

		/// <summary>
		/// Adds progress to the project of the current location.
		/// </summary>
		public void ProgressActiveProject(int amount)
		{
			ProjectInstance instance = CurrentActiveProject;
			if (instance == null)
			{
				gtLogger.LogWarning("projects", "No project runs here to progress.");
				return;
			}

			instance.Progress += amount;
			ProjectProgressed(instance, amount);
		}

		/// <summary>
		/// Ends a running project: it stops running, its task categories end, its project variable is cleared and
		/// ProjectEnded handles its results.
		/// </summary>
		public virtual void EndProject(ProjectInstance projectInstance)
		{
			if (projectInstance == null || !projectInstances.Remove(projectInstance))
			{
				return;
			}

			if (projectInstance.ProjectDefinition != null)
			{
				// The project's task categories run as long as the project.
				for (int i = 0; i < projectInstance.ProjectDefinition.ProjectScenes.Count; ++i)
				{
					ProjectScene scene = projectInstance.ProjectDefinition.ProjectScenes[i];
					if (scene.TaskCategory != null && !string.IsNullOrEmpty(scene.TaskCategory.CategoryId))
					{
						gtTaskManager.Instance.EndCategory(scene.SceneName, scene.TaskCategory.CategoryId);
					}
				}

				gtVariableTable variables = gtGameManager.Instance.GetGtComponent<gtVariableTable>();
				if (variables != null)
				{
					variables.SetValue(projectInstance.ProjectDefinition.Name, 0);
				}
			}

			ProjectEnded(projectInstance);
		}

		/// <summary>
		/// Stores the project's state in the variable table under the project's name.
		/// </summary>
		public void SetProjectVariable(string projectName, ProjectVariable value)
		{
			gtVariableTable variables = gtGameManager.Instance.GetGtComponent<gtVariableTable>();
			if (variables != null)
			{
				variables.SetValue(projectName, (int)value);
			}
		}

		protected virtual void ProjectStarted(ProjectInstance projectInstance) { }

		protected virtual void ProjectProgressed(ProjectInstance projectInstance, int amountProgressed) { }

		protected virtual void ProjectEnded(ProjectInstance projectInstance) { }

		#endregion

		#region Parsing

		/// <summary>
		/// Builds a definition of type T from a project file's JSON.
		/// </summary>
		protected virtual gtProjectDefinition ParseProjectFile<T>(string filename, Dictionary<string, object> json) where T : gtProjectDefinition, new()
		{
			T definition = new T();
			definition.Name = GetString(json, "name", filename);
			definition.ProjectName = GetString(json, "project_name", definition.Name);
			definition.ProjectId = GetString(json, "project_id", definition.Name);
			definition.QuestLineId = GetString(json, "quest_line_id", string.Empty);
			definition.Type = GetString(json, "type", string.Empty);
			definition.Platform = GetString(json, "platform", string.Empty);
			definition.Genre = GetString(json, "genre", string.Empty);
			definition.RoleName = GetString(json, "role_name", string.Empty);
			definition.MusicFile = GetString(json, "music_file", string.Empty);
			definition.IsRandomlyAssigned = json.ContainsKey("is_randomly_assigned") && Convert.ToBoolean(json["is_randomly_assigned"]);

			List<object> prefixes = json.ContainsKey("prefix_names") ? json["prefix_names"] as List<object> : null;
			if (prefixes != null)
			{
				for (int i = 0; i < prefixes.Count; ++i)
				{
					definition.PrefixNames.Add(Convert.ToString(prefixes[i]));
				}
			}

			List<object> scenes = json.ContainsKey("project_scenes") ? json["project_scenes"] as List<object> : null;
			if (scenes != null)
			{
				for (int i = 0; i < scenes.Count; ++i)
				{
					Dictionary<string, object> sceneJson = scenes[i] as Dictionary<string, object>;
					if (sceneJson != null)
					{
						definition.ProjectScenes.Add(ParseProjectScene<ProjectScene>(sceneJson));
					}
				}
			}

			Dictionary<string, object> variables = json.ContainsKey("variables") ? json["variables"] as Dictionary<string, object> : null;
			if (variables != null)
			{
				foreach (KeyValuePair<string, object> pair in variables)
				{
					definition.Variables.Add(new ProjectVar { Name = pair.Key, Value = Convert.ToString(pair.Value) });
				}
			}

			Dictionary<string, object> selfieCusts = json.ContainsKey("selfie_custs") ? json["selfie_custs"] as Dictionary<string, object> : null;
			if (selfieCusts != null)
			{
				definition.SelfieCusts = new Dictionary<string, List<string>>();
				foreach (KeyValuePair<string, object> pair in selfieCusts)
				{
					List<string> custs = new List<string>();
					List<object> list = pair.Value as List<object>;
					if (list != null)
					{
						for (int i = 0; i < list.Count; ++i)
						{
							custs.Add(Convert.ToString(list[i]));
						}
					}
					definition.SelfieCusts[pair.Key] = custs;
				}
			}

			return definition;
		}

		/// <summary>
		/// Builds a project scene of type T from its JSON.
		/// </summary>
		protected virtual ProjectScene ParseProjectScene<T>(Dictionary<string, object> projectSceneJson) where T : ProjectScene, new()
		{
			T scene = new T();
			scene.SceneName = GetString(projectSceneJson, "scene_name", string.Empty);

			Dictionary<string, object> categoryJson = projectSceneJson.ContainsKey("task_category") ? projectSceneJson["task_category"] as Dictionary<string, object> : null;
			if (categoryJson != null)
			{
				scene.TaskCategory.CategoryId = GetString(categoryJson, "category_id", string.Empty);
				scene.TaskCategory.DisplayAmt = categoryJson.ContainsKey("display_amt") ? Convert.ToInt32(categoryJson["display_amt"]) : 0;
				scene.TaskCategory.DisplayType = GetString(categoryJson, "display_type", "all") == "random" ? TaskDisplayType.Random : TaskDisplayType.All;
			}

			Dictionary<string, object> helperJson = projectSceneJson.ContainsKey("working_helper") ? projectSceneJson["working_helper"] as Dictionary<string, object> : null;
			if (helperJson != null)
			{
				scene.WorkingHelper = new WorkingHelper { NpcAnchorNode = GetString(helperJson, "npc_anchor_node", string.Empty) };
			}

			return scene;
		}

		static string GetString(Dictionary<string, object> json, string key, string fallback)
		{
			return json.ContainsKey(key) && json[key] != null ? Convert.ToString(json[key]) : fallback;
		}

		#endregion

		static long GetDuration(ProjectInstance instance)
		{
			if (instance.IsDate)
			{
				return instance.DateData != null ? instance.DateData.Duration : 0;
			}

			return instance.ProjectRole != null ? instance.ProjectRole.TimeSeconds : 0;
		}
	}
}
