using UnityEngine;
using System;
using System.Collections.Generic;
using pellaNo.Manager;
using System.Linq;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Menus.SwipeMenu;
using pellaNo.Attributes;
using pellaNo.GameSystems;

public class ProjectManager : gtProjectManager
{
    private const int currentSaveVersion = 2;

	/// <summary>
	/// The time in seconds it takes for a new random project to be offered after the most recent random project completes.
	/// </summary>
	private static readonly uint randomProjectWaitTime = 3600;

	/// <summary>
    /// Static reference to manager instance.
    /// </summary>
    public static new ProjectManager Instance
    {
		get { return (ProjectManager) gtStaticComponent<gtProjectManager>.Instance; }
    }

    public static uint RandomProjectWaitTime { get { return randomProjectWaitTime; } }

    private const string saveDataId = "ProjectManager";

    private SaveFile saveData;

    /// <summary>
    /// The project to announce after returning to city from a date or project.
    /// </summary>
    private ProjectInstance pendingProject;

    /// <summary>
    /// The list of completed projects not yet claimed by the player.
    /// </summary>
    private List<ProjectInstance> completedProjects;

    /// <summary>
    /// The list of auditioning projects.
    /// </summary>
    private List<ProjectDefinition> auditionProjects;

	[SerializeField]
	TypeIconDefinition[] typeIcons;

    #region Core Functions
    protected override void OnUpdate()
    {
        if (GameManager.Instance.SyncingTimeWithServer)
            return;

        if (postLoadInitDone && auditionProjects != null)
        {
            base.OnUpdate();

            for (int i = 0; i < auditionProjects.Count; i++)
            {
                var auditionProj = auditionProjects[i];
                if (auditionProj != null && auditionProj.AuditionScene != null && auditionProj.IsDate)
                {
                    if (auditionProj.AutoCancelTime <= gtTime.SecondsSince1970())
                    {
                        bool currentLocationIsAuditionScene = gtLocation.CurrentLocation != null && gtLocation.CurrentLocation.Data != null && auditionProj.AuditionScene.SceneName == gtLocation.CurrentLocation.Data.UniqueId;

                        CancelProject(auditionProj.Name);
                        i--;

                        if (currentLocationIsAuditionScene)
                            GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(gtLocation.CurrentLocation.Data);
                    }
                }
            }
        }
    }
    #endregion //Core Functions

    #region Manager Implementation

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        completedProjects = new List<ProjectInstance>();
        auditionProjects = new List<ProjectDefinition>();

        if (Application.isPlaying)
        {
            var saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
            var loadedData = (Dictionary<string, object>)saveManager.GetSaveData(saveDataId);
            if (loadedData != null)
            {
                LoadSavedData(loadedData);
                SetupSaveData();
            }
            else
            {
                // first load?
                SetupSaveData();
                gtLogger.LogWarning("projects", "No save data found for ProjectManager. If this is not the first time you are starting the game, there may be an issue.");
            }

			// register project manager with save game manager
			saveManager.OnGameSaveHighestTriggered += OnSaveTrigger;
        }
    }

    #endregion Manager Implementation

    #region Public Functions

    /// <summary>
    /// Called by story event download to start a date adution.
    /// </summary>
    public void StartDateAuditionByLocation(string locationId, string dateNpcId)
    {
        ProjectDefinition auditionDef = null;

        for (int i = 0; i < ProjectDefinitions.Count; i++)
        {
            var projectDef = (ProjectDefinition)ProjectDefinitions[i];
            if (projectDef.AuditionScene == null)
                continue;

            if (projectDef.AuditionScene.SceneName == locationId && projectDef.IsDate)
            {
                auditionDef = projectDef;
                break;
            }
        }

        if (auditionDef == null)
        {
            gtLogger.LogWarning(saveDataId, "Tried to launch a date adution for location ({0}) when no definition exists for that location.", locationId);
            return;
        }

        auditionDef.DateNpc = dateNpcId;

        NPC dateNpc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(dateNpcId);

        if (dateNpc != null)
        {
            auditionDef.DateData = GetDateDataForRelationshipMastery(dateNpc.RelationshipPoints);
        }

        StartProjectAudition(auditionDef);
    }

	public void StartProjectAudition(string projectName, string dateNpcId = "")
	{
        ProjectDefinition projectDef = (ProjectDefinition)GetProjectDefinition(projectName);
        if (projectDef == null)
        {
            gtLogger.LogWarning(saveDataId, "Tried to launch an adution for a project ({0}) that does not exist", projectName);
            return;
        }

        if (!string.IsNullOrEmpty(dateNpcId))
        {
            projectDef.DateNpc = dateNpcId;
        }

        StartProjectAudition(projectDef);
	}

    public void StartProjectAudition(ProjectDefinition projectDef)
    {
        if (projectDef != null)
        {
            // Add an auto cancel time to the project. These will be started instantly after being created. 
            // This auto cancel time is for the time between when the player gets the call and 
            // does the task portion before it is considered abandoned.
            projectDef.AutoCancelTime = gtTime.SecondsSince1970() + 30 * 60;

            projectDef.ProjectRole = GetRoleForProject(projectDef, projectDef.RoleId);

            if (projectDef.ProjectRole != null)
            {
                projectDef.RoleId = projectDef.ProjectRole.Id;
            }
            else
            {
                gtLogger.LogError("manager", "You're starting an audition with a null role. This is a bad thing probably.");
            }

            if (!string.IsNullOrEmpty(projectDef.ProjectTitle))
            {
                projectDef.ProjectName = projectDef.ProjectTitle;
            }

            auditionProjects.Add(projectDef);

            var saveProjectList = saveData.GetFromSave("AuditionProjects") as List<string>;
            var saveDateList = saveData.GetFromSave("AuditionDates") as List<string>;
            var saveDateRolesList = saveData.GetFromSave("AuditionDateRoles") as List<List<int>>;
            var saveRoleIdList = saveData.GetFromSave("AuditionRoleIds") as List<string>;
            var saveTitleList = saveData.GetFromSave("AuditionTitles") as List<string>;
            var saveCancelTimeList = saveData.GetFromSave("AuditionCancelTimes") as List<uint>;

            if (saveProjectList != null && saveDateList != null && saveRoleIdList != null
                && saveTitleList != null && saveCancelTimeList != null && saveDateRolesList != null)
            {
                saveProjectList.Add(projectDef.Name);
                saveDateList.Add(projectDef.DateNpc);
                saveRoleIdList.Add(projectDef.RoleId);
                saveTitleList.Add(projectDef.ProjectTitle);
                saveCancelTimeList.Add(projectDef.AutoCancelTime);

                if (projectDef.DateData != null)
                {
                    var dateRoleIdx = new List<int>();
                    dateRoleIdx.Add(projectDef.DateData.MinMastery);
                    dateRoleIdx.Add(projectDef.DateData.MaxMastery);
                    dateRoleIdx.Add(projectDef.DateData.Duration);
                    saveDateRolesList.Add(dateRoleIdx);
                }

                saveData.UpdateInSave("AuditionProjects", saveProjectList, false);
                saveData.UpdateInSave("AuditionDates", saveDateList, false);
                saveData.UpdateInSave("AuditionDateRoles", saveDateRolesList, false);
                saveData.UpdateInSave("AuditionRoleIds", saveRoleIdList, false);
                saveData.UpdateInSave("AuditionTitles", saveTitleList, false);
                saveData.UpdateInSave("AuditionCancelTimes", saveCancelTimeList, false);
            }

            var ql = GameManager.Instance.GetGtComponent<QuestManager>();

            ql.ChangeNumProjectVariable(projectDef, 1);
        }
    }

    /// <summary>
    /// Removes an auditioning project and its saved audition data.
    /// </summary>
    public void CancelProject(string projectName)
    {
        for (int i = 0; i < auditionProjects.Count; i++)
        {
            if (String.Compare(auditionProjects[i].Name, projectName) == 0)
            {
                var saveProjectList = (List<string>)saveData.GetFromSave("AuditionProjects");
                var saveDateList = (List<string>)saveData.GetFromSave("AuditionDates");
                var saveDateRolesList = saveData.GetFromSave("AuditionDateRoles") as List<List<int>>;
                var saveRoleIdList = (List<string>)saveData.GetFromSave("AuditionRoleIds");
                var saveTitleList = (List<string>)saveData.GetFromSave("AuditionTitles");
                var saveCancelTimeList = (List<uint>)saveData.GetFromSave("AuditionCancelTimes");

                saveProjectList.RemoveAt(i);
                saveDateList.RemoveAt(i);
                if (saveDateRolesList != null && i < saveDateRolesList.Count)
                    saveDateRolesList.RemoveAt(i);
                saveRoleIdList.RemoveAt(i);
                saveTitleList.RemoveAt(i);
                saveCancelTimeList.RemoveAt(i);

                saveData.UpdateInSave("AuditionProjects", saveProjectList, false);
                saveData.UpdateInSave("AuditionDates", saveDateList, false);

                if (saveDateRolesList != null)
                    saveData.UpdateInSave("AuditionDateRoles", saveDateRolesList, false);

                saveData.UpdateInSave("AuditionRoleIds", saveRoleIdList, false);
                saveData.UpdateInSave("AuditionTitles", saveTitleList, false);
                saveData.UpdateInSave("AuditionCancelTimes", saveCancelTimeList, false);

                var ql = GameManager.Instance.GetGtComponent<QuestManager>();

                ql.ChangeNumProjectVariable(auditionProjects[i], -1);

                auditionProjects.RemoveAt(i);
                break;
            }
        }
    }

    public override bool ProjectInScene(string sceneName)
    {
        var audProj = GetAuditionProjectForScene(sceneName);
        var currProj = GetProjectInstanceForScene(sceneName);

        return (audProj != null) || (currProj != null);
    }

    public override bool DatetInScene(string sceneName)
    {
        var audProj = GetAuditionProjectForScene(sceneName);
        if (audProj != null && audProj.IsDate)
            return true;

        return base.DatetInScene(sceneName);
    }

    public bool GetIfDefInProject(ProjectDefinition def)
    {
        for (int i = 0; i < auditionProjects.Count; i++)
        {
            if (object.ReferenceEquals(auditionProjects[i], def))
                return true;
        }

        for (int i = 0; i < ProjectInstances.Count; i++)
        {
            if (object.ReferenceEquals(ProjectInstances[i].ProjectDefinition, def))
                return true;
        }

        return false;
    }

    public ProjectDefinition GetAuditionProjectForScene(string sceneName)
    {
        for (int i = 0; i < auditionProjects.Count; i++)
        {
            if (auditionProjects[i].AuditionScene != null && sceneName == auditionProjects[i].AuditionScene.SceneName)
            {
                return auditionProjects[i];
            }
        }

        return null;
    }

    public bool NPCAlreadyDate(string npcId)
    {
        for (int i = 0; i < auditionProjects.Count; i++)
        {
            if (auditionProjects[i].DateNpc == npcId)
                return true;
        }

        for (int i = 0; i < ProjectInstances.Count; i++)
        {
            if (ProjectInstances[i].DateNpcId == npcId)
                return true;
        }

        return false;
    }

    public bool NPCAlreadyCostar(string npcId)
    {
        for (int i = 0; i < ProjectInstances.Count; i++)
        {
            if (ProjectInstances[i].CostarNpcId == npcId)
                return true;
        }

        return false;
    }

    public void StartDate(string locationName, NPC npcDate, ProjectManager.ProjectDateData audDateData)
    {
        if (npcDate == null || (npcDate != null && (!npcDate.isRomanticContact() || npcDate.RelationshipStatus != NPCRelationType.Date)))
        {
            gtLogger.LogWarning("projects", "Tried to start a date with an NPC that is not eligable to date with.");
            return;
        }

        gtProjectDefinition definition = null;

        for (int i = 0; i < ProjectDefinitions.Count; i++)
        {
            if (String.Compare((ProjectDefinitions[i]).Type, "date") == 0 && String.Compare(ProjectDefinitions[i].ProjectScenes[0].SceneName, locationName) == 0)
            {
                definition = ProjectDefinitions[i];
                break;
            }
        }

        if (definition != null)
        {
            AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
            if (audioManager != null)
            {
				if (!string.IsNullOrEmpty (definition.MusicFile)) 
				{
					audioManager.PlayBGM (definition.MusicFile);
				}
            }

            ProjectInstance inst = new ProjectInstance();
            inst.StartTime = gtTime.SecondsSince1970();
            inst.Progress = 0;
            inst.ProjectDefinition = definition;
            inst.ProjectPrefix = null;
            inst.ProjectRole = null;
            if (audDateData != null)
            {
                inst.DateData = audDateData;
            }
            else
            {
                inst.DateData = GetDateDataForRelationshipMastery(npcDate.RelationshipPoints);
            }

            inst.IsDate = true;
            inst.DateNpcId = npcDate.UniqueId;
            inst.CostarNpcId = npcDate.UniqueId;
            ProjectInstances.Add(inst);

            for (int i = 0; i < definition.ProjectScenes.Count; i++)
            {
                var taskCategory = definition.ProjectScenes[i].TaskCategory;

				int taskCategoryDisplayAmt = taskCategory.DisplayType == gtProjectManager.TaskDisplayType.Random ? taskCategory.DisplayAmt : int.MaxValue;
                gtTaskManager.Instance.StartCategory(TaskTypes.Project, definition.ProjectScenes[i].SceneName, taskCategory.CategoryId, taskCategoryDisplayAmt);
            }

            SetProjectVariable(definition.Name, ProjectVariable.InProgress);

            var analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();

            var analyticsParams = new Dictionary<string, object>();
            analytics.AddPlayerData(analyticsParams);
            analytics.AddProjectData(analyticsParams, inst);
            analytics.LogEvent("Mission Started", "PROG", "MISSION_STARTED", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, analyticsParams);

            ProjectStarted(inst);
        }
        else
        {
            gtLogger.LogError("projects", "Definition was not found for date project for scene {0}.", locationName);
        }
    }

    public Dictionary<string, string> GetNpcsForScene(string sceneName)
    {
        ProjectInstance proj = null;
        ProjectDefinition projDef = null;

        var loc = GameManager.Instance.GetGtComponent<SceneManager>().GetLocationDataFromLocationId(sceneName);
        if (loc != null)
        {
            proj = Instance.GetProjectInstanceForScene(loc.UniqueId);
            projDef = GetAuditionProjectForScene(loc.UniqueId);
        }

        Dictionary<string, string> npcPortToAssetMap = new Dictionary<string, string>();

        if (projDef != null && projDef.AuditionScene != null)
        {
            foreach (var keyValue in projDef.AuditionScene.Npcs)
            {
                npcPortToAssetMap.Add(keyValue.Key, projDef.NpcList[keyValue.Value]);
            }
            return npcPortToAssetMap;
        }
        else if (proj != null)
        {
            ProjectDefinition projectDef = (ProjectDefinition)proj.ProjectDefinition;
            for (int i = 0; i < projectDef.ProjectScenes.Count; i++)
            {
                if (sceneName == projectDef.ProjectScenes[i].SceneName)
                {
                    var currScene = (ProjScene)projectDef.ProjectScenes[i];
                    foreach (var keyValue in currScene.Npcs)
                    {
                        npcPortToAssetMap.Add(keyValue.Key, projectDef.NpcList[keyValue.Value]);
                    }
                    return npcPortToAssetMap;
                }
            }
        }

        return null;
    }

	public override void OnPostSceneChange (gtLocationData sceneData)
	{
        base.OnPostSceneChange(sceneData);

        var loc = gtLocation.CurrentLocation.Data;
        if (loc != null)
        {
            var auditionProject = GetAuditionProjectForScene(loc.UniqueId);

            if (auditionProject != null || CurrentActiveProject != null)
            {
                SetProjectVariables(auditionProject != null ? auditionProject : (ProjectDefinition)CurrentActiveProject.ProjectDefinition);
            }
        }
	}

	public override void OnPostFadeIn(gtLocationData sceneData)
	{
        base.OnPostFadeIn(sceneData);

        CheckForRandomProject();

        RefreshProjectProgressUI(CurrentActiveProject != null, CurrentActiveProject);

        // Don't pop up in non-city scenes.
        if(pendingProject != null && gtLocation.CurrentLocation.mainScene != null)
        {
            var def = pendingProject.ProjectDefinition as ProjectDefinition;
            if (def.MakesPost())
            {
                ShowProjectCompletePopup();
            }
            else
            {
                ShowProjectCompletePopupNoPost();
            }
        }
        else
        {
            SetNextPendingProject();
        }        
	}
    #endregion Public Functions

    #region Private Functions

    /// <summary>
    /// Called on post fade in, and when a project is completed.
    /// </summary>
    public void CheckForRandomProject(bool forceCall = false, bool callback = false)
    {
        if (!forceCall)
        {
            if ((auditionProjects != null && auditionProjects.Count > 0) || (ProjectInstances != null && ProjectInstances.Count > 0))
                return;
        }

        var player = gtGameManager.Instance.GetGtComponent<Player>();
        if ((forceCall && !QuestManager.Instance.HasCallChat) || (player.EligableForRandomProj && player.AssignedRandomProject == null && player.NextOfferTime <= gtTime.SecondsSince1970() && !QuestManager.Instance.HasCallChat))
        {
            var projectDefinitions = this.GetRandomProjects<ProjectDefinition>(3);

            if (projectDefinitions == null || projectDefinitions.Count < 3)
            {
                GameManager.Instance.GetGtComponent<VariableTable>().SetValue("player_manager", 0);
                return;
            }

            for (int i = 0; i < projectDefinitions.Count; i++)
            {
                if (String.IsNullOrEmpty(projectDefinitions[i].RoleName))
                {
                    gtProjectManager.ProjectRole randomRole = GetRandomProjectRole();
                    if (randomRole != null)
                        projectDefinitions[i].RoleId = randomRole.Id;
                }
                else
                {
                    projectDefinitions[i].RoleId = projectDefinitions[i].RoleName;
                }

				projectDefinitions[i].ProjectTitle = GameManager.Instance.GetGtComponent<VariableTable>().FillInString(projectDefinitions[i].ProjectName);
            }

            pellaNo.Manager.ChatNodeData chatStart;
            if (callback)
            {
                chatStart = CreateSkipWaitChat(projectDefinitions, "perry_young");
            }
            else
            {
                chatStart = CreateChatForRandomProjects(projectDefinitions, "perry_young");
            }

            QuestManager.Instance.OpenCallChat(chatStart, ChatWindow.ChatType.Quest);
            
            if (!callback)
            {
                GameManager.Instance.GetGtComponent<QuestManager>().Data.GoalProgressCheck(gtHelpers.Hash("trigger"), gtHelpers.Hash("waitingForNewProject"), 0, 0);
            }
        }
    }

    public int GetTextNowCost(uint timeToCallSeconds)
    {
        int cost = Mathf.CeilToInt(timeToCallSeconds / 225.0f);
        return cost;
    }

    /// <summary>
    /// Create chat node graph for a random project offer call.
    /// </summary>
    private pellaNo.Manager.ChatNodeData CreateChatForRandomProjects(List<ProjectDefinition> projectDefinitions, string entityName)
    {
        var vt = GameManager.Instance.GetGtComponent<VariableTable>();
        var lm = GameManager.Instance.GetGtComponent<ListManager>();

        vt.SetValue("random_project_call_chat", 1);

        var chatStart = gtSingleton<gtChatDataManager>.Instance.GetChatNodeForEntity(0);
        var chatQueue = new List<pellaNo.Manager.ChatNodeData>();
        chatQueue.Add(chatStart);

        int currCategory = -1;
        string projectTitle = string.Empty;

        for (int i = 0; i < chatQueue.Count; i++)
        {
            var currChat = chatQueue[i];
            currChat.entityName = entityName;

            for (int j = 0; j < currChat.text.Count; j++)
            {
                var text = lm.GetRandomItem(gtHelpers.Hash(currChat.text[j]));

                if (currChat.text[j] == "agent1_offer:agent_offer")
                {
                    currCategory++;
                    projectTitle = vt.FillInString(projectDefinitions[currCategory].ProjectTitle);
                }

                if (currCategory >= 0)
                {
                    text = ParseStringForProjectInfo(text, projectDefinitions[currCategory], projectTitle);
                }

                text = vt.FillInString(text);
                if (!String.IsNullOrEmpty(text))
                    currChat.text[j] = text;
            }

            foreach (var option in currChat.options)
            {
                option.targetNodeIndex = i;

                foreach (var questEventData in option.onSelectOutcome.outcomeEvents)
                {
                    if (currCategory >= 0 && questEventData.eventType == "set_random_project")
                    {
                        questEventData.eventParams.Add(projectDefinitions[currCategory].Name);
                        questEventData.eventParams.Add(projectTitle);
                        questEventData.eventParams.Add(projectDefinitions[currCategory].RoleId);
                    }
                }

                if (option.targetNode != null)
                {
                    chatQueue.Add(option.targetNode);
                }
            }
        }

        vt.SetValue("random_project_call_chat", 0);

        return chatStart;
    }

    private pellaNo.Manager.ChatNodeData CreateSkipWaitChat(List<ProjectDefinition> projectDefinitions, string entityName)
    {
        var vt = GameManager.Instance.GetGtComponent<VariableTable>();
        var qm = GameManager.Instance.GetGtComponent<QuestManager>();
        var lm = GameManager.Instance.GetGtComponent<ListManager>();

        vt.SetValue("random_project_callback_chat", 1);

        var chatStart = gtSingleton<gtChatDataManager>.Instance.GetChatNodeForEntity(0);
        var chatQueue = new List<pellaNo.Manager.ChatNodeData>();
        chatQueue.Add(chatStart);

        int currCategory = -1;
        int skipWaitCost = 0;

        uint nextOfferTime = GameManager.Instance.GetGtComponent<Player>().NextOfferTime;
        if (nextOfferTime > gtTime.SecondsSince1970())
        {
            var rand = nextOfferTime - gtTime.SecondsSince1970();
            if (rand > 0)
                skipWaitCost = GetTextNowCost(rand);
        }

        for (int i = 0; i < chatQueue.Count; i++)
        {
            var currChat = chatQueue[i];
            currChat.entityName = entityName;

            string projectTitle = string.Empty;
            for (int j = 0; j < currChat.text.Count; j++)
            {
                var text = lm.GetRandomItem(gtHelpers.Hash(currChat.text[j]));

                if (currChat.text[j] == "agent1_offer:agent_offer")
                {
                    currCategory++;
                    projectTitle = vt.FillInString(projectDefinitions[currCategory].ProjectTitle);
                }

                if (currCategory >= 0)
                {
                    text = ParseStringForProjectInfo(text, projectDefinitions[currCategory], projectTitle);
                }

                text = vt.FillInString(text);
                if (!String.IsNullOrEmpty(text))
                    currChat.text[j] = text;
            }

			foreach (var option in currChat.options)
			{
				option.targetNodeIndex = i;

				if ( option.costs != null && option.costs.Count > 0 && !qm.PaidCallChatCost ) 
                {
					var cost = new ChatCostItem();
					cost.costName = "gems";
					cost.costValue = skipWaitCost;

					option.costs.Clear();
					option.costs.Add(cost);

					// mark this option data, so when we open it
					// we can mark the quest complete if it is paid for
					option.UserData = "RandomChatAccept"; 

				} 
				else if ( option.costs != null && option.costs.Count > 0 ) 
				{
					// they already paid for this option, clear out the cost
					option.costs.Clear();
					option.UserData = "RandomChatAccept"; 
				}

				foreach (var questEventData in option.onSelectOutcome.outcomeEvents)
				{
					if (currCategory >= 0 && questEventData.eventType == "set_random_project")
					{
						questEventData.eventParams.Add(projectDefinitions[currCategory].Name);
						questEventData.eventParams.Add(projectTitle);
						questEventData.eventParams.Add(projectDefinitions[currCategory].RoleId);
					}
				}
				
				if (option.targetNode != null)
				{
					chatQueue.Add(option.targetNode);
				}
			}
        }

        vt.SetValue("random_project_callback_chat", 0);

        return chatStart;
    }

    /// <summary>
    /// Replaces the project placeholders in a chat string with the project's prefix, genre, location and name.
    /// </summary>
    private string ParseStringForProjectInfo(string inputString, gtProjectDefinition project, string projectName = "")
    {
        string result = inputString;

        if (project.PrefixNames != null && project.PrefixNames.Count > 0)
        {
            var prefix = GetPrefixForProject(project);
            if (prefix != null)
            {
                result = result.Replace("%project_prefix%", prefix.Name);
            }
        }

        result = result.Replace("%project_genre%", project.Genre);

        string locationString = string.Empty;
        foreach (var variable in project.Variables)
        {
            if (variable.Name == "location")
            {
                locationString = variable.Value;
            }
        }

        result = result.Replace("%project_location%", locationString);
        result = result.Replace("%project_name%", projectName);

        return result;
    }
    
    /// <summary>
    /// Set project variables within the VariableTable.
    /// </summary>
    private void SetProjectVariables(ProjectDefinition projectDefinition)
    {
        var vt = GameManager.Instance.GetGtComponent<VariableTable>();

        var substitution = projectDefinition.ProjectTitle;
        if (string.IsNullOrEmpty(substitution))
            substitution = projectDefinition.ProjectName;

        vt.SetString("project_name", substitution);
    }

    /// <summary>
    /// Updates the project event ui.
    /// </summary>
    /// <param name="visible">If set to <c>true</c> visible.</param>
    /// <param name="projectInstance">Project instance.</param>
    private void RefreshProjectProgressUI(bool visible, ProjectInstance projectInstance)
    {
        if (visible == false)
        {
            var tray = GameManager.Instance.GetGtComponent<NotificationTray>();

            tray.RemoveItems("project_5star");
        }
        else
        {
            var notification = NotificationTray.Instance.QueueItem("project_5star").GetComponent<ProjectProgressUI>();
            notification.Initialize(projectInstance);
        }
    }

    private void SetNextPendingProject()
    {
        if (pendingProject == null && completedProjects.Count > 0)
        {
            if (gtLocation.CurrentLocation == null || gtLocation.CurrentLocation.mainScene != null)
            {
                pendingProject = completedProjects[0];

                var def = pendingProject.ProjectDefinition as ProjectDefinition;
                if (def.MakesPost())
                {
                    ShowProjectCompletePopup();
                }
                else
                {
                    ShowProjectCompletePopupNoPost();
                }

                var audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
                if (audioManager != null)
                {
                    if (def.IsRandomlyAssigned)
                        audioManager.PlaySoundById("project_fanfare_rand");
                    else if (def.IsDate)
                        audioManager.PlaySoundById("date_complete");
                    else
                        audioManager.PlaySoundById("project_fanfare");
                }
            }
        }
    }

    /// <summary>
    /// Shows the project complete popup.
    /// </summary>
    private void ShowProjectCompletePopup()
    {
        var popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

        pendingProject = SetFameReward(pendingProject);

		var vars = GameManager.Instance.GetGtComponent<VariableTable>();

		vars.SetString("project_name", pendingProject.ProjectDefinition.ProjectName);

        if (pendingProject.IsDate)
        {
            vars.SetString("project_genre", "date");
        }
        else
        {
            vars.SetString("project_genre", pendingProject.ProjectDefinition.Genre);
        }

        string locationString = string.Empty;
        foreach (var def in pendingProject.ProjectDefinition.Variables)
        {
            if (def.Name == "location")
            {
                locationString = def.Value;
            }
        }
			
        vars.SetString("project_location", locationString);

        if (pendingProject.ProjectDefinition.SelfieCusts != null)
        {
            float perf = 0.0f;
            if (pendingProject.IsDate)
            {
                perf = ((float)pendingProject.Progress) / ((float)pendingProject.DateData.TargetPerformance);
            }
            else
            {
                perf = ((float)pendingProject.Progress) / ((float)pendingProject.ProjectRole.TargetPerformance);
            }

            float targetCustVal = (pendingProject.ProjectDefinition.SelfieCusts.Keys.Count - 1) * perf;
            int finalTargetCust = (int)targetCustVal;
            string messageKey = string.Format("project_complete_selfie_message:message_{0}", finalTargetCust);

            var selfieText = vars.FillInString(GameManager.Instance.GetGtComponent<ListManager>().GetRandomItem(gtHelpers.Hash(messageKey)));

            // Create a delegate to be called at the end of the popup.
            SelfieSharePopup.SharePopupDelegate closePopup = ((popup) =>
            {
                CompletePendingProject();
                GameManager.Instance.GetGtComponent<QuestManager>().Data.GoalProgressCheck(gtHelpers.Hash("selfie"), 0, 0, 0);
            });

            SelfieSharePopup.SharePopupDelegate takeSelfie = ((popup) =>
            {
                // Activate temp screen.
                var getter = new SelfieCustScreen.Data();

                getter.projInstance = pendingProject;
                getter.selfieText = selfieText;

                GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Selfie", getter);
            });

            popupManager.PopupProjectComplete(selfieText, closePopup, takeSelfie, pendingProject, true);
        }
        else
        {
            // With no selfie to post, the project ends as one that makes no post does.
            ShowProjectCompletePopupNoPost();
        }
    }

    /// <summary>
    /// Shows the project complete popup.
    /// </summary>
    private void ShowProjectCompletePopupNoPost()
    {
        var popupManager1 = GameManager.Instance.GetGtComponent<PopupManager>();
        popupManager1.PopupProjectCompleteNoPost( pendingProject, ((SimplePopup Popup) =>
        {
            CompletePendingProject();
        }));
    }

    private void SetupProjectNpcs(ProjectDefinition projDefinition, ProjScene projScene)
    {
        foreach (var keyValue in projScene.Npcs)
        {
            var keyValueString = keyValue.Key;
            var quest = GameObject.Find(keyValueString);
        }
    }

    private Dictionary<string, string> ParseNpcList(Dictionary<string, object> json)
    {
        Dictionary<string, string> map = new Dictionary<string, string>();
        if (json != null)
        {
            foreach (var keyValue in json)
            {
                map.Add(keyValue.Key, (string)keyValue.Value);
            }
        }
        return map;
    }

    private ProjectInstance SetFameReward(ProjectInstance projectInstance)
    {
        double fameAward = 0.0;
        if (projectInstance.IsDate)
        {
            var dateData = projectInstance.DateData;
            float percentComplete = ((float)projectInstance.Progress) / ((float)dateData.TargetPerformance);

            if (percentComplete < 0.2f)
                percentComplete = 0.0f;
            else if (percentComplete < 0.4f)
                percentComplete = 0.2f;
            else if (percentComplete < 0.6f)
                percentComplete = 0.4f;
            else if (percentComplete < 0.8f)
                percentComplete = 0.6f;
            else if (percentComplete < 1.0f)
                percentComplete = 0.8f;

            fameAward = dateData.MinFame + (dateData.MaxFame - dateData.MinFame) * percentComplete;
        }
        else
        {
            // Find the fame reward and scale definitions.
            ProjectReward pr = null;
            for (int i = 0; i < projectInstance.ProjectRole.ProjectRewards.Count; i++)
            {
                if (projectInstance.ProjectRole.ProjectRewards[i].Name == "fame")
                {
                    pr = projectInstance.ProjectRole.ProjectRewards[i];
                    break;
                }
            }

            ProjectRewardScale prs = null;
            if (pendingProject.ProjectPrefix != null)
            {
                for (int i = 0; i < projectInstance.ProjectPrefix.ProjectRewardScales.Count; i++)
                {
                    if (projectInstance.ProjectPrefix.ProjectRewardScales[i].Name == "fame")
                    {
                        prs = projectInstance.ProjectPrefix.ProjectRewardScales[i];
                        break;
                    }
                }
            }

            if (pr != null)
            {
                // Increment.
                float prWeight = ((float)projectInstance.Progress) / ((float)projectInstance.ProjectRole.TargetPerformance);

                if (prWeight < 0.4f)
                    prWeight = 0.2f;
                else if (prWeight < 0.6f)
                    prWeight = 0.4f;
                else if (prWeight < 0.8f)
                    prWeight = 0.6f;
                else if (prWeight < 1.0f)
                    prWeight = 0.8f;

                fameAward = pr.Min + (pr.Max - pr.Min) * prWeight;

                if (prs != null)
                    fameAward *= (double)prs.Scale;
            }
        }

        projectInstance.FameReward = fameAward;

        return projectInstance;
    }

    private void IncrementTotalProjectsCompleted()
    {
        if (GameManager.Instance != null && GameManager.Instance.GetGtComponent<VariableTable>() != null)
        {
            var v = GameManager.Instance.GetGtComponent<VariableTable>();
            int totalProjectsCompleted = v.GetValue("xplatform_total_projects_completed");
            totalProjectsCompleted++;
            v.SetValue("xplatform_total_projects_completed", totalProjectsCompleted);

            if(ASocial_Wrapper.Instance != null)
                ASocial_Wrapper.Instance.UpdateLeaderboard("projects", totalProjectsCompleted);
        }
    }

    #endregion Private Functions
    #region Get/Set

    /// <summary>
    /// Completes the pending project.
    /// </summary>
    public void CompletePendingProject()
    {
        // Award rewards.
        var player = GameManager.Instance.GetGtComponent<Player>();
        var playerPos = Vector2.zero;
        if (player != null && player.Avatar != null && player.Avatar.transform != null)
        {
            var pos = player.Avatar.transform.position;
            playerPos = new Vector2(pos.x, 0);
        }

        var rewardManager = GameManager.Instance.GetGtComponent<RewardManager>();
        var analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();

        Dictionary<string, int> rewards = GetRewardsForProject(pendingProject);

        foreach (var reward in rewards)
        {
            if (rewardManager != null)
            {
                if (reward.Key.Contains("giftbox_"))
                {
                    var giftboxId = reward.Key.Substring(8);
                    rewardManager.AddDelayedReward(playerPos, "giftbox", reward.Value, giftboxId);
                }
                else
                {
                    rewardManager.AddDelayedReward(playerPos, reward.Key, reward.Value);
                }
            }

            if (analytics != null)
            {
                if (reward.Key == "gems")
                {
                    analytics.LogCurrencySource(reward.Value, Zenmetor.ZenmetorAnalytic.CurrencySourceType.HC_SOURCE, "Game", "Project_Completion");
                }
                else if (reward.Key == "cash")
                {
                    analytics.LogCurrencySource(reward.Value, Zenmetor.ZenmetorAnalytic.CurrencySourceType.SC_SOURCE, "Game", "Project_Completion");
                }
            }
        }

        bool enjoyMinigame = false;

        if (pendingProject != null)
        {
            if (player != null && pendingProject.ProjectDefinition.IsRandomlyAssigned)
            {
                // Set the next offer time after completing this project.
                player.NextOfferTime = gtTime.SecondsSince1970();
            }

            // if they did decently, prompt them to rate the app
            if (pendingProject.IsDate)
            {
                enjoyMinigame = ((float)pendingProject.Progress / (float)pendingProject.DateData.TargetPerformance) >= 0.8f;
            }
            else
            {
                enjoyMinigame = ((float)pendingProject.Progress / (float)pendingProject.ProjectRole.TargetPerformance) >= 0.8f;
            }

        }


        if (enjoyMinigame)
        {
            VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();

            if (varTable != null && player != null && player.Data.CurrentLevel >= 7 
                && varTable.GetValue("kk_tutorial_done")==1) 
            {
                string currentAppVersion = gtApplication.GetAppVersion();

                // is this a new version of the app or is the version's prompt time == today

                if (varTable.GetString("currentRatingVersion") != currentAppVersion || 
                    (varTable.GetValue("ratingPromptNextTime") !=0 && gtTime.SecondsSince1970() >= varTable.GetValue("ratingPromptNextTime")))
                {
                    string platformNiceName = "Play Store";

            #if UNITY_IOS
                    platformNiceName = "App Store";
            #endif

                    GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert(
                        "Like the game?",
                        string.Format("Having fun? Please show us some love in the {0}! Thanks!", platformNiceName),
                        "ok", "later",
                        (a) => // OK
                    {                                       
                        varTable.SetString("currentRatingVersion", gtApplication.GetAppVersion());
                        varTable.SetValue("ratingPromptNextTime", 0);

                        GameManager.Instance.OpenAppStorePage();
                    }, (a) => // LATER
                    {                                           
                        varTable.SetString("currentRatingVersion", gtApplication.GetAppVersion());
                        varTable.SetValue("ratingPromptNextTime", (int)gtTime.SecondsSince1970() + 60 * 60 * 24 * 5); // wait 5 more days
                    });
                }
            }
        }

        // Remove project from list of completed projects.
        completedProjects.Remove(pendingProject);

        //Save
        var completedProjectList = new List<Dictionary<string, object>>();
        foreach (var completedProj in completedProjects)
        {
            Dictionary<string, object> item = PackProjectInstanceForSave(completedProj);
            completedProjectList.Add(item);
        }

        saveData.UpdateInSave("CompletedProjects", completedProjectList, false);

        pendingProject = null;
        SetNextPendingProject();
    }

    public Dictionary<string, int> GetRewardsForProject(ProjectInstance projectInstance)
    {
        var rv = new Dictionary<string, int>();
        var rewards = new List<ProjectReward>();
        var scales = new List<ProjectRewardScale>();
        float percentComplete = 0.0f;

        if (projectInstance == null)
        {
            gtLogger.LogError(saveDataId, "ProjectManager.GetRewardsForProject, for some reason projectInstance is null.");
            return null;
        }

        var promoManager = GameManager.Instance.GetGtComponent<PromoManager>();

        if (projectInstance.IsDate)
        {
            var xpReward = new ProjectReward();
            xpReward.Name = "cash";
            xpReward.Min = projectInstance.DateData.CashReward;
            xpReward.Max = projectInstance.DateData.CashReward;
            rewards.Add(xpReward);

            var hardReward = new ProjectReward();
            hardReward.Name = "xp";
            hardReward.Min = projectInstance.DateData.XpReward;
            hardReward.Max = projectInstance.DateData.XpReward;
            rewards.Add(hardReward);

            var gemReward = new ProjectReward();
            gemReward.Name = "gems";
            gemReward.Min = projectInstance.DateData.GemsChance;
            gemReward.Max = projectInstance.DateData.GemsChance;
            rewards.Add(gemReward);

            if (promoManager != null)
            {
                var activeEventPromo = promoManager.GetActiveEventPromo();
                if (activeEventPromo != null && activeEventPromo.PromoType != PromoTypes.Community)
                {
                    var promoEventReward = new ProjectReward();
                    promoEventReward.Name = "promoEvent";
                    promoEventReward.Min = projectInstance.DateData.EventReward;
                    promoEventReward.Max = projectInstance.DateData.EventReward;
                    rewards.Add(promoEventReward);
                }
            }

            if (!KillSwitchManager.IsKilled("gacha"))
            {
                var giftReward = new ProjectReward();
                giftReward.Name = "giftbox_" + projectInstance.DateData.GiftboxId;
                giftReward.Min = projectInstance.DateData.NumGiftboxes;
                giftReward.Max = projectInstance.DateData.NumGiftboxes;
                giftReward.Chance = projectInstance.DateData.GiftboxChance;
                rewards.Add(giftReward);
            }

            percentComplete = ((float)projectInstance.Progress) / ((float)projectInstance.DateData.TargetPerformance);
        }
        else
        {
            // Collect Rewards and Reward Scales.
			rewards = new List<ProjectReward>(projectInstance.ProjectRole.ProjectRewards);

			if (promoManager != null) 
			{ 
				// we don't want to get promo rewards for this mission.
				// remove it
				var activeEventPromo = promoManager.GetActiveEventPromo();
				if (activeEventPromo != null && activeEventPromo.PromoType == PromoTypes.Community)
				{
					for ( int i = rewards.Count - 1; i >= 0; i-- )
					{
						if ( rewards[i].Name == "promoEvent" )
						{
							rewards.RemoveAt(i);
						}
					}					
				}
			}


			scales = projectInstance.ProjectPrefix == null ? 
                new List<ProjectRewardScale>() : projectInstance.ProjectPrefix.ProjectRewardScales;

            percentComplete = ((float)projectInstance.Progress) / ((float)projectInstance.ProjectRole.TargetPerformance);
        }

        if (percentComplete >= 0.2f)
        {
            bool gemCheck = false;
            int gemCheckAmt = 0;
            for (int i = 0; i < rewards.Count; i++)
            {
                if (pellaNo.Utilities.gtMath.DoubleEqualityCheck(rewards[i].Min, 0) && pellaNo.Utilities.gtMath.DoubleEqualityCheck(rewards[i].Max, 0))
                    continue;

                if (rewards[i].Name == "gems")
                {
                    if (percentComplete >= 1.0f && gtHelpers.PercentageCheck(UnityEngine.Random.Range((float)rewards[i].Min, (float)rewards[i].Max)))
                    {
                        gemCheck = true;
                    }
                }
                else if (rewards[i].Name == "starRewardsAmt")
                {
                    gemCheckAmt = (int)rewards[i].Max;
                }
                else if (rewards[i].Name.Contains("giftbox_"))
                {
                    if (projectInstance.RolledForRewards)
                    {
                        // This project had already been rolled for a gacha pull, add those results
                        // to the reward list, and don't roll again.
                        if (projectInstance.NumAwardedGiftboxes > 0 && !KillSwitchManager.IsKilled("gacha"))
                        {
                            rv.Add(rewards[i].Name, projectInstance.NumAwardedGiftboxes);
                        }
                    }
                    else
                    {
                        int count = 0;
                        for (int j = 0; j < (int)rewards[i].Min; j++)
                        {
                            if (gtHelpers.PercentageCheck((float)rewards[i].Chance))
                            {
                                count++;
                            }
                        }

                        if (count > 0 && !KillSwitchManager.IsKilled("gacha"))
                        {
                            rv.Add(rewards[i].Name, count);
                        }

                        projectInstance.RolledForRewards = true;
                        projectInstance.NumAwardedGiftboxes = count;
                    }
                }
                else if (rewards[i].Name != "fame" && rewards[i].Name != "promoEvent")
                {
                    float currValue = UnityEngine.Random.Range((float)rewards[i].Min, (float)rewards[i].Max);

                    for (int j = 0; j < scales.Count; j++)
                    {
                        if (scales[j].Name == rewards[i].Name)
                        {
                            currValue *= (float)scales[j].Scale;
                            break;
                        }
                    }

                    rv.Add(rewards[i].Name, (int)currValue);
                }

                // special case for non-movie-roles
                if (rewards[i].Name == "promoEvent" && percentComplete == 1.0f)
                {
                    if (promoManager && promoManager.HasActivePromo())
                    {
                        Promo activePromo = promoManager.GetActiveEventPromo ();
                        if (activePromo == null) {
                            continue;
                        }

                        float currValue = UnityEngine.Random.Range((float)rewards[i].Min, (float)rewards[i].Max);

                        CustomizationEngine ce = GameManager.Instance.GetGtComponent<CustomizationEngine>();
                        if (ce)
                        {
                            // Check for currency bonus
                            float currBonus = GetPlayerCurrencyBonus();
                            currValue += (currValue * currBonus);
                        }

                        if ((activePromo.PromoEventType == PromoEventTypes.Any) ||  // any project fulfills this promo
                            (activePromo.PromoEventType == PromoEventTypes.Date && projectInstance.IsDate) || // date projects fulfill this promo
                            (activePromo.PromoEventType == PromoEventTypes.CollaborativeProject && ((ProjectDefinition)projectInstance.ProjectDefinition).IsCollab())       || // Collab projects fulfill this promo 
                            (activePromo.PromoEventType == PromoEventTypes.HouseParty && projectInstance.ProjectDefinition.Type == "party")) // Party projects fulfill this promo 
                        {
                            rv.Add(rewards[i].Name, (int)currValue);
                        }
                        else if (activePromo.PromoEventType == PromoEventTypes.Project && (!projectInstance.IsDate && !((ProjectDefinition)projectInstance.ProjectDefinition).IsCollab() && projectInstance.ProjectDefinition.Type != "party"))
                        {
                            rv.Add(rewards[i].Name, (int)currValue);
                        }
                    }
                }
            }


            if (gemCheck && gemCheckAmt > 0)
            {
                rv.Add("gems", gemCheckAmt);
            }

        }

        return rv;
    }

    public float GetPlayerCurrencyBonus()
    {
        float rv = 0;

        var player = GameManager.Instance.GetGtComponent<Player>();
        var promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        var ce = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        if (ce && player && promoManager)
        {
            foreach (var unlockKey in player.CustomizationHandler.UnlockedItems)
            {
                var item = ce.GetStoreItem(player.Sex, unlockKey);
                if (item != null && promoManager.GetActiveEventPromo() != null && item.PromoId == promoManager.GetActiveEventPromo().PromoID)
                {
                    rv += (float)item.CurrencyBonus;
                }
            }
        }

        return rv;
    }

    public override void EndProject(ProjectInstance projectInstance)
    {
        // give out any rewards!
        // NOTE: this must be called before triggering the "Finish Project" popup
        // because the "LEVEL UP!" has to trigger an event before the project complete
        // animation
        pellaNo.Objects.gtStaticComponent<gtRewardManager>.Instance.TriggerAllRewards();

        ProjectDefinition def = projectInstance.ProjectDefinition as ProjectDefinition;
        if (def.IsCollab())
        {
            // don't do the default stuff for collab projects
            return;
        }

        IncrementTotalProjectsCompleted();

        var masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();
        switch (projectInstance.ProjectDefinition.Platform)
        {
            case "audio":
                masteryManager.AwardMastery("audio", 1);
                break;
            case "video":
                masteryManager.AwardMastery("video", 1);
                break;
            case "appearance":
                masteryManager.AwardMastery("appearances", 1);
                break;
            case "modeling":
                masteryManager.AwardMastery("modeling", 1);
                break;
            case "photoshoot":
                masteryManager.AwardMastery("photoshoots", 1);
                break;
            case "party":
                masteryManager.AwardMastery("party", 1);
                break;
            case "date":
                masteryManager.AwardMastery("dates", 1);
                break;
        }

        base.EndProject(projectInstance);
    }

    public void EndCollabProject(ProjectInstance projectInstance)
    {
        base.EndProject(projectInstance);
    }

    [Serializable]
    public class TypeIconDefinition
    {
        public string type;
        public Sprite Sprite1x;
        public Sprite Sprite2x;
        public Sprite Sprite1xSmall;
        public Sprite Sprite2xSmall;
    }

	public TypeIconDefinition GetTypeIcon(gtProjectDefinition definition)
	{
		if (definition.Type == "date") {
			return GetTypeIcon ("dating");
		} else {
			return GetTypeIcon(definition.Platform);
		}
	}

	public TypeIconDefinition GetTypeIcon(string typeId)
	{
		for (int i = 0; i < typeIcons.Length; i++) 
		{
			if (typeIcons[i].type == typeId)
			{
				return typeIcons [i];
			}
		}
		return typeIcons [0];
	}

    public void SetProjectCostarNpc(ProjectInstance inst, string id)
    {
        inst.CostarNpcId = id;

        var pil = (List<Dictionary<string, object>>)saveData.GetFromSave("ProjectInstances");
        for (int i = 0; i < pil.Count; i++)
        {
            if ((uint)pil[i]["StartTime"] == inst.StartTime && (string)pil[i]["DefinitionName"] == inst.ProjectDefinition.Name)
            {
                pil[i]["CostarNpcId"] = id;
                break;
            }
        }
    }

    private void SetupSaveData()
    {
        saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));

        var itemList = new List<Dictionary<string, object>>();
        for (int i = 0; i < ProjectInstances.Count; i++)
        {
            Dictionary<string, object> item = PackProjectInstanceForSave(ProjectInstances[i]);
            itemList.Add(item);

        }
        saveData.AddToSave("ProjectInstances", itemList);

        var saveProjectList = new List<string>();
        var saveDateList = new List<string>();
        var saveDateRolesList = new List<List<int>>();
        var saveRoleIdList = new List<string>();
        var saveTitleList = new List<string>();
        var saveCancelTimeList = new List<uint>();

        for (int i = 0; i < auditionProjects.Count; i++)
        {
            saveProjectList.Add(auditionProjects[i].Name);
            saveDateList.Add(auditionProjects[i].DateNpc);

            if (auditionProjects[i].DateData != null)
            {
                var dateRoleIdx = new List<int>();
                dateRoleIdx.Add(auditionProjects[i].DateData.MinMastery);
                dateRoleIdx.Add(auditionProjects[i].DateData.MaxMastery);
                dateRoleIdx.Add(auditionProjects[i].DateData.Duration);
                saveDateRolesList.Add(dateRoleIdx);
            }

            saveRoleIdList.Add(auditionProjects[i].RoleId);
            saveTitleList.Add(auditionProjects[i].ProjectTitle);
            saveCancelTimeList.Add(auditionProjects[i].AutoCancelTime);
        }

        saveData.AddToSave("AuditionProjects", saveProjectList);
        saveData.AddToSave("AuditionDates", saveDateList);
        saveData.AddToSave("AuditionDateRoles", saveDateRolesList);
        saveData.AddToSave("AuditionRoleIds", saveRoleIdList);
        saveData.AddToSave("AuditionTitles", saveTitleList);
        saveData.AddToSave("AuditionCancelTimes", saveCancelTimeList);

        itemList = new List<Dictionary<string, object>>();
        for (int i = 0; i < completedProjects.Count; i++)
        {
            Dictionary<string, object> item = PackProjectInstanceForSave(completedProjects[i]);
            itemList.Add(item);

        }
        saveData.AddToSave("CompletedProjects", itemList);
    }

    private bool LoadSavedData(Dictionary<string, object> loadedData)
    {
        int loadedDataVersion = 1;
        object projData = null;
        if (loadedData.TryGetValue("META", out projData))
        {
            var metaData = projData as Dictionary<string, object>;
            if (metaData.ContainsKey("Version"))
            {
                loadedDataVersion = Convert.ToInt32(metaData["Version"]);
            }
        }

        if (loadedData.ContainsKey("META"))
        {
            if (!loadedData.ContainsKey("ProjectInstances"))
            {
                gtLogger.LogError("projects", "Problem loading project manager data, missing ProjectInstances entry.");
                return false;
            }

            var items = loadedData["ProjectInstances"] as List<object>;
            for (int i = 0; i < items.Count; i++)
            {
                var itemData = items[i] as Dictionary<string, object>;
                var inst = ReadProjectInstanceFromSave(itemData, loadedDataVersion);
                if(inst != null)
                    ProjectInstances.Add(inst);
            }

            if (loadedData.ContainsKey("AuditionProjects") && loadedData.ContainsKey("AuditionDates"))
            {
                var projectNames = loadedData["AuditionProjects"] as List<object>;
                var dateNpcNames = loadedData["AuditionDates"] as List<object>;
                var dateTimeLimits = loadedData["AuditionDateRoles"] as List<object>;
                var roleNames = loadedData["AuditionRoleIds"] as List<object>;
                var titleValues = loadedData["AuditionTitles"] as List<object>;
                var cancelTimes = loadedData["AuditionCancelTimes"] as List<object>;

                if (projectNames != null && dateNpcNames != null && roleNames != null && titleValues != null && cancelTimes != null)
                {
                    for (int i = 0; i < projectNames.Count; i++)
                    {
                        if (projectNames[i] != null && dateNpcNames[i] != null && roleNames[i] != null && titleValues[i] != null)
                        {
                            var projDef = (ProjectDefinition)GetProjectDefinition((string)projectNames[i]);
                            projDef.DateNpc = (string)dateNpcNames[i];

                            if (dateTimeLimits != null && i < dateTimeLimits.Count && dateTimeLimits[i] != null)
                            {
                                var dateRoleIdx = dateTimeLimits[i] as List<object>;
                                if (dateRoleIdx != null && dateRoleIdx.Count >= 3)
                                {
                                    var dateMin = Convert.ToInt32(dateRoleIdx[0]);
                                    var dateMax = Convert.ToInt32(dateRoleIdx[1]);
                                    var dateTime = Convert.ToInt32(dateRoleIdx[2]);

                                    var useDateData = GetDateDataUsingValues(dateMin, dateMax, dateTime);

                                    projDef.DateData = useDateData;
                                }

                                if (projDef.DateData == null && !string.IsNullOrEmpty(projDef.DateNpc))
                                {
                                    NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
                                    if (npcManager != null)
                                    {
                                        NPC npc = npcManager.GetNPCByUniqueId(projDef.DateNpc);
                                        if (npc != null)
                                        {                                            
                                            projDef.DateData = GetDateDataForRelationshipMastery(npc.RelationshipLevel);
                                        }
                                    }
                                }
                            }

                            projDef.RoleId = (string)roleNames[i];
                            projDef.ProjectTitle = (string)titleValues[i];
                            projDef.AutoCancelTime = Convert.ToUInt32(cancelTimes[i]);

                            projDef.ProjectRole = GetProjectRoleById(projDef.RoleId);

                            auditionProjects.Add(projDef);
                        }
                    }
                }
            }

            if (loadedData.ContainsKey("CompletedProjects"))
            {
                var completed = loadedData["CompletedProjects"] as List<object>;
                if (completed != null)
                {
                    foreach (var comp in completed)
                    {
                        var itemData = comp as Dictionary<string, object>;
                        var inst = ReadProjectInstanceFromSave(itemData, loadedDataVersion);

                        if (inst != null)
                            completedProjects.Add(inst);
                    }
                }
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    private Dictionary<string, object> PackProjectInstanceForSave(ProjectInstance projectInstance)
    {
        var dictItem = new Dictionary<string, object>();
        dictItem.Add("StartTime", projectInstance.StartTime);
        dictItem.Add("Progress", projectInstance.Progress);
        dictItem.Add("DefinitionName", projectInstance.ProjectDefinition.Name);


        if (projectInstance.ProjectRole != null)
        {
            dictItem.Add("RoleName", projectInstance.ProjectRole.Id);
        }
        else
        {
            dictItem.Add("RoleName", string.Empty);
        }

        if (projectInstance.ProjectPrefix != null)
        {
            dictItem.Add("PrefixName", projectInstance.ProjectPrefix.Id);
        }
        else
        {
            dictItem.Add("PrefixName", string.Empty);
        }

        dictItem.Add("IsDate", projectInstance.IsDate);
        if (projectInstance.IsDate)
        {
            dictItem.Add("DateMasteryMin", projectInstance.DateData.MinMastery);
            dictItem.Add("DateMasteryMax", projectInstance.DateData.MaxMastery);
            dictItem.Add("DateMasteryTime", projectInstance.DateData.Duration);
        }

        dictItem.Add("InitialMastery", projectInstance.InitialMastery);
        dictItem.Add("DateNpcId", projectInstance.DateNpcId);
        dictItem.Add("CostarNpcId", projectInstance.CostarNpcId);
        dictItem.Add("ProjectTitle", projectInstance.ProjectTitle);
        dictItem.Add("RolledForRewards", projectInstance.RolledForRewards);
        dictItem.Add("NumAwardedGiftboxes", projectInstance.NumAwardedGiftboxes);

        return dictItem;
    }

    private ProjectInstance ReadProjectInstanceFromSave(Dictionary<string, object> item, int loadedDataVersion)
    {
        if (item == null ||
            !item.ContainsKey("StartTime") ||
            !item.ContainsKey("Progress") ||
            !item.ContainsKey("IsDate") ||
            !item.ContainsKey("DefinitionName") ||
            !item.ContainsKey("InitialMastery") ||
            !item.ContainsKey("DateNpcId"))
        {
            gtLogger.LogError("projects", "Problem loading project manager data, missing one or more ProjectInstance data items.");
            return null;
        }

        ProjectInstance tempInstance = new ProjectInstance();
        tempInstance.StartTime = Convert.ToUInt32(item["StartTime"]);
        tempInstance.Progress = Convert.ToInt32(item["Progress"]);
        tempInstance.InitialMastery = Convert.ToInt32(item["InitialMastery"]);
        tempInstance.IsDate = Convert.ToBoolean(item["IsDate"]);
        tempInstance.DateNpcId = Convert.ToString(item["DateNpcId"]);
        tempInstance.CostarNpcId = Convert.ToString(item["CostarNpcId"]);
        tempInstance.ProjectTitle = Convert.ToString(item["ProjectTitle"]);

        if (loadedDataVersion >= 2)
        {
            if (item.ContainsKey("RolledForRewards"))
            {
                tempInstance.RolledForRewards = Convert.ToBoolean(item["RolledForRewards"]);
            }

            if (item.ContainsKey("NumAwardedGiftboxes"))
            {
                tempInstance.NumAwardedGiftboxes = Convert.ToInt32(item["NumAwardedGiftboxes"]);
            }
        }

        tempInstance.ProjectDefinition = GetProjectDefinition(Convert.ToString(item["DefinitionName"]));
        tempInstance.ProjectRole = null;
        if (!string.IsNullOrEmpty((string)item["RoleName"]))
        {
            tempInstance.ProjectRole = GetProjectRole(Convert.ToString(item["RoleName"]));
        }
        tempInstance.ProjectPrefix = null;
        if (!string.IsNullOrEmpty((string)item["PrefixName"]))
        {
            tempInstance.ProjectPrefix = GetProjectPrefix(Convert.ToString(item["PrefixName"]));
        }

        tempInstance.DateData = null;
        if (tempInstance.IsDate)
        {
            tempInstance.DateData = GetDateDataForRelationshipMastery(tempInstance.InitialMastery);

            int min = 0, max = 0, dur = 0;
            if (item.ContainsKey("DateMasteryMin") && item.ContainsKey("DateMasteryMax") && item.ContainsKey("DateMasteryTime"))
            {
                min = Convert.ToInt32(item["DateMasteryMin"]);
                max = Convert.ToInt32(item["DateMasteryMax"]);
                dur = Convert.ToInt32(item["DateMasteryTime"]);
            }

            var useDateData = GetDateDataUsingValues(min, max, dur);
            if (useDateData != null)
            {
                tempInstance.DateData = useDateData;
            }
            else
            {
                tempInstance.DateData = GetDateDataForRelationshipMastery(tempInstance.InitialMastery);
            }
        }

        return tempInstance;
    }

    private bool OnSaveTrigger(string bucket)
    {
        if (saveData != null)
        {
            bool isDirty = saveData.Dirty;

            if (saveData.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, isDirty);
				return true;
            }
        }

        gtLogger.LogWarning(saveDataId, "Failed to finalize save data!");

		return false;
    }

    protected override void ProjectEnded(ProjectInstance projectInstance)
    {
        // Remove instance from Save.
        var ppl = (List<Dictionary<string, object>>)saveData.GetFromSave("ProjectInstances");
        for (int i = 0; i < ppl.Count; i++)
        {
            if ((uint)ppl[i]["StartTime"] == projectInstance.StartTime && (string)ppl[i]["DefinitionName"] == projectInstance.ProjectDefinition.Name)
            {
                ppl.RemoveAt(i);
                break;
            }
        }

        ProjectDefinition projDef = projectInstance.ProjectDefinition as ProjectDefinition;

        var questManager = GameManager.Instance.GetGtComponent<QuestManager>();
        var taskManager = GameManager.Instance.GetGtComponent<TaskManager>();
        var npcManager = GameManager.Instance.GetGtComponent<NPCManager>();

        // Notify anyone waiting on a project this has finished.
        NPC waitingOnNpc = npcManager.GetNPCByUniqueId(projectInstance.DateNpcId);

        if(waitingOnNpc != null)
        {
            waitingOnNpc.CompleteProjectWithPlayer(projectInstance);
        }

        float percentComplete = 0.0f;
        if (projectInstance.IsDate)
        {
            percentComplete = ((float)projectInstance.Progress) / ((float)projectInstance.DateData.TargetPerformance);
        }
        else
        {
            percentComplete = ((float)projectInstance.Progress) / ((float)projectInstance.ProjectRole.TargetPerformance);
        }
        int numStarsScale = (int)(percentComplete * 5);

        var rewards = GetRewardsForProject(projectInstance);
        int earnedInProject = 0;
        if (rewards.ContainsKey("cash"))
            earnedInProject = rewards["cash"];

        questManager.Data.GoalProgressCheck(gtHelpers.Hash("project"), gtHelpers.Hash(projDef.Name), 0, 0);
        questManager.Data.GoalProgressCheck(gtHelpers.Hash("delayed_project"), gtHelpers.Hash(projDef.Name), 0, 0);
        questManager.Data.GoalProgressCheck(gtHelpers.Hash("any_project"), gtHelpers.Hash("NO_GENRE"), 0, 0);
        questManager.Data.GoalProgressCheck(gtHelpers.Hash("any_project"), gtHelpers.Hash(projectInstance.ProjectDefinition.Genre), 0, 0);
        questManager.Data.GoalProgressCheck(gtHelpers.Hash("any_project_platform"), gtHelpers.Hash(projectInstance.ProjectDefinition.Platform), 0, 0);
        questManager.Data.GoalProgressCheck(gtHelpers.Hash("earn_in_project"), 0, earnedInProject, numStarsScale);
        questManager.Data.GoalProgressCheck(gtHelpers.Hash("earn_in_genre_project"), gtHelpers.Hash(projectInstance.ProjectDefinition.Genre), earnedInProject, numStarsScale);
        questManager.Data.GoalProgressCheck(gtHelpers.Hash("earn_in_genre_project"), gtHelpers.Hash("NO_GENRE"), earnedInProject, numStarsScale);

        if (projectInstance.IsDate)
        {
            var dateNpc = npcManager.GetNPCByUniqueId(projectInstance.DateNpcId);
            if(dateNpc != null)
            {
                questManager.Data.GoalProgressCheck(gtHelpers.Hash("date_at_location"), gtHelpers.Hash(projectInstance.ProjectDefinition.ProjectScenes[0].SceneName), 0, 0);
                questManager.Data.GoalProgressCheck(gtHelpers.Hash("date_any_npc"), gtHelpers.Hash(dateNpc.Industry), (int)dateNpc.Fame, 0);
                questManager.Data.GoalProgressCheck(gtHelpers.Hash("date_any_npc"), gtHelpers.Hash("NO_INDUSTRY"), (int)dateNpc.Fame, 0);
            }
        }

		GameManager.Instance.GetGtComponent<QuestManager>().ChangeNumProjectVariable(projDef, -1);

        // Add to completed projects to be awarded and removed on find.
        completedProjects.Add(projectInstance);

        // Add to the saved completed projecst list so we properly recreate this list on restores and hot-starts after close.
        var completedProjectList = new List<Dictionary<string, object>>();

        for (int i = 0; i < completedProjects.Count; i++)
        {
            Dictionary<string, object> item = PackProjectInstanceForSave(completedProjects[i]);
            completedProjectList.Add(item);

        }
        saveData.UpdateInSave("CompletedProjects", completedProjectList, false);

        SetNextPendingProject();

        if (taskManager.CurrentlyOpenTask != null)
        {
            taskManager.CurrentlyOpenTask.CloseTaskOptions();
        }

        questManager.RefreshAllChatWindows();
        GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();

        RefreshProjectProgressUI(false, null);
    }

	protected override void ProjectStarted(ProjectInstance projectInstance)
	{
        for (int i = 0; i < auditionProjects.Count; i++)
        {
            if (projectInstance.ProjectDefinition.Name == auditionProjects[i].Name)
            {
                var saveProjectList = (List<string>)saveData.GetFromSave("AuditionProjects");
                var saveDateList = (List<string>)saveData.GetFromSave("AuditionDates");
                var saveDateRolesList = saveData.GetFromSave("AuditionDateRoles") as List<List<int>>;
                var saveRoleIdList = (List<string>)saveData.GetFromSave("AuditionRoleIds");
                var saveTitleList = (List<string>)saveData.GetFromSave("AuditionTitles");
                var saveCancelTimeList = (List<uint>)saveData.GetFromSave("AuditionCancelTimes");

                saveProjectList.RemoveAt(i);
                saveDateList.RemoveAt(i);
                if (saveDateRolesList != null && i < saveDateRolesList.Count)
                    saveDateRolesList.RemoveAt(i);
                saveRoleIdList.RemoveAt(i);
                saveTitleList.RemoveAt(i);
                saveCancelTimeList.RemoveAt(i);

                saveData.UpdateInSave("AuditionProjects", saveProjectList, false);
                saveData.UpdateInSave("AuditionDates", saveDateList, false);

                if (saveDateRolesList != null)
                    saveData.UpdateInSave("AuditionDateRoles", saveDateRolesList, false);

                saveData.UpdateInSave("AuditionRoleIds", saveRoleIdList, false);
                saveData.UpdateInSave("AuditionTitles", saveTitleList, false);
                saveData.UpdateInSave("AuditionCancelTimes", saveCancelTimeList, false);

                auditionProjects.RemoveAt(i);
                break;
            }
        }

        var item = PackProjectInstanceForSave(projectInstance);
        var itemList = (List<Dictionary<string, object>>)saveData.GetFromSave("ProjectInstances");
        itemList.Add(item);

        saveData.UpdateInSave("ProjectInstances", itemList, false);
	}

    protected override void ProjectProgressed(ProjectInstance projectInstance, int amountProgressed)
    {
        // Add currentProject.Progress to save file data.
        var projectList = (List<Dictionary<string, object>>)saveData.GetFromSave("ProjectInstances");
        for (int i = 0; i < projectList.Count; i++)
        {
            if ((uint)projectList[i]["StartTime"] == projectInstance.StartTime && (string)projectList[i]["DefinitionName"] == projectInstance.ProjectDefinition.Name)
            {
                projectList[i]["Progress"] = projectInstance.Progress;
                break;
            }
        }

        if (CurrentActiveProject == projectInstance)
        {
            RefreshProjectProgressUI(true, projectInstance);
        }

        ProjectDefinition def = projectInstance.ProjectDefinition as ProjectDefinition;
        if (def.IsCollab())
        {
            GameManager.Instance.GetGtComponent<GigManager>().ProjectRewardCollected(amountProgressed);
        }          
    }

    protected override gtProjectDefinition ParseProjectFile<T>(string filename, Dictionary<string, object> json)
    {
        var projDefinition = (ProjectDefinition)base.ParseProjectFile<ProjectDefinition>(filename, json);

        if (json.ContainsKey("audition_scene"))
        {
            Dictionary<string, object> auditionSceneJson = json["audition_scene"] as Dictionary<string, object>;
            if (auditionSceneJson != null)
            {
                projDefinition.AuditionScene = (ProjScene)ParseProjectScene<ProjScene>(auditionSceneJson);
            }
        }
        if (json.ContainsKey("npc_list"))
        {
            Dictionary<string, object> npcListJson = json["npc_list"] as Dictionary<string, object>;
            if (npcListJson != null)
            {
                projDefinition.NpcList = ParseNpcList(npcListJson);
            }
            else
            {
                projDefinition.NpcList = new Dictionary<string, string>();
            }
        }
        else
        {
            projDefinition.NpcList = new Dictionary<string, string>();
        }

        return projDefinition;
    }

    protected override ProjectScene ParseProjectScene<T>(Dictionary<string, object> projectSceneJson)
    {
        var projScene = (ProjScene)base.ParseProjectScene<ProjScene>(projectSceneJson);

        if (projectSceneJson.ContainsKey("npcs"))
        {
            projScene.Npcs = ParseNpcList(projectSceneJson["npcs"] as Dictionary<string, object>);
        }
        else
        {
            projScene.Npcs = new Dictionary<string, string>();
        }

        if (projectSceneJson.ContainsKey("chat"))
        {
            Dictionary<string, object> chatJson = projectSceneJson["chat"] as Dictionary<string, object>;

            if (chatJson != null)
            {
                if (chatJson.ContainsKey("npc_id"))
                {
                    projScene.AuditionChatName = (string)chatJson["npc_id"];
                }
            }
        }

        return projScene;
    }

    #endregion Manager Implementation

    #region Sub-Classes

    public class ProjectDefinition : gtProjectDefinition
    {
        public Dictionary<string, string> NpcList = null;
        public ProjScene AuditionScene;

        public string DateNpc = string.Empty;       // The npc of which the player is dating for this project.
        public ProjectDateData DateData;
        public uint AutoCancelTime = 0;
        public string ProjectTitle = string.Empty;
        public string RoleId = string.Empty;
        public gtProjectManager.ProjectRole ProjectRole = null;

        public bool IsDate      { get { return String.Compare(Type, "date") == 0; } }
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

        public bool MakesPost()
        {
            for (int i = 0; i < Variables.Count; i++)
            {
                if (Variables[i].Name == "no_post")
                {
                    return Variables[i].Value != "true";
                }                
            }

            return true;
        }
    }

    public class ProjScene : gtProjectManager.ProjectScene
    {
        public Dictionary<string, string> Npcs;

        public string AuditionChatName = string.Empty;      // The npc of which will talk at the player to start the project.
    }

    #endregion Sub-Classes
}
