/*
 * Runs a group gig: a collaborative project shared with other players through a game server.
 * Starting or joining a gig, claiming a task option and completing it each send an HTTP request.
 * Each response goes through TryUpdateGigFromServer and UpdateGigFromServer, which rewrite the
 * local GroupGig (members, active tasks, claimed options, progress) and push the changes into
 * TaskManager and ProjectManager. Every response also schedules the next poll five seconds later,
 * and OnUpdate sends it. The gig id, project name, start time, cooldown, pending-end flag and
 * unconfirmed completions are saved through SaveGameManager, and a saved gig restarts its project
 * and resyncs on load.
 */
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.torveLio;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Web;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Convert = System.Convert;
using Object = System.Object;

/// <summary>
/// Holds at most one active gig, in activeGroupGig. Other systems read it through ActiveGroupGig
/// and InProjectScene.
/// </summary>
public class GigManager : gtComponent
{
    /// <summary>
    /// Signature shared by the server callbacks, so FailServerCall can invoke any of them with a
    /// null response and debugFail set to true.
    /// </summary>
    public delegate void DebugServerFail(gtResponse response, bool debugFail);

    /// <summary>
    /// Receives the gig dictionary from GetGigInfoFromResponse, or null when the response body
    /// cannot be parsed into one.
    /// </summary>
    public delegate void GetGigInfoResponse(Dictionary<string, Object> gigInfo);

    /// <summary>
    /// Tells a caller whether its request came back with status 200. FailServerCall and the
    /// rejected paths of OnTaskOptionClicked pass false.
    /// </summary>
    public delegate void ServerCallResponse(bool succeeded);

    /// <summary>
    /// Each send method passes the salt for its own endpoint to gtRequest.Send: create, join, get,
    /// claim task and complete task.
    /// </summary>
    private const string SaltGigCreate = "SALT_GIG_CREATE_PLACEHOLDER";
    private const string SaltGigJoin = "SALT_GIG_JOIN_PLACEHOLDER";
    private const string SaltGigGet = "SALT_GIG_GET_PLACEHOLDER";
    private const string SaltGigClaimTask = "SALT_GIG_CLAIM_TASK_PLACEHOLDER";
    private const string SaltGigCompleteTask = "SALT_GIG_COMPLETE_TASK_PLACEHOLDER";

    /// <summary>
    /// Written into the save metadata. LoadSavedData restores only data whose stored version equals
    /// 1, so changing this also needs a matching load branch.
    /// </summary>
    private const int currentSaveVersion = 1;

    /// <summary>
    /// Key under which SaveGameManager stores this component's data. It is also the log tag for
    /// save and scene errors.
    /// </summary>
    private const string META_KEY = "GigManager";

    private SaveFile saveData;

    /// <summary>
    /// Null means no gig. Many private methods dereference this without a null check, so they
    /// depend on being reached only while a gig exists.
    /// </summary>
    private GroupGig activeGroupGig;

    public GroupGig ActiveGroupGig
    {
        get { return activeGroupGig; }
    }

    /// <summary>
    /// True only while the loaded scene belongs to the gig's project. It gates character placement
    /// and changes to the task option UI.
    /// </summary>
    private bool inProjectScene;

    public bool InProjectScene
    {
        get { return inProjectScene; }
    }

    /// <summary>
    /// Set by ProjectEnded while the final server state is awaited. It blocks task clicks and
    /// repeat end requests until EndGroupGig clears it.
    /// </summary>
    private bool projectPendingEnd;

    /// <summary>
    /// Unix seconds before which CanStartNewGig refuses. A normal end sets it to now plus COOLDOWN;
    /// a forced end sets it to 0.
    /// </summary>
    private int nextGigAvaiableAt;

    /// <summary>
    /// Sum of "project" reward amounts from completed options that have not yet been collected.
    /// ProjectRewardCollected and CheckPendingCompletes lower it, and UpdateProject holds this much
    /// back from the server's progress.
    /// </summary>
    private int uncollectedRewards;

    /// <summary>
    /// Completions sent to the server but not yet settled, keyed "taskId;optionIndex". Each value
    /// holds "rewards" and "costs" strings in the form "name=amount;name=amount".
    /// CheckPendingCompletes pays them out and then empties the dictionary.
    /// </summary>
    private Dictionary<string, Object> pendingCompletes;

    /// <summary>
    /// Toggled by the fgig command. While set, every send skips its request and FailServerCall
    /// reports a failure instead.
    /// </summary>
    private bool failServerCalls;

    /// <summary>
    /// Sent to the server as the gig's "capacity".
    /// </summary>
    private const int MAX_MEMBERS = 3;

    /// <summary>
    /// 86400 seconds, which is 24 hours between the normal end of one gig and the start of the
    /// next.
    /// </summary>
    private const int COOLDOWN = 86400;

    /// <summary>
    /// Seconds after any server response before OnUpdate polls again.
    /// </summary>
    private const int GET_GIG_INFO_TIMER = 5;

    /// <summary>
    /// Unix time of the next scheduled poll, not of the last one. int.MaxValue means no poll is
    /// scheduled.
    /// </summary>
    private int lastGetGigInfo = int.MaxValue;

    /// <summary>
    /// Registers the debug console commands. Each handler returns the text the console shows.
    /// </summary>
    protected override void OnAwake()
    {
        //torveLio Commands
        torveLioConsole.AddCommand("sgig", "gig", "Starts a new gig", DebugStartGig);

        torveLioConsole.AddCommand("jgig", "gig", "Joins a gig", DebugJoinGig);

        torveLioConsole.AddCommand("pgig", "gig", "Prints info relating to the active gig", DebugPrintGig);

        torveLioConsole.AddCommand("gotogig", "gig", "Goes to the gig working space", DebugGotoGig);

        torveLioConsole.AddCommand("fgig", "gig", "Toggles flag to fail server calls", DebugFailServerGig);

        torveLioConsole.AddCommand("laggig", "gig", "Sets the time each server call will take to make, 0 will turn this feature off", DebugFailServerGig);
    }

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        TaskManager taskManager = GameManager.Instance.GetGtComponent<TaskManager>();

        // The three handlers read activeGroupGig without a null check, so they depend on gig task
        // events arriving only while a gig is active.
        taskManager.OnGigTaskOptionsOpened += OnTaskOptionsOpened;

        taskManager.OnGigTaskOptionClicked += OnTaskOptionClicked;

        taskManager.OnGigTaskOptionCompleted += OnTaskOptionCompleted;

        //Add Save Data
        if (Application.isPlaying)
        {
            // Must run first: it creates saveData and an empty pendingCompletes. LoadSavedData may
            // replace pendingCompletes, and UpdateSaveData writes into saveData.
            SetupSaveData();

            SaveGameManager saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();

            // When this is null, the defaults written by SetupSaveData stay in place.
            Dictionary<string, Object> existingSavedData = (Dictionary<string, Object>)saveManager.GetSaveData(META_KEY);

            if (existingSavedData != null)
            {
                LoadSavedData(existingSavedData);

                // Copies the restored fields back into saveData, so the next save keeps them.
                UpdateSaveData();
            }

            // Removed again in OnDestroy.
            saveManager.OnGameSaveHighestTriggered += OnSaveTriggered;

        }
    }

    protected override void OnUpdate()
    {
        if(lastGetGigInfo < gtTime.SecondsSince1970())
        {
            // Cleared before sending so only one poll is outstanding. The response's
            // TryUpdateGigFromServer schedules the next one.
            lastGetGigInfo = int.MaxValue;

            SendGetGigInfo();
        }
    }

    /// <summary>
    /// Unsubscribes from saves. The null check covers a SaveGameManager that is already gone during
    /// teardown.
    /// </summary>
    void OnDestroy()
    {
        base.OnDestroy();

        SaveGameManager saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();

        if (saveManager != null)
        {
            saveManager.OnGameSaveHighestTriggered -= OnSaveTriggered;
        }
    }

    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        // Reset first, so leaving the project scene clears the flag even when no gig is active.
        inProjectScene = false;

        if (activeGroupGig == null)
        {
            return;
        }

        ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();

        gtProjectManager.ProjectInstance projectInstance = null;
        gtLocationData currentLocation = sceneData;

        if (currentLocation != null)
        {
            projectInstance = projectManager.GetProjectInstanceForScene(currentLocation.UniqueId);
        }

        // A scene counts as the gig's scene when its project instance's definition name equals the
        // gig's project name.
        if (projectInstance != null && projectInstance.ProjectDefinition.Name == activeGroupGig.ProjectName)
        {
            inProjectScene = true;

            // The local player is skipped; only the other members get characters placed at
            // markers.
            for (int i = 0; i < activeGroupGig.Members.Count; i++)
            {
                if (activeGroupGig.Members[i] == GameManager.Instance.GetGtComponent<Player>().PlayerId)
                {
                    continue;
                }

                PlaceCharacter(activeGroupGig.Members[i]);
            }

            TaskManager taskManager = GameManager.Instance.GetGtComponent<TaskManager>();

            // Marks options the server reports complete, so the task objects of the freshly loaded
            // scene show them as done.
            for (int i = 0; i < activeGroupGig.AssignedTasks.Count; i++)
            {
                if (activeGroupGig.AssignedTasks[i].Complete)
                {
                    GigTask gigTask = taskManager.GetGigTask(activeGroupGig.AssignedTasks[i].TaskId);

                    gigTask.SetTaskOptionComplete(activeGroupGig.AssignedTasks[i].OptionIndex);
                }
            }

            GameManager.Instance.GetGtComponent<TaskManager>().SetGigTasksActive(activeGroupGig.ActiveTasks);
        }
    }

    #region Public Functions
    /// <summary>
    /// Shows a popup explaining a refusal. It returns true only when no gig is active and the
    /// cooldown has passed.
    /// </summary>
    public bool CanStartNewGig()
    {
        if (activeGroupGig != null)
        {
            ShowWhoopsPopup("You're already on a group gig!");

            return false;
        }

        if (nextGigAvaiableAt > gtTime.SecondsSince1970())
        {
            ShowTimerLeftPopup();

            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true once the create request is sent, not once the gig exists. The outcome arrives
    /// later through OnGroupGigStarted and serverCallResponse.
    /// </summary>
    public bool StartGroupGig(string groupId, string projectName, ServerCallResponse serverCallResponse = null)
    {
        if (!CanStartNewGig())
        {
            return false;
        }

        ProjectManager.ProjectDefinition projectDefinition = GetProjectDefinition(projectName);

        if (projectDefinition == null)
        {
            return false;
        }

        // Assigned before the request so a second start or join is refused while this one is in
        // flight, and so TryUpdateGigFromServer has an object to fill.
        activeGroupGig = new GroupGig();

        SendGroupGigStarted(groupId, projectDefinition, serverCallResponse);

        return true;
    }

    /// <summary>
    /// Skips the project check because the project name is only known from the server's reply,
    /// which OnJoinGroupGig validates through StartActiveGigProject.
    /// </summary>
    public bool JoinGroupGig(string gigId, ServerCallResponse serverCallResponse = null)
    {
        if (!CanStartNewGig())
        {
            return false;
        }

        activeGroupGig = new GroupGig();

        SendJoinGroupGig(gigId, serverCallResponse);

        return true;
    }

    /// <summary>
    /// Starts the gig's project locally, then lets UpdateProject apply the server's start time and
    /// progress. It returns false when there is no gig or the project fails GetProjectDefinition.
    /// </summary>
    public bool StartActiveGigProject()
    {
        if (activeGroupGig == null)
        {
            return false;
        }

        ProjectManager.ProjectDefinition projectDefinition = GetProjectDefinition(activeGroupGig.ProjectName);

        if (projectDefinition == null)
        {
            return false;
        }

        GameManager.Instance.GetGtComponent<ProjectManager>().StartProject(activeGroupGig.ProjectName);

        UpdateProject();

        return true;
    }

    /// <summary>
    /// Moves to the first scene of the gig's project. GetProjectInstance's result is used without a
    /// null check, so the project must already have been started by StartActiveGigProject.
    /// </summary>
    public void TransitionToGroupSpace()
    {
        if (activeGroupGig == null)
        {
            return;
        }

        ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();

        SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();

        gtProjectManager.ProjectInstance projectInstance = projectManager.GetProjectInstance(activeGroupGig.ProjectName);

        // GetProjectDefinition rejects projects with no scenes, so index 0 exists for any gig that
        // passed it.
        string firstSceneName = projectInstance.ProjectDefinition.ProjectScenes[0].SceneName;

        gtLocationData firstSceneData = sceneManager.GetLocationDataFromLocationId(firstSceneName);

        if (firstSceneData != null)
        {
            sceneManager.StartSceneTransition(firstSceneData);
        }
        else
        {
            gtLogger.LogError(META_KEY, "Failed to load the frist project scene ({0}) from location data", firstSceneName);
        }
    }

    /// <summary>
    /// Lowers uncollectedRewards by amount, so UpdateProject stops holding that much back from the
    /// server's progress.
    /// </summary>
    public void ProjectRewardCollected(int amount)
    {
        uncollectedRewards -= amount;
    }

    public void ProjectEnded()
    {
        // Set on every call, including repeats while an end is already pending.
        GameManager.Instance.GetGtComponent<VariableTable>().SetString("project_name", "syncing your group...");

        if (projectPendingEnd)
        {
            return;
        }

        projectPendingEnd = true;

        // Asks for the final state without ending the gig if the request fails, and settles
        // pending completes afterward. A reply with state "complete" ends the gig through
        // UpdateProject.
        SendGetGigInfo(false, true);
    }

    /// <summary>
    /// forceEnd waives the cooldown. OnGetGigInfo uses it when a restored gig cannot be confirmed
    /// by the server.
    /// </summary>
    public void EndGroupGig(bool forceEnd = false)
    {
        if (forceEnd)
        {
            nextGigAvaiableAt = 0;
        }
        else
        {
            nextGigAvaiableAt = (int)gtTime.SecondsSince1970() + COOLDOWN;
        }

        // Runs before activeGroupGig is cleared, because CheckPendingCompletes looks up assigned
        // tasks to decide whether to return costs or pay rewards.
        CheckPendingCompletes();

        activeGroupGig = null;

        inProjectScene = false;

        projectPendingEnd = false;

        // Stops polling, since SendGetGigInfo would otherwise dereference the null gig.
        lastGetGigInfo = int.MaxValue;

        uncollectedRewards = 0;

        UpdateSaveData();
    }
    #endregion Public Functions

    #region Save Data
    /// <summary>
    /// Dirty is read before DoFinalize runs, and that earlier value is what RegisterSaveData
    /// receives. It returns false and logs a warning when saveData is null or finalizing fails.
    /// </summary>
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

        gtLogger.LogWarning(META_KEY, "Failed to finalize save data!");

        return false;
    }

    /// <summary>
    /// Declares the six saved keys with their default values and creates a fresh pendingCompletes.
    /// </summary>
    private void SetupSaveData()
    {
        saveData = new SaveFile(new SaveMetaData(META_KEY, currentSaveVersion));

        pendingCompletes = new Dictionary<string, object>();

        saveData.AddToSave("id", string.Empty);

        saveData.AddToSave("project_name", string.Empty);

        saveData.AddToSave("start_time", 0);

        saveData.AddToSave("next_gig_at", 0);

        saveData.AddToSave("pending_end", false);

        saveData.AddToSave("pending_completes", pendingCompletes);
    }

    /// <summary>
    /// Writes the current gig fields into saveData. With no active gig, every key gets its default
    /// value.
    /// </summary>
    private void UpdateSaveData()
    {
        if(activeGroupGig == null)
        {
            saveData.UpdateInSave("id", string.Empty, false);

            saveData.UpdateInSave("project_name", string.Empty, false);

            saveData.UpdateInSave("start_time", 0, false);

            saveData.UpdateInSave("next_gig_at", 0, false);

            saveData.UpdateInSave("pending_end", false, false);

            saveData.UpdateInSave("pending_completes", pendingCompletes, false);
        }
        else
        {
            saveData.UpdateInSave("id", activeGroupGig.GigId, false);

            saveData.UpdateInSave("project_name", activeGroupGig.ProjectName, false);

            saveData.UpdateInSave("start_time", activeGroupGig.StartTime, false);

            saveData.UpdateInSave("next_gig_at", nextGigAvaiableAt, false);

            saveData.UpdateInSave("pending_end", projectPendingEnd, false);

            saveData.UpdateInSave("pending_completes", pendingCompletes, false);
        }
    }

    /// <summary>
    /// Restores a gig only when a META entry exists, its version is 1 and the saved id is
    /// non-empty. Anything else leaves the component with no gig.
    /// </summary>
    private void LoadSavedData(Dictionary<string, Object> loadedData)
    {
        if (loadedData.ContainsKey("META"))
        {
            SaveMetaData metaSaveData = new SaveMetaData((Dictionary<string, Object>)loadedData["META"]);

            if (metaSaveData.Version == 1)
            {
                if(loadedData.ContainsKey("id") && !string.IsNullOrEmpty((string)loadedData["id"]))
                {
                    activeGroupGig = new GroupGig();

                    activeGroupGig.GigId = (string)loadedData["id"];

                    activeGroupGig.ProjectName = (string)loadedData["project_name"];

                    // Convert.ToInt32 accepts whichever numeric type the stored value was read
                    // back as.
                    activeGroupGig.StartTime = Convert.ToInt32(loadedData["start_time"]);

                    nextGigAvaiableAt = Convert.ToInt32(loadedData["next_gig_at"]);

                    projectPendingEnd = Convert.ToBoolean(loadedData["pending_end"]);

                    if (loadedData.ContainsKey("pending_completes"))
                    {
                        // Copies into a new dictionary that replaces the empty one from
                        // SetupSaveData. UpdateSaveData stores this new one from then on.
                        pendingCompletes = new Dictionary<string, Object>(loadedData["pending_completes"] as Dictionary<string, Object>);
                    }

                    StartActiveGigProject();

                    // endIfFail force-ends the gig if the server cannot confirm it, and pending
                    // completes are settled. update is false because the restored Members list is
                    // empty, so every member counts as new and would otherwise raise a join popup.
                    SendGetGigInfo(true, true, false);
                }
            }
        }
    }
    #endregion Save Data

    #region Internal Functions
    /// <summary>
    /// Returns the first entry matching both the member and the task, or null.
    /// </summary>
    private AssignedTask GetAssignedTask(string member, string taskId)
    {
        for(int i = 0; i < activeGroupGig.AssignedTasks.Count; i++)
        {
            if (member == activeGroupGig.AssignedTasks[i].Member && taskId == activeGroupGig.AssignedTasks[i].TaskId)
            {
                return activeGroupGig.AssignedTasks[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns who holds the given option of a task, or an empty string when no one has claimed it.
    /// </summary>
    private string GetAssignedMember(string taskId, int option)
    {
        for (int i = 0; i < activeGroupGig.AssignedTasks.Count; i++)
        {
            if (taskId == activeGroupGig.AssignedTasks[i].TaskId && option == activeGroupGig.AssignedTasks[i].OptionIndex)
            {
                return activeGroupGig.AssignedTasks[i].Member;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Labels an option with its holder's name and sets its text, falling back to the option's own
    /// text when optionText is empty. optionIndex must be a valid index into the task's options.
    /// </summary>
    private void SetTaskOptionText(string taskId, int optionIndex, string member = "", string optionText = "")
    {
        TaskManager taskManager = GameManager.Instance.GetGtComponent<TaskManager>();

        GigTask gigTask = taskManager.GetGigTask(taskId);

        gtTaskOption taskOption = gigTask.Definition.TaskOptions[optionIndex];

        Friend info = GetFriendInfo(member);

        string memberName = string.Empty;

        if (info != null)
        {
            memberName = info.Name;
        }
        else
        {
            // GetFriendInfo may have only started a server fetch and returned null. In that case
            // the label reads "Friend" until a later refresh.
            memberName = (member == GameManager.Instance.GetGtComponent<Player>().PlayerId) ? "You" : "Friend";
        }

        gigTask.SetMemberName(taskOption, memberName);

        gigTask.SetTaskOptionText(taskOption, !string.IsNullOrEmpty(optionText) ? optionText : taskOption.Text);
    }

    /// <summary>
    /// Places the character now only if the friend's info is already known. Otherwise GetFriendInfo
    /// fetches it and places the character from the callback.
    /// </summary>
    private void PlaceCharacter(string member)
    {
        Friend friend = GetFriendInfo(member, true);

        if (friend != null)
        {
            PlaceCharacter(friend);
        }
    }

    /// <summary>
    /// Picks a marker role for another member from list positions. Other members get "member1" and
    /// "member2" in their Members order; for example, with Members [A,B,C] and local B, A is
    /// member1 and C is member2.
    /// </summary>
    private void PlaceCharacter(Friend friend)
    {
        string playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;

        if (friend.Id == playerId)
        {
            return;
        }

        ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();

        ProjectManager.ProjectDefinition projectDefinition = projectManager.GetProjectDefinition(activeGroupGig.ProjectName) as ProjectManager.ProjectDefinition;

        int myIndex = activeGroupGig.Members.IndexOf(playerId);

		int otherIndex = activeGroupGig.Members.IndexOf(friend.Id);

        // Index 2 keeps its value. A friend missing from Members gives -1 and the role "member-1",
        // which the NpcList check below rejects.
        switch(otherIndex)
        {
            case 0:
                otherIndex = 1;
                break;
            case 1:
                otherIndex = ((myIndex == 0) ? 1 : 2);
                break;
        }

        string npcRole = "member" + otherIndex;

        if (!projectDefinition.NpcList.ContainsKey(npcRole))
        {
            gtLogger.LogError("gig", "The npc list for gig project \"{0}\" does not contain an entry for {1}", activeGroupGig.ProjectName, npcRole);

            return;
        }

        // Looks only at the project scene that is the current location, then at its marker whose
        // role matches. The marker's key is what FindAndPlaceGigCharacter receives.
        for (int p = 0; p < projectDefinition.ProjectScenes.Count; p++)
        {
            ProjectManager.ProjScene projectScene = projectDefinition.ProjectScenes[p] as ProjectManager.ProjScene;

            if (projectScene.SceneName != gtLocation.CurrentLocation.Data.UniqueId)
            {
                continue;
            }

            foreach (KeyValuePair<string, string> kvp in projectScene.Npcs)
            {
                if (npcRole == kvp.Value)
                {
                    PlacedCharacter.FindAndPlaceGigCharacter(friend, kvp.Key);

                    return;
                }
            }
        }

        // Reached when the current location is not one of the project's scenes or has no marker
        // for this role.
        gtLogger.LogWarning("gig", "Could not find any marker to place a member on :(");
    }

    /// <summary>
    /// Looks a member up in this order: the local player's own record, the gig's cached
    /// FriendInfos, then SocialManager's friends, which are cached on a hit. On a total miss it
    /// starts a server fetch and returns null.
    /// </summary>
    private Friend GetFriendInfo(string member, bool placeCharacter = false)
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();

        if (member == player.PlayerId)
        {
            return player.FriendRecord;
        }

        for (int i = 0; i < activeGroupGig.FriendInfos.Count; i++)
        {
            if (member == activeGroupGig.FriendInfos[i].Id)
            {
                return activeGroupGig.FriendInfos[i];
            }
        }

        SocialManager socialManager = GameManager.Instance.GetGtComponent<SocialManager>();

        Friend friend = socialManager.GetFriend(member);

        if (friend != null)
        {
            SetFriendInfo(friend);

            return friend;
        }

        // With placeCharacter set, the fetch also registers PlaceCharacter, so the character
        // appears once the data arrives.
        if (placeCharacter)
        {
            socialManager.GetFriendFromServer(member, new SocialManager.OnFriendFromServer(SetFriendInfo), new SocialManager.OnFriendFromServer(PlaceCharacter));
        }
        else
        {
            socialManager.GetFriendFromServer(member, new SocialManager.OnFriendFromServer(SetFriendInfo));
        }

        return null;
    }

    /// <summary>
    /// Replaces an entry with the same Id or appends, keeping one entry per Id.
    /// </summary>
    private void SetFriendInfo(Friend friend)
    {
        for (int i = 0; i < activeGroupGig.FriendInfos.Count; i++)
        {
            if (friend.Id == activeGroupGig.FriendInfos[i].Id)
            {
                activeGroupGig.FriendInfos[i] = friend;

                return;
            }
        }

        activeGroupGig.FriendInfos.Add(friend);
    }

    /// <summary>
    /// Relabels every claimed option of the opened task with its holder's name.
    /// </summary>
    private void OnTaskOptionsOpened(GigTask task)
    {
        for (int i = 0; i < activeGroupGig.AssignedTasks.Count; i++)
        {
            if (task.Definition.TaskId == activeGroupGig.AssignedTasks[i].TaskId)
            {
                SetTaskOptionText(activeGroupGig.AssignedTasks[i].TaskId, activeGroupGig.AssignedTasks[i].OptionIndex, activeGroupGig.AssignedTasks[i].Member);
            } 
        }
    }

    private void OnTaskOptionClicked(GigTask task, gtTaskOption taskOption, ServerCallResponse serverCallResponse)
    {
        // Progress is blocked by default and allowed only for the player's own claimed option.
        task.ActuallyProgress = false;

        // While the end is pending, every click falls through and reports false.
        if (!projectPendingEnd)
        {
            string myPlayerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;

            int optionIndex = task.Definition.TaskOptions.IndexOf(taskOption);

            AssignedTask myAssignedTask = GetAssignedTask(myPlayerId, task.Definition.TaskId);

            string memberAssigned = GetAssignedMember(task.Definition.TaskId, optionIndex);

            // For example, if the player holds option 1 and clicks option 1, this is true;
            // clicking option 0 of the same task leads to the "already selected" popup.
            bool imTheOneAssigned = ((myAssignedTask != null) ? (myAssignedTask.OptionIndex == optionIndex) : false);

            bool alreadySelectedTask = (myAssignedTask != null);

            gtLogger.Log("gig", "Player selected option {0}", optionIndex);

            if (imTheOneAssigned)
            {
                task.ActuallyProgress = true;
            }
            else if (!string.IsNullOrEmpty(memberAssigned))
            {
                ShowFistBumpPopup();
            }
            else if (alreadySelectedTask)
            {
                string popupText = string.Format("You've already {0} a task! The others are for your krew members!", myAssignedTask.Complete ? "completed" : "selected");

                ShowWhoopsPopup(popupText);
            }
            else
            {
                // The option shows "syncing your group..." until a server update relabels it.
                SetTaskOptionText(task.Definition.TaskId, optionIndex, string.Empty, "syncing your group...");

                SendSelectTask(task.Definition.TaskId, optionIndex, serverCallResponse);

                return;
            }
        }

        // Every path except the claim reports false here, including the one that allowed progress;
        // ActuallyProgress carries that outcome instead.
        serverCallResponse(false);
    }

    /// <summary>
    /// Records the completion once, with the rewards to pay and the costs to return, saves, and
    /// then tells the server. The server's reply triggers CheckPendingCompletes to settle it.
    /// </summary>
    private void OnTaskOptionCompleted(GigTask task, gtTaskOption taskOption, ServerCallResponse serverCallResponse)
    {
        string taskId = task.Definition.TaskId;

        int optionIndex = task.Definition.TaskOptions.IndexOf(taskOption);

        int projectReward = 0;

        // For example, task "t1" option 2 gives the key "t1;2", the same format
        // CheckPendingCompletes splits on ';'.
        string completeKey = string.Format("{0};{1}", taskId, optionIndex);

        // A retried completion of the same option is not recorded twice, so its rewards are not
        // added to uncollectedRewards again.
        if (!pendingCompletes.ContainsKey(completeKey))
        {
            Dictionary<string, object> completeInfo = new Dictionary<string, object>();

            string rewardText = string.Empty;

            string costText = string.Empty;

            // For example, rewards project 5 and xp 3 give "project=5;xp=3", and
            // uncollectedRewards grows by 5.
            for (int i = 0; i < taskOption.Rewards.Count; i++)
            {
                rewardText += ((i > 0) ? ";" : string.Empty) + string.Format("{0}={1}", taskOption.Rewards[i].Name, taskOption.Rewards[i].Amount);

                if (taskOption.Rewards[i].Name == "project")
                {
                    uncollectedRewards += taskOption.Rewards[i].Amount;
                }
            }

            // First-time costs are recorded only for options needing one click in total; per-click
            // costs are recorded for every option.
            if (taskOption.TotalClicks == 1)
            {
                for (int i = 0; i < taskOption.FirstTimeCosts.Count; i++)
                {
                    // The separator depends only on this loop's index; the per-click loop below
                    // places the ';' between the last first-time cost and the first per-click
                    // cost.
                    costText += ((i > 0) ? ";" : string.Empty) + string.Format("{0}={1}", taskOption.FirstTimeCosts[i].Name, taskOption.FirstTimeCosts[i].Amount);
                }
            }

            for (int i = 0; i < taskOption.PerClickCosts.Count; i++)
            {
                costText += ((costText.Length > 0) ? ";" : string.Empty) + string.Format("{0}={1}", taskOption.PerClickCosts[i].Name, taskOption.PerClickCosts[i].Amount);
            }

            completeInfo.Add("rewards", rewardText);

            completeInfo.Add("costs", costText);

            pendingCompletes.Add(completeKey, completeInfo);

            // Saves right away so the pending completion survives the game closing before the
            // server replies.
            GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
        }

        SetTaskOptionText(taskId, optionIndex, GameManager.Instance.GetGtComponent<Player>().PlayerId, "syncing your group...");

        SendTaskCompleted(taskId, optionIndex, projectReward, serverCallResponse);
    }
    #endregion Internal Functions

    #region Popups
    private void ShowWhoopsPopup(string text)
    {
        PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

        string popupTitle = "Whoops!";

        string popupButton = "okay";

        popupManager.PopupSimple(popupTitle, text, popupButton);
    }

    private void ShowTimerLeftPopup()
    {
        PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

        string popupTitle = "Whoops!";

        string popupButton = "okay";

        string timerText = "You can ask for another gig in {0}";

        // Only called when nextGigAvaiableAt is later than now, so the difference is positive.
        uint timerLeftInSeconds = ((uint)nextGigAvaiableAt - gtTime.SecondsSince1970());

        popupManager.PopupSimpleTimer(popupTitle, popupButton, timerText, timerLeftInSeconds);
    }

    private void ShowFistBumpPopup()
    {
        PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

        string popupTitle = "Group Gig";

        string popupText = "A different member of your krew must complete this task. Let them know you need their help!";

        string popupButton1 = "send a poke";

        string popupButton2 = "cancel";

        // The first button invokes SendFistBump with the alert.
        popupManager.PopupAlert(popupTitle, popupText, popupButton1, popupButton2, SendFistBump);
    }

    private void ShowMemberJoinedPopup(string member)
    {
        PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

        string popupTitle = "Project Update";

        string popupText = string.Format("{0} has joined your project!", member);

        string popupButton = "okay";

        popupManager.PopupSimple(popupTitle, popupText, popupButton);
    }

    /// <summary>
    /// Shown by UpdateProject when a completed project's progress reaches its role's
    /// TargetPerformance.
    /// </summary>
    private void ShowGiftboxPopup()
    {
        PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

        string popupTitle = "Free Giftbox";

        string popupText = "You received a giftbox for earning a perfect rating on your group gig! Would you liked to open it now?";

        string popupButton1 = "open now";

        string popupButton2 = "later";

        popupManager.PopupAlert(popupTitle, popupText, popupButton1, popupButton2, null);
    }
    #endregion Popups

    #region Server Functions
    #region Definition/Gig Helpers
    /// <summary>
    /// Runs four checks in order: the project exists, it is collaborative, it has at least one
    /// scene and its role resolves. On the first failure it logs and returns null.
    /// </summary>
    private ProjectManager.ProjectDefinition GetProjectDefinition(string projectName)
    {
        ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();

        ProjectManager.ProjectDefinition projectDefinition = projectManager.GetProjectDefinition(projectName) as ProjectManager.ProjectDefinition;

        if (projectDefinition == null)
        {
            gtLogger.LogError("gig", "There is no project with name \"{0}\" so we cannot start the gig", projectName);

            return null;
        }

        if (!projectDefinition.IsCollab())
        {
            gtLogger.LogError("gig", "The project with name \"{0}\" is not a collaborative project.", projectName);

            return null;
        }

        // Callers index ProjectScenes[0], so a scene-less project has to be rejected here.
        if (projectDefinition.ProjectScenes.Count == 0)
        {
            gtLogger.LogError("gig", "The collaborative project with name \"{0}\" has no working scenes.", projectName);

            return null;
        }

        gtProjectManager.ProjectRole projectRole = projectManager.GetProjectRole(projectDefinition.RoleName);

        if (projectRole == null)
        {
            gtLogger.LogError("gig", "Could not find the project role for project with name \"{0}\", role name \"{1}\".", projectName, projectDefinition.RoleName);

            return null;
        }

        return projectDefinition;
    }

    /// <summary>
    /// Merges one server gig dictionary into activeGroupGig. Members are only added, never removed.
    /// Active tasks are rebuilt from scratch, and claimed options are reconciled against the
    /// server's list. update controls the member-joined popup.
    /// </summary>
    private bool UpdateGigFromServer(Dictionary<string, Object> gigInfo, bool update = true)
    {

        // If any required key is missing, it returns false before anything is changed.
        if (!gigInfo.ContainsKey("id") || !gigInfo.ContainsKey("project_name") || !gigInfo.ContainsKey("start_time") || !gigInfo.ContainsKey("progress") || !gigInfo.ContainsKey("members") || !gigInfo.ContainsKey("state"))
        {
            return false;
        }

        activeGroupGig.ProjectName = (string)gigInfo["project_name"];

        activeGroupGig.StartTime = Convert.ToInt32(gigInfo["start_time"]);

        activeGroupGig.State = (string)gigInfo["state"];

        activeGroupGig.ProjectProgress = Convert.ToInt32(gigInfo["progress"]);

        List<object> membersList = gigInfo["members"] as List<Object>;
        for (int i = 0; i < membersList.Count; i++)
        {
            string member = (string)membersList[i];

            // Only members not seen before raise a popup and get placed or prefetched.
            if (!activeGroupGig.Members.Contains(member))
            {
                bool isMyinfoMyName = (member == GameManager.Instance.GetGtComponent<Player>().PlayerId);

                if (update && !isMyinfoMyName)
                {
                    ShowMemberJoinedPopup(member);
                }

                activeGroupGig.Members.Add(member);

                // Outside the project scene, the lookup still caches the member's friend info for
                // later labels and placement.
                if (inProjectScene && !isMyinfoMyName)
                {
                    PlaceCharacter(member);
                }
                else
                {
                    GetFriendInfo(member);
                }
            }
        }

        // The active task list is rebuilt from the reply each time, so tasks the server dropped
        // disappear.
        activeGroupGig.ActiveTasks.Clear();

        List<AssignedTask> serverAssignedTasks = new List<AssignedTask>();

        if (gigInfo.ContainsKey("active_tasks"))
        {
            Dictionary<string, object> tasksDictionary = gigInfo["active_tasks"] as Dictionary<string, object>;
            foreach (KeyValuePair<string, Object> kvp in tasksDictionary)
            {
                string taskId = kvp.Key;

                Dictionary<string, object> task = kvp.Value as Dictionary<string, object>;

                // An option's position in the server's options list is its OptionIndex.
                List<object> taskOptions = task["options"] as List<object>;
                for (int i = 0; i < taskOptions.Count; i++)
                {
                    var tasksOptionsObjects = taskOptions[i] as Dictionary<string, Object>;

                    string state = (string)tasksOptionsObjects["state"];

                    // Unclaimed options produce no assigned entry; every other state becomes one,
                    // marked complete only when the state is "complete".
                    if (state== "unclaimed")
                    {
                        continue;
                    }

                    AssignedTask assignedTask = new AssignedTask();

                    assignedTask.TaskId = taskId;

                    assignedTask.OptionIndex = i;

                    assignedTask.Member = (string)tasksOptionsObjects["owner"];

                    assignedTask.Complete = (state == "complete");

                    serverAssignedTasks.Add(assignedTask);
                }

                activeGroupGig.ActiveTasks.Add(taskId);
            }
        }

        if (inProjectScene)
        {
            GameManager.Instance.GetGtComponent<TaskManager>().SetGigTasksActive(activeGroupGig.ActiveTasks);
        }

        // Iterates backwards because unmatched entries are removed from the list inside the loop.
        for (int i = activeGroupGig.AssignedTasks.Count - 1; i >= 0; i--)
        {
            AssignedTask gigTask = activeGroupGig.AssignedTasks[i];

            bool taskExsists = false;

            // A local entry matches only on the same task, option and member. Matched server
            // entries are removed, so the ones left over afterward are new claims.
            for (int j = serverAssignedTasks.Count - 1; j >= 0; j--)
            {
                AssignedTask serverTask = serverAssignedTasks[j];
                if (gigTask.TaskId == serverTask.TaskId && gigTask.OptionIndex == serverTask.OptionIndex && gigTask.Member == serverTask.Member)
                {
                    // A hard reset is requested only when the completion flag actually flipped.
                    bool completeHasChanged = (gigTask.Complete != serverTask.Complete);

                    gigTask.Complete = serverTask.Complete;

                    SetTaskOptionState(gigTask, completeHasChanged);

                    serverAssignedTasks.Remove(serverTask);

                    taskExsists = true;

                    break;
                }
            }

			// A claim the server no longer reports is cleared, its option reset in the UI, and the
			// entry dropped.
			if (!taskExsists)
			{
				gigTask.Member = string.Empty;

				gigTask.Complete = false; 

                SetTaskOptionState(gigTask, true);

                activeGroupGig.AssignedTasks.Remove(gigTask);
			}
        }

        // Claims the server has but the local list lacks are shown and added.
        for (int i = 0; i < serverAssignedTasks.Count; i++)
        {
            SetTaskOptionState(serverAssignedTasks[i], true);
            
            activeGroupGig.AssignedTasks.Add(serverAssignedTasks[i]);
        }

        // May end the whole gig if the server reports it complete.
        UpdateProject();

        return true;
    }

    /// <summary>
    /// Applies server progress to the local project instance. For example, server progress 40 with
    /// 10 uncollected gives 30, which raises a local 25 to 30 but leaves 35 alone.
    /// </summary>
    private void UpdateProject()
    {
        ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();

        gtProjectManager.ProjectInstance projectInstance = projectManager.GetProjectInstance(activeGroupGig.ProjectName);

        if (projectInstance != null)
        {
            int localProgress = activeGroupGig.ProjectProgress - uncollectedRewards;

            if (localProgress > projectInstance.Progress)
            {
                projectInstance.Progress = localProgress;
            }

            projectInstance.StartTime = (uint)activeGroupGig.StartTime;

            // On completion the server's exact progress replaces the local value before the
            // project ends.
            if (activeGroupGig.State == "complete")
            {
                projectInstance.Progress = activeGroupGig.ProjectProgress;

                projectManager.EndCollabProject(projectInstance);

                EndGroupGig();

                // projectInstance is still held here, even though EndGroupGig has cleared
                // activeGroupGig.
                if (projectInstance.Progress >= projectInstance.ProjectRole.TargetPerformance)
                {
                    ShowGiftboxPopup();
                }
            }
        }
    }

    /// <summary>
    /// Updates one option's UI from its assignment, only while in the project scene. It labels the
    /// holder, then either marks the option complete or resets it, passing hardReset through.
    /// </summary>
    private void SetTaskOptionState(AssignedTask assignedTask, bool hardReset)
    {
        if (inProjectScene)
        {
            TaskManager taskManager = GameManager.Instance.GetGtComponent<TaskManager>();

            GigTask gigTask = taskManager.GetGigTask(assignedTask.TaskId);

            gtTaskOption taskOption = gigTask.Definition.TaskOptions[assignedTask.OptionIndex];

            SetTaskOptionText(assignedTask.TaskId, assignedTask.OptionIndex, assignedTask.Member);

            if (assignedTask.Complete)
            {
                gigTask.SetTaskOptionComplete(assignedTask.OptionIndex);

                // Progress is pushed to the required click count only for options completed by
                // other members.
                if(assignedTask.Member != GameManager.Instance.GetGtComponent<Player>().PlayerId)
                {
                    gigTask.ManuallyProgress(assignedTask.OptionIndex, taskOption.TotalClicksRequired);
                }
            }
            else
            {
                gigTask.ResetTaskOption(taskOption, false, hardReset);
            }
        }
    }

    /// <summary>
    /// Settles every pending completion. If the player still holds the option and the server does
    /// not show it complete, the recorded costs are given back and its project rewards leave
    /// uncollectedRewards. Otherwise the rewards are paid, and with no active gig they are always
    /// paid.
    /// </summary>
    private void CheckPendingCompletes()
    {
        string playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;

        foreach (KeyValuePair<string, Object> kvp in pendingCompletes)
        {
            // Splits "t1;2" back into task "t1" and option index 2.
            string[] splitValues = kvp.Key.Split(';');

            string taskId = splitValues[0];

            int optionIndex = Convert.ToInt32(splitValues[1]);

            bool wasSelectedOption = false;

            if(activeGroupGig != null)
            {
                for (int i = 0; i < activeGroupGig.AssignedTasks.Count; i++)
                {
                    AssignedTask assignedTask = activeGroupGig.AssignedTasks[i];

                    if (taskId == assignedTask.TaskId && optionIndex == assignedTask.OptionIndex)
                    {
                        wasSelectedOption = (playerId == assignedTask.Member && !assignedTask.Complete);

                        break;
                    }
                }
            }

            TaskManager taskManager = GameManager.Instance.GetGtComponent<TaskManager>();

            Dictionary<string, Object> completeInfo = kvp.Value as Dictionary<string, Object>;

            if (wasSelectedOption)
            {
                // For example, costs "energy=2" gives the player 2 energy back through
                // GiveCurrencies.
                foreach (string cost in ((string)completeInfo["costs"]).Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] splitCost = cost.Split('=');

                    string name = splitCost[0];

                    int amount = Convert.ToInt32(splitCost[1]);

                    GiveCurrencies(name, amount);
                }

                foreach (string reward in ((string)completeInfo["rewards"]).Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] splitReward = reward.Split('=');

                    string name = splitReward[0];

                    int amount = Convert.ToInt32(splitReward[1]);

                    if (name == "project")
                    {
                        uncollectedRewards -= amount;
                    }
                }
            }
            else
            {
                foreach (string reward in ((string)completeInfo["rewards"]).Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] splitReward = reward.Split('=');

                    string name = splitReward[0];

                    int amount = Convert.ToInt32(splitReward[1]);

                    GigTask task = taskManager.GetGigTask(taskId);

                    // In the project scene, rewards spawn as pickups at the task's position;
                    // elsewhere they are granted directly.
                    if (inProjectScene && task != null)
                    {
                        gtStaticComponent<gtRewardManager>.Instance.GenerateReward(task.transform.position, name, amount);
                    }
                    else
                    {
                        GiveCurrencies(name, amount);
                    }
                }
            }
        }

        // Emptied after the loop, since removing entries while enumerating would throw.
        pendingCompletes.Clear();
    }

    /// <summary>
    /// Grants an amount by name. "project" and "date" grant nothing here, "energy" goes through
    /// GainEnergy, and any other name increments the player value with that name.
    /// </summary>
    private void GiveCurrencies(string name, int amount)
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();

        switch (name)
        {
            // Project progress arrives through the server and reward pickups, not through this
            // method.
            case "project":
            case "date":
                break;
            case "energy":
                player.Data.GainEnergy(amount, false);
                break;
            default:
                player.Data.IncrementValue(name, amount);
                break;
        }
    }
    #endregion Definition/Gig Helpers

    #region Private Server Sends
    /// <summary>
    /// Polls the active gig with a GET. The three flags are passed on to OnGetGigInfo.
    /// </summary>
    private void SendGetGigInfo(bool endIfFail = false, bool checkPendingCompletes = false, bool update = true)
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();

        gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("SendGetGigInfo");

        string url = string.Format("/gig/{0}?id={1}", activeGroupGig.GigId, player.PlayerId);

        // The request object is parented to this component, unlike in the public overload.
        request.transform.SetParent(transform);

        request.Init();

        request.SetEndpoint(url);

        request.BodyData = string.Empty;

        request.Method = gtRequest.RequestMethod.Get;

        request.CallOnComplete += (gtResponse response) =>
        {
            OnGetGigInfo(response, endIfFail, checkPendingCompletes, update);
        };

        request.Send(SaltGigGet);
    }

    private void SendGroupGigStarted(string groupId, ProjectManager.ProjectDefinition projectDefinition, ServerCallResponse serverCallResponse)
    {
        // The debug toggle replaces the request with a delayed failure routed through the same
        // callback.
        if (failServerCalls)
        {
            StartCoroutine(FailServerCall(OnGroupGigStarted, serverCallResponse));
        }
        else
        {
            Player player = GameManager.Instance.GetGtComponent<Player>();

            gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("SendGroupGigStarted");

            string url = string.Format("/gig_create?id={0}", player.PlayerId);

            Dictionary<string, Object> body = new Dictionary<string, Object>();

            Dictionary<string, Object> gigDef = new Dictionary<string, Object>();

            ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();

            gtProjectManager.ProjectRole projectRole = projectManager.GetProjectRole(projectDefinition.RoleName);

            // The task list and max_active_tasks come only from the project's first scene.
            gtProjectManager.ProjectTaskCategory taskCategory = projectDefinition.ProjectScenes[0].TaskCategory;

            gigDef.Add("group_id", groupId);

            gigDef.Add("project_name", projectDefinition.Name);

            gigDef.Add("target", projectRole.TargetPerformance);

            gigDef.Add("duration", projectRole.TimeSeconds);

            gigDef.Add("max_active_tasks", taskCategory.DisplayAmt);

            gigDef.Add("capacity", MAX_MEMBERS);

            // Each task sends three project-reward amounts, for example [5,0,10], plus the first
            // option's cooldown, all under "gig_def" in the body.
            List<TaskDefinition> taskDefinitions = GameManager.Instance.GetGtComponent<TaskManager>().GetTaskDefinitions(taskCategory.CategoryId, projectDefinition.ProjectScenes[0].SceneName);

            Dictionary<string, Object> tasks = new Dictionary<string, Object>();

            for (int i = 0; i < taskDefinitions.Count; i++)
            {
                TaskDefinition taskDefinition = taskDefinitions[i];

                Dictionary<string, Object> taskData = new Dictionary<string, Object>();

                List<object> optionRewards = new List<Object>();

                // Tasks without exactly three options are logged and left out of the gig
                // definition.
                if (taskDefinition.TaskOptions.Count != 3)
                {
                    gtLogger.LogError("gig", "Task \"{0}\" does not contain EXACTLY 3 options, get this junk out of here!", taskDefinition.TaskId);
                    continue;
                }

                for (int t = 0; t < taskDefinition.TaskOptions.Count; t++)
                {
                    gtTaskOption taskOption = taskDefinition.TaskOptions[t];

                    // Options with no "project" reward send 0; otherwise the first "project"
                    // entry's amount is sent.
                    int projectReward = 0;

                    for (int r = 0; r < taskOption.Rewards.Count; r++)
                    {
                        if(taskOption.Rewards[r].Name == "project")
                        {
                            projectReward = taskOption.Rewards[r].Amount;

                            break;
                        }
                    }

                    optionRewards.Add(projectReward);
                }

                taskData.Add("option_rewards", optionRewards);

                taskData.Add("cooldown", taskDefinition.TaskOptions[0].Cooldown);

                tasks.Add(taskDefinition.TaskId, taskData);
            }

            gigDef.Add("tasks", tasks);

            body.Add("gig_def", gigDef);

            request.transform.SetParent(transform);

            request.Init();

            request.SetEndpoint(url);

            // The body is serialized with MiniJSON as {"gig_def": {...}}.
            request.BodyData = Json.Serialize(body);

            request.Method = pellaNo.Web.gtRequest.RequestMethod.Post;

            request.CallOnComplete += (gtResponse response) =>
            {
                OnGroupGigStarted(response, false);
            };

            // The caller learns only whether the HTTP status was 200; parsing and project checks
            // are reported through OnGroupGigStarted's popup.
            if (serverCallResponse != null)
            {
                request.CallOnComplete += (gtResponse response) =>
                {
                    serverCallResponse(response.StatusCode == 200);
                };
            }

            request.Send(SaltGigCreate);
        }
    }

    /// <summary>
    /// POSTs an empty JSON object to the join endpoint for gigId.
    /// </summary>
    private void SendJoinGroupGig(string gigId, ServerCallResponse serverCallResponse)
    {
        if (failServerCalls)
        {
            StartCoroutine(FailServerCall(OnJoinGroupGig, serverCallResponse));
        }
        else
        {
            Player player = GameManager.Instance.GetGtComponent<Player>();

            gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("SendJoinGroupGig");

            string url = string.Format("/gig_join/{0}?id={1}", gigId, player.PlayerId);

            request.transform.SetParent(transform);

            request.Init();

            request.SetEndpoint(url);

            request.BodyData = "{}";

            request.Method = pellaNo.Web.gtRequest.RequestMethod.Post;

            request.CallOnComplete += (gtResponse response) =>
            {
                OnJoinGroupGig(response, false);
            };

            if (serverCallResponse != null)
            {
                request.CallOnComplete += (gtResponse response) =>
                {
                    serverCallResponse(response.StatusCode == 200);
                };
            }

            request.Send(SaltGigJoin);
        }
    }

    /// <summary>
    /// Claims one option of a task for the local player. The server's reply is merged like any
    /// other gig update.
    /// </summary>
    private void SendSelectTask(string taskId, int optionIndex, ServerCallResponse serverCallResponse)
    {
        if (failServerCalls)
        {
            StartCoroutine(FailServerCall(OnSelectTask, serverCallResponse));
        }
        else
        {
            Player player = GameManager.Instance.GetGtComponent<Player>();

            gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("SendSelectTask");

            string url = string.Format("/gig_claim_task/{0}/{1}/{2}?id={3}", activeGroupGig.GigId, taskId, optionIndex, player.PlayerId);

            request.transform.SetParent(transform);

            request.Init();

            request.SetEndpoint(url);

            request.BodyData = "{}";

            request.Method = pellaNo.Web.gtRequest.RequestMethod.Post;

            request.CallOnComplete += (gtResponse response) =>
            {
                OnSelectTask(response, false);
            };

            if (serverCallResponse != null)
            {
                request.CallOnComplete += (gtResponse response) =>
                {
                    serverCallResponse(response.StatusCode == 200);
                };
            }

            request.Send(SaltGigClaimTask);
        }
    }

    /// <summary>
    /// Reports an option complete. The reply is merged and then pending completes are settled.
    /// </summary>
    private void SendTaskCompleted(string taskId, int optionIndex, int projectReward, ServerCallResponse serverCallResponse)
    {
        if (failServerCalls)
        {
            StartCoroutine(FailServerCall(OnTaskCompleted, serverCallResponse));
        }
        else
        {
            Player player = GameManager.Instance.GetGtComponent<Player>();

            gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("SendTaskCompleted");

            string url = string.Format("/gig_complete_task/{0}/{1}/{2}?id={3}", activeGroupGig.GigId, taskId, optionIndex, player.PlayerId);

            request.transform.SetParent(transform);

            request.Init();

            request.SetEndpoint(url);

            request.BodyData = "{}";

            request.Method = pellaNo.Web.gtRequest.RequestMethod.Post;

            request.CallOnComplete += (gtResponse response) =>
            {
                OnTaskCompleted(response, false);
            };

            if (serverCallResponse != null)
            {
                request.CallOnComplete += (gtResponse response) =>
                {
                    serverCallResponse(response.StatusCode == 200);
                };
            }

            request.Send(SaltGigCompleteTask);
        }
    }
    #endregion  Private Server Sends

    #region Public Server Sends
    /// <summary>
    /// Fetches any gig by id for a caller without touching activeGroupGig or scheduling a poll.
    /// </summary>
    public void SendGetGigInfo(string gigId, GetGigInfoResponse getGigInfoResponse)
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();

        gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("SendGetGigInfo");

        string url = string.Format("/gig/{0}?id={1}", gigId, player.PlayerId);

        request.Init();

        request.SetEndpoint(url);

        request.BodyData = string.Empty;

        request.Method = gtRequest.RequestMethod.Get;

        request.CallOnComplete += (gtResponse response) =>
        {
            getGigInfoResponse(GetGigInfoFromResponse(response));
        };

        request.Send(SaltGigGet);
    }
    #endregion Public Server Sends

    #region Server Callbacks
    private void SendFistBump(Alert popup)
    {

    }

    /// <summary>
    /// A failed update ends the gig with no cooldown only when endIfFail is set. Pending completes
    /// are then settled whether or not the update succeeded; after a forced end they are already
    /// empty.
    /// </summary>
    private void OnGetGigInfo(gtResponse response, bool endIfFail, bool checkPendingCompletes, bool update)
    {
        if (!TryUpdateGigFromServer(response, update) && endIfFail)
        {
            EndGroupGig(true);
        }

        if (checkPendingCompletes)
        {
            CheckPendingCompletes();
        }
    }

    /// <summary>
    /// debugFail comes first in the condition, so the null response from FailServerCall is never
    /// read. Any failure discards the gig and stops polling.
    /// </summary>
    private void OnGroupGigStarted(gtResponse response, bool debugFail = false)
    {
        if (debugFail || !TryUpdateGigFromServer(response, false) || !StartActiveGigProject())
        {
            activeGroupGig = null;

            lastGetGigInfo = int.MaxValue;

            ShowWhoopsPopup("Something happened and your project wan unable to be started. Please try again.");
        }
    }

    /// <summary>
    /// On success, the player is moved into the first scene of the project.
    /// </summary>
    private void OnJoinGroupGig(gtResponse response, bool debugFail = false)
    {
        if (debugFail || !TryUpdateGigFromServer(response, false) || !StartActiveGigProject())
        {
            activeGroupGig = null;

            lastGetGigInfo = int.MaxValue;

            ShowWhoopsPopup("Something happened and your project wan unable to be started. Please try again.");
        }
        else
        {
            TransitionToGroupSpace();
        }
    }

    private void OnSelectTask(gtResponse response, bool debugFail = false)
    {
        if (debugFail || !TryUpdateGigFromServer(response))
        {
            ShowWhoopsPopup("We couldn't sync your group's project. Please try again.");
        }
    }

    /// <summary>
    /// Settles pending completes even on failure. The option then still shows as not complete, so
    /// the player gets the recorded costs back.
    /// </summary>
    private void OnTaskCompleted(gtResponse response, bool debugFail = false)
    {
        if (debugFail || !TryUpdateGigFromServer(response))
        {
            ShowWhoopsPopup("We couldn't sync your group's project. Please try again.");
        }

        CheckPendingCompletes();
    }

    /// <summary>
    /// Parses a response and merges it into activeGroupGig, saving on success.
    /// </summary>
    private bool TryUpdateGigFromServer(gtResponse response, bool update = true)
    {
        // Scheduled before the status check, so polling continues after failed responses too.
        lastGetGigInfo = (int)gtTime.SecondsSince1970() + GET_GIG_INFO_TIMER;

        if (response.StatusCode == 200)
        { 
            gtLogger.LogSuccess("gig", "gigInfo JSON:\n{0}", response.WWWRequest.text);

            Dictionary<string, object> gigInfo = GetGigInfoFromResponse(response);

            if (gigInfo != null)
            {
                // The gig id is taken from the reply before the full merge, which matters for a
                // freshly created gig whose id was empty.
                if (gigInfo.ContainsKey("id"))
                {
                    activeGroupGig.GigId = (string)gigInfo["id"];
                }
                else
                {
                    gtLogger.LogError("gig", "gig info doesn't contain an \"id\" key");

                    return false;
                }

                if (UpdateGigFromServer(gigInfo, update))
                {
                    UpdateSaveData();

                    return true;
                }
                else
                {
                    gtLogger.LogError("gig", "Something went wrong when parsing the gigInfo");
                }
            }
        }
        else
        {
            gtLogger.Log("gig", "Send Failed {0} {1}", response.StatusCode, response.GetStatusString());
        }

        return false;
    }

    /// <summary>
    /// Expects a body shaped like {"result": {"someKey": {gig fields}}} and returns the inner gig
    /// dictionary. It returns null when any level is missing or of the wrong type.
    /// </summary>
    private Dictionary<string, Object> GetGigInfoFromResponse(gtResponse response)
    {
        Dictionary<string, object> responseDictionary = Json.Deserialize(response.WWWRequest.text) as Dictionary<string, object>;

        if (responseDictionary == null)
        {
            gtLogger.LogError("gig", "gig info response JSON is invalid");

            return null;
        }

        if (!responseDictionary.ContainsKey("result"))
        {
            gtLogger.LogError("gig", "response.WWWRequest.text doesn't contain a result key");

            return null;
        }

        Dictionary<string, object> resultObjects = responseDictionary["result"] as Dictionary<string, object>;

        if (resultObjects == null)
        {
            gtLogger.LogError("gig", "result was not a dictionary");

            return null;
        }

        // Returns the first entry's value, or null if that value is not a dictionary.
        foreach (KeyValuePair<string, Object> kvp in resultObjects)
        {
            return kvp.Value as Dictionary<string, Object>;
        }

        gtLogger.LogError("gig", "result contained no gig info entries");

        return null;
    }
    #endregion Server Callbacks
    #endregion Server Functions

    #region torveLio Commands
    private string DebugStartGig(string commandline, string[] args)
    {
        if (args.Length != 2)
        {
            return "Usage: sgig <group_id> <project_name>";
        }

        // The returned flag is ignored, so the console reports a sent request even when
        // StartGroupGig refuses.
        StartGroupGig(args[0], args[1]);

        return "Request to start new gig has been sent";
    }

    private string DebugJoinGig(string commandline, string[] args)
    {
        if (args.Length != 1)
        {
            return "Usage: jgig <gig_id>";
        }

        JoinGroupGig(args[0]);

        return "Request to join gig has been sent";
    }

    /// <summary>
    /// Builds a multi-line description of the gig, its members and every assigned option.
    /// </summary>
    private string DebugPrintGig(string commandline, string[] args)
    {
        if (activeGroupGig == null)
        {
            return "No active gig.";
        }

        string gigString = "<b>Active Group Gig</b>:";

        gigString += "\n\n\tGig Id: " + activeGroupGig.GigId;

        gigString += "\n\tProject Name: " + activeGroupGig.ProjectName;

        gigString += "\n\tStart Time: " + activeGroupGig.StartTime;

        gigString += "\n\tProgress: " + activeGroupGig.ProjectProgress;

        gigString += "\n\nMembers:";

        for (int i = 0; i < activeGroupGig.Members.Count; i++)
        {
            gigString += "\n\t" + activeGroupGig.Members[i];
        }

        gigString += "\n\nAssigned Tasks:";

        if (activeGroupGig.AssignedTasks.Count == 0)
        {
            gigString += "\n\tNo Assigned Tasks"; 
        }

        for (int i = 0; i < activeGroupGig.AssignedTasks.Count; i++)
        {
            gigString += "\n\t" + activeGroupGig.AssignedTasks[i].TaskId;

            gigString += "\n\t\tOption Index: " + activeGroupGig.AssignedTasks[i].OptionIndex.ToString();

            gigString += "\n\t\tAssigned Member: " + activeGroupGig.AssignedTasks[i].Member.ToString();

            gigString += "\n\t\tCompleted: " + activeGroupGig.AssignedTasks[i].Complete.ToString();
        }

        return gigString;
    }

    /// <summary>
    /// Refuses when no project name is known yet, for example while a start or join request is
    /// still in flight.
    /// </summary>
    private string DebugGotoGig(string commandline, string[] args)
    {
        if (activeGroupGig == null || string.IsNullOrEmpty(activeGroupGig.ProjectName))
        {
            return "No active gig";
        }

        TransitionToGroupSpace();

        return "Going to gig space";
    }

    /// <summary>
    /// Flips the flag and echoes its new value.
    /// </summary>
    private string DebugFailServerGig(string commandline, string[] args)
    {
        failServerCalls = !failServerCalls;

        return "failServerCalls: " + failServerCalls.ToString();
    }

    /// <summary>
    /// Waits half a second, then calls the server handler with a null response and debugFail set to
    /// true, then tells the caller false.
    /// </summary>
    private IEnumerator FailServerCall(DebugServerFail debugServerFail, ServerCallResponse serverCallResponse)
    {
        yield return new WaitForSeconds(0.5f);

        debugServerFail(null, true);

        if (serverCallResponse != null)
        {
            serverCallResponse(false);
        }
    }
    #endregion torveLio Commands
}
