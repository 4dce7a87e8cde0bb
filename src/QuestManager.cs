/*
 * Bridges the quest data model to the game: it relays chat and quest events to scene changes,
 * projects, NPCs, rewards, analytics and the notification tray, and it keeps a save mirror of
 * active quests and delayed project calls. OnPostLoadInit subscribes to the chat and quest event
 * sources, and OnDestroy removes the same handlers. SaveDataSetup loads the stored bucket, and
 * CreateSaveData then rebuilds the mirror from memory. After that, every quest or delayed project
 * change is written through the Add, Update and Remove save helpers, and OnSaveTriggered hands the
 * finalized file to the save manager. Quests that finish while popups cannot show wait in
 * pendingCompleteQuests until a scene has faded in.
 */
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using pellaNo.Web;
using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using Zenmetor;

public partial class QuestManager : gtQuestManager
{
	/// <summary>
	/// A project call scheduled for later. It lives in delayedProjects, is stored as one dictionary
	/// per entry in the DelayedProjects save list, and is matched by delayedProjectId everywhere.
	/// </summary>
	public class DelayedProject
	{
		public string delayedProjectId = string.Empty;

		/// <summary>
		/// Due time in seconds since 1970, compared against gtTime.SecondsSince1970. OnPostFadeIn
		/// makes the call once the current time reaches this value.
		/// </summary>
		public uint nextCallTime;

		/// <summary>
		/// Set by MakeDelayProjectCall each time the call opens, and saved with the entry.
		/// </summary>
		public bool shownAtLeastOnce;

		/// <summary>
		/// Once set, MakeDelayProjectCall forces the delay passed to the chat to 0, and
		/// AddProjectDelayCallTime keeps pushing the next call one hour ahead.
		/// </summary>
		public bool paidToll;
	}

	/// <summary>
	/// Written into the save metadata by CreateSaveData. SaveDataSetup loads buckets whose version
	/// is 1 or 2 and ignores any other version.
	/// </summary>
	private const int currentSaveVersion = 2;

	private const string SaveDataId = "QuestManager";

	private const string ActiveQuestsSaveId = "ActiveQuests";

	private const string CompletedQuestsSaveId = "CompletedQuests";

	private const string IdHashSaveId = "IdHash";

	private const string ExtraDataSaveId = "ExtraData";

	private const string StartTimeSaveId = "StartTime";

	private const string GoalsCompleteSaveId = "GoalsComplete";

	private const string GoalsSaveId = "ActiveGoals";

	private const string GoalStatusSaveId = "GoalStatus";

	private const string GoalProgressSaveId = "GoalProgress";

	private const string DelayedProjectSaveId = "DelayedProjects";

	private const string DelayedProjectNameSaveId = "DelayedProjectName";

	private const string DelayedProjectNextTimeSaveId = "DelayedProjectNextTime";

	private const string DelayedProjectShownSaveId = "DelayedProjectShown";

	private const string DelayedProjectTollId = "DelayedProjectToll";

	/// <summary>
	/// Save key holding the SwipeGuide direction that is still pending, so the guide can be shown
	/// again after a reload until SwipeGuideFinished removes it.
	/// </summary>
	private const string SwipePromptStart = "swipe_prompt_start";

	/// <summary>
	/// Save key for callChatPaid. LoadInData reads it only when present, so older saves leave the
	/// flag false.
	/// </summary>
	private const string PaidRandomChatSaveId = "paidrandomchat";

	/// <summary>
	/// Notification tray item type for the goal preview. The tray removes and queues items by this
	/// type.
	/// </summary>
	public const string NotifTypeGoal = "goal";

	/// <summary>
	/// Notification tray item type for the short-lived "goal completed" card queued by
	/// UpdateQuestNotificationUI.
	/// </summary>
	public const string NotifTypeGoalComplete = "goal_complete";

	/// <summary>
	/// Quest whose next goal is shown in the tray. Some code assigns the field directly and then
	/// refreshes the UI by hand instead of going through the CurrentQuest setter.
	/// </summary>
	private ActiveQuest currentQuest;

	/// <summary>
	/// Chat window that has focus. When it is not null, OpenCallChat does nothing and
	/// quest-complete popups wait for it to close.
	/// </summary>
	private ChatWindow activeChatWindow;

	/// <summary>
	/// Chat windows registered through AddChatWindow. RefreshAllChatWindows drops entries that
	/// Unity reports as destroyed.
	/// </summary>
	private List<ChatWindow> chatWindows = new List<ChatWindow>();

	private bool callChatPaid;

	private CallChat callChat;

	/// <summary>
	/// Node and type of a call chat that was open when the scene began to change. OnPostFadeIn
	/// reopens that chat once and then clears the node.
	/// </summary>
	private ChatNodeData callChatData;

	private ChatWindow.ChatType callChatType;

	private List<DelayedProject> delayedProjects = new List<DelayedProject>();

	private SaveFile saveData;

	/// <summary>
	/// These three values are filled by the set_random_project event and used by
	/// start_random_project. randomProjectName goes back to empty after a start attempt.
	/// </summary>
	private string randomProjectName = string.Empty;

	private string randomProjectTitle = string.Empty;

	private string randomProjectRoleId = string.Empty;

	private Player player;

	private NPCManager npcManager;

	private VariableTable varTable;

	private NotificationTray notifTray;

	/// <summary>
	/// False until the first OnPostFadeIn, which runs the one-time check on random project quests.
	/// </summary>
	private bool initialCheck;

	/// <summary>
	/// Quests whose goals are all complete but which have not been collected yet. CollectQuest
	/// removes an entry, so loops over this list step back one index when ShowQuestCompletePopup
	/// returns true.
	/// </summary>
	private List<ActiveQuest> pendingCompleteQuests = new List<ActiveQuest>();

	/// <summary>
	/// Swipe guide direction restored from the save. Any value other than None makes OnPostFadeIn
	/// show the guide again.
	/// </summary>
	private SwipeGuide.Direction savedStartDir;

	public bool PaidCallChatCost
	{
		get
		{
			return this.callChatPaid;
		}
		// Writes the flag to the save as soon as it changes, so the paid state survives a restart
		// without a separate save call.
		set
		{
			this.callChatPaid = value;
			this.saveData.UpdateInSave("paidrandomchat", value, false);
		}
	}

	public bool HasCallChat
	{
		get
		{
			// Uses Unity's object truthiness, so a destroyed CallChat counts as absent. The chat
			// must also have its canvas active in the hierarchy.
			return this.callChat && this.callChat.ChatWindowCanvas.gameObject.activeInHierarchy;
		}
	}

	public static QuestManager Instance
	{
		get
		{
			// The instance is registered as the base gtQuestManager static component. The cast
			// assumes that component is this subclass.
			return (QuestManager)gtStaticComponent<gtQuestManager>.Instance;
		}
	}

	public ChatWindow ActiveChat
	{
		get
		{
			return this.activeChatWindow;
		}
		set
		{
			this.activeChatWindow = value;
		}
	}

	public List<DelayedProject> DelayedProjects
	{
		get
		{
			return this.delayedProjects;
		}
	}

	public ActiveQuest CurrentQuest
	{
		get
		{
			return this.currentQuest;
		}
		// Assigning through the property also rebuilds the goal notifications for the new quest.
		set
		{
			this.currentQuest = value;
			this.UpdateQuestNotificationUI(this.currentQuest, null);
		}
	}

	public override void OnPostLoadInit()
	{
		// Handlers must be attached before Data.Init runs, because Init can raise events such as
		// OnSaveStartup that reach SaveDataSetup and load the saved quests.
		base.OnPostLoadInit();
		pellaNo.Objects.gtSingleton<gtChatDataManager>.Instance.OnCanSpend += CanSpendCostItemCallback;
		pellaNo.Objects.gtSingleton<gtChatDataManager>.Instance.OnSpend += SpendCostItemCallback;
		pellaNo.Objects.gtSingleton<gtChatDataManager>.Instance.OnVariableAdjust += OutcomeVarAdjustCallback;
		pellaNo.Objects.gtSingleton<gtChatDataManager>.Instance.OnReward += OutcomeRewardCallback;
		pellaNo.Objects.gtSingleton<gtChatDataManager>.Instance.OnEvent += OutcomeEventCallback;
		pellaNo.Objects.gtSingleton<gtChatDataManager>.Instance.OnSave += SaveCallback;
		Data.OnQuestStart += QuestStarted;
		Data.OnVariableAdjust += OutcomeVarAdjustCallback;
		Data.OnReward += OutcomeRewardCallback;
		Data.OnQuestEvent += OutcomeEventCallback;
		Data.OnGoalComplete += QuestGoalCompleted;
		Data.OnGoalProgressed += QuestGoalProgressed;
		Data.OnGoalReset += QuestGoalReset;
		Data.OnQuestComplete += QuestCompleted;
		Data.OnQuestCollected += QuestCollected;
		Data.OnQuestFailed += QuestFailed;
		Data.OnSaveTrigger += SaveCallback;
		Data.OnSaveStartup += SaveDataSetup;
		Data.OnAddQuestToSave += AddQuestToSave;
		Data.OnRemoveQuestFromSave += RemoveQuestFromSave;
		Data.OnUpdateQuestInSave += UpdateQuestInSave;
		GameManager.Instance.OnGameEvent += OutcomeEventCallback;
		Data.Init();
		// Saved quests only keep goal status and progress, so each quest's definitions are
		// relinked here, after Data.Init has rebuilt the active list.
		List<ActiveQuest> activeQuests = Data.GetActiveQuests();
		for (int i = 0; i < activeQuests.Count; i++)
		{
			ActiveQuest activeQuest = activeQuests[i];
			// Random project quests have no fixed definition. Their extraData stores the project
			// id after a 15-character prefix; for example "random_project_abc" becomes "abc", and
			// the quest is rebuilt from that project's definition.
			if (!string.IsNullOrEmpty(activeQuest.extraData) && activeQuest.extraData.StartsWith("random_project_"))
			{
				ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
				string projectIdFromQuestExtraData = activeQuest.extraData.Remove(0, 15);
				ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)projectManager.GetProjectDefinition(projectIdFromQuestExtraData);
				pellaNo.Manager.QuestData questData = CreateQuestForRandomProject(projectDefinition);
				activeQuest.linkedQuest = questData;
				// Goals are matched by position, so the saved goals must line up index for index
				// with the goals of the rebuilt quest.
				for (int j = 0; j < activeQuest.activeGoals.Count; j++)
				{
					activeQuest.activeGoals[j].linkedGoal = questData.questGoals[j];
				}
			}
			bool allGoalsComplete = true;
			for (int k = 0; k < activeQuest.activeGoals.Count; k++)
			{
				ActiveGoal activeGoal = activeQuest.activeGoals[k];
				if (activeGoal.currentStatus != GoalStatus.Complete)
				{
					allGoalsComplete = false;
				}
				// A goal with no definition gets the same "waiting_for_delayed_project" trigger
				// goal that CreateQuestForDelayedProject appends. The project id is copied from
				// the first sibling delayed_project goal. If the quest has no such sibling, the
				// goal stays unlinked.
				if (activeGoal.linkedGoal == null)
				{
					for (int l = 0; l < activeQuest.activeGoals.Count; l++)
					{
						if (activeQuest.activeGoals[l].linkedGoal != null && activeQuest.activeGoals[l].linkedGoal.goalCategory == "delayed_project")
						{
							string delayedProject = activeQuest.activeGoals[l].linkedGoal.hashData[0];
							QuestGoalData questGoalData = new QuestGoalData();
							string goalName = "waiting_for_delayed_project";
							questGoalData.goalName = goalName;
							questGoalData.localizedName = gtLocalizationManager.Instance.GetLocalizedString(goalName);
							questGoalData.goalCategory = "trigger";
							questGoalData.hashData.Add(string.Format("start_delayed_{0}", delayedProject));
							questGoalData.hashData.Add(delayedProject);
							activeGoal.linkedGoal = questGoalData;
							break;
						}
					}
				}
			}
			// Quests that were already finished when saved are queued here, and their popup or
			// collection runs after the next fade-in.
			if (allGoalsComplete)
			{
				pendingCompleteQuests.Add(activeQuest);
			}
		}
		// Delayed projects may have been saved more than once under the same id. The first entry
		// is kept and every later copy is dropped, unless the remove_dupe_goals kill switch is
		// set.
		if (!KillSwitchManager.IsKilled("remove_dupe_goals"))
		{
			List<string> seenIds = new List<string>();
			List<int> duplicateIndices = new List<int>();
			for (int m = 0; m < delayedProjects.Count; m++)
			{
				bool isDuplicate = false;
				for (int n = 0; n < seenIds.Count; n++)
				{
					if (delayedProjects[m].delayedProjectId == seenIds[n])
					{
						isDuplicate = true;
						duplicateIndices.Add(m);
						break;
					}
				}
				if (!isDuplicate)
				{
					seenIds.Add(delayedProjects[m].delayedProjectId);
				}
			}
			// Indices were collected in ascending order, so they are removed from the highest
			// down. This keeps each lower index valid; for example, duplicates at 2 and 4 are
			// removed as 4, then 2. Each save removal deletes the first stored entry with that id,
			// which leaves one entry per id.
			for (int index = duplicateIndices.Count - 1; index >= 0; index--)
			{
				RemoveDelayedProjectFromSave(delayedProjects[duplicateIndices[index]]);
				delayedProjects.RemoveAt(duplicateIndices[index]);
			}
		}
		// date_today holds the current time in seconds since 1970, cast to int. It is refreshed
		// again when the app gains focus and before each scene change.
		GameManager.Instance.GetGtComponent<VariableTable>().SetValue("date_today", (int)gtTime.SecondsSince1970(false));
		player = GameManager.Instance.GetGtComponent<Player>();
		npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
		varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		notifTray = GameManager.Instance.GetGtComponent<NotificationTray>();
	}

	private void OnApplicationFocus(bool gainFocus)
	{
		bool lostFocus = !gainFocus;
		// The time is refreshed only when focus is gained. Losing focus does nothing.
		if (!lostFocus)
		{
			GameManager.Instance.GetGtComponent<VariableTable>().SetValue("date_today", (int)gtTime.SecondsSince1970(false));
		}
	}

	public override void OnPreSceneChange(gtLocationData sceneData)
	{
		GameManager.Instance.GetGtComponent<VariableTable>().SetValue("date_today", (int)gtTime.SecondsSince1970(false));
		// Stores the open call chat so OnPostFadeIn can open it again in the new scene.
		if (HasCallChat)
		{
			callChatData = callChat.ActiveChatNode;
			callChatType = callChat.ChatType;
		}
	}

	public void AddChatWindow(ChatWindow chatWindow)
	{
		if (!chatWindows.Contains(chatWindow))
		{
			chatWindows.Add(chatWindow);
		}
	}

	public void RemoveChatWindow(ChatWindow chatWindow)
	{
		if (chatWindows.Contains(chatWindow))
		{
			chatWindows.Remove(chatWindow);
		}
	}

	public void RefreshAllChatWindows()
	{
		// Unity reports destroyed windows as null. They are removed in place, and the index steps
		// back so the next window is not skipped.
		for (int i = 0; i < chatWindows.Count; i++)
		{
			if (chatWindows[i] != null)
			{
				chatWindows[i].Refresh();
			}
			else
			{
				chatWindows.RemoveAt(i);
				i--;
			}
		}
		// Speakers in the scene are refreshed as well as the windows, since a chat outcome may
		// change what they show.
		foreach (CharacterFactory factory in UnityEngine.Object.FindObjectsOfType<CharacterFactory>())
		{
			factory.RefreshSpeaker();
		}
	}

	public void CloseAllChatWindows()
	{
		for (int i = 0; i < chatWindows.Count; i++)
		{
			chatWindows[i].Close();
		}
		if (callChat != null)
		{
			callChat.CloseChatUI();
		}
	}

	public void ForceCloseAllChatWindows()
	{
		for (int i = 0; i < chatWindows.Count; i++)
		{
			if (chatWindows[i] != null)
			{
				chatWindows[i].ForceClose();
			}
		}
	}

	/// <summary>
	/// Asks each registered window to open on its own. The list is walked as it is, without the
	/// null pruning RefreshAllChatWindows does.
	/// </summary>
	public void AutoOpenChats()
	{
		for (int i = 0; i < chatWindows.Count; i++)
		{
			chatWindows[i].AutoOpen();
		}
	}

	/// <summary>
	/// Does nothing without a node, a loaded main scene or a UIManager, or while a chat window has
	/// focus. The CallChat component is fetched from the UIManager on first use and fetched again
	/// if Unity has destroyed it.
	/// </summary>
	public void OpenCallChat(ChatNodeData chatNode, ChatWindow.ChatType chatType = ChatWindow.ChatType.Trigger, string currentPage = "")
	{
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		if (chatNode == null || gtLocation.CurrentLocation == null || gtLocation.CurrentLocation.mainScene == null || uiManager == null || ActiveChat != null)
		{
			return;
		}
		if (!callChat)
		{
			callChat = uiManager.GetUIObject<CallChat>().GetComponent<CallChat>();
		}
		if ((bool)callChat)
		{
			callChat.ChatType = chatType;
			callChat.Init(chatNode, currentPage);
		}
	}

	public override void OnPostSceneChange(gtLocationData sceneData)
	{
		base.OnPostSceneChange(sceneData);
		for (int i = 0; i < pendingCompleteQuests.Count; i++)
		{
			// Only quests that hide their popup are settled here. Their collection removes them
			// from the pending list, so the index steps back. Quests that show a popup wait for
			// OnPostFadeIn.
			if (pendingCompleteQuests[i].linkedQuest.hidePopup && ShowQuestCompletePopup(pendingCompleteQuests[i]))
			{
				i--;
			}
		}
	}

	public override void OnPostFadeIn(gtLocationData sceneData)
	{
		base.OnPostFadeIn(sceneData);
		// Runs once per session. A random project quest whose project is no longer current per
		// GetIfDefInProject is force-completed, and the next offer time is set to now so a new
		// offer can come right away.
		if (!initialCheck)
		{
			initialCheck = true;
			List<ActiveQuest> activeQuests = Data.GetActiveQuests();
			for (int i = 0; i < activeQuests.Count; i++)
			{
				ActiveQuest activeQuest = activeQuests[i];
				if (!string.IsNullOrEmpty(activeQuest.extraData) && activeQuest.extraData.StartsWith("random_project_"))
				{
					ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
					string projectIdFromQuestExtraData = activeQuest.extraData.Remove(0, 15);
					ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)projectManager.GetProjectDefinition(projectIdFromQuestExtraData);
					if (!projectManager.GetIfDefInProject(projectDefinition))
					{
						for (int j = 0; j < activeQuest.activeGoals.Count; j++)
						{
							activeQuest.activeGoals[j].currentStatus = GoalStatus.Complete;
						}
						activeQuest.goalsComplete = true;
						player.NextOfferTime = gtTime.SecondsSince1970(false);
						pendingCompleteQuests.Add(activeQuest);
					}
				}
			}
		}
		AddCurrentQuestGoalPreview();
		// UI screens get no calls, popups or swipe guide. At most one call opens, chosen in this
		// order: the chat saved before the scene change, then a quest chat for entity 0, then the
		// first delayed project that is due.
		if (!gtLocation.CurrentLocation.Data.isUIScreen)
		{
			if (callChatData != null)
			{
				OpenCallChat(callChatData, callChatType);
				callChatData = null;
			}
			else
			{
				ChatNodeData chatNodeForEntity = gtSingleton<gtChatDataManager>.Instance.GetChatNodeForEntity(0);
				if (chatNodeForEntity != null)
				{
					OpenCallChat(chatNodeForEntity, ChatWindow.ChatType.Quest);
				}
				else
				{
					for (int k = 0; k < delayedProjects.Count; k++)
					{
						if (gtTime.SecondsSince1970(false) >= delayedProjects[k].nextCallTime)
						{
							// A delay of 0 is passed because the call is already overdue.
							MakeDelayProjectCall(delayedProjects[k], 0u);
							break;
						}
					}
				}
			}
			// A quest collected at once is removed from the list, so the index steps back. A quest
			// that shows a popup stays pending until the popup's callback collects it.
			for (int index = 0; index < pendingCompleteQuests.Count; index++)
			{
				if (ShowQuestCompletePopup(pendingCompleteQuests[index]))
				{
					index--;
				}
			}
			if (savedStartDir != SwipeGuide.Direction.None)
			{
				ShowSwipeGuide(savedStartDir);
			}
		}
	}

	/// <summary>
	/// Passes the stored due time as the delay shown in the chat. Every entry with the id is
	/// called, although OpenCallChat refuses while a chat window is active.
	/// </summary>
	public void TriggerProjectDelayCallNow(string delayedProjectId)
	{
		for (int i = 0; i < delayedProjects.Count; i++)
		{
			if (delayedProjectId == delayedProjects[i].delayedProjectId)
			{
				MakeDelayProjectCall(delayedProjects[i], delayedProjects[i].nextCallTime);
			}
		}
	}

	public void MakeDelayProjectCall(DelayedProject dProj, uint delayTime)
	{
		if (dProj == null)
		{
			gtLogger.LogError("QuestManager", "The dProj was null in MakeDelayProjectCall.");
			return;
		}
		dProj.shownAtLeastOnce = true;
		// A paid toll means no waiting time is shown.
		if (dProj.paidToll || delayTime == 0)
		{
			delayTime = 0u;
		}
		ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
		ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)projectManager.GetProjectDefinition(dProj.delayedProjectId);
		if (projectDefinition == null)
		{
			gtLogger.LogError("QuestManager", "def was null in MakeDelayProjectCall. This could be because of bad data, likely from a soft update.");
			return;
		}
		GameManager.Instance.GetGtComponent<VariableTable>().SetString("project_name", projectDefinition.ProjectName);
		string location = string.Empty;
		// The loop has no break, so if more than one variable is named "location", the last one is
		// used. When none is, project_location is set to an empty string.
		foreach (ProjectManager.ProjectVar variable in projectDefinition.Variables)
		{
			if (variable.Name == "location")
			{
				location = variable.Value;
			}
		}
		GameManager.Instance.GetGtComponent<VariableTable>().SetString("project_location", location);
		ChatNodeData chatData = ChatWindow.CreateDelayProjectData(dProj.delayedProjectId, "perry_young", delayTime);
		OpenCallChat(chatData, ChatWindow.ChatType.ProjectDelayed);
	}

	public void AddProjectDelayCallTime(string delayedProjectId)
	{
		for (int i = 0; i < delayedProjects.Count; i++)
		{
			if (delayedProjects[i].delayedProjectId == delayedProjectId)
			{
				// A call that is already overdue counts as paid. Every paid project is then pushed
				// 3600 seconds ahead; for example, with the time now at 1000 and a due time of
				// 900, the project becomes paid and is due at 4600. An unpaid project that is not
				// yet due keeps its time but is still written to the save.
				if (delayedProjects[i].nextCallTime < gtTime.SecondsSince1970(false))
				{
					delayedProjects[i].paidToll = true;
				}
				if (delayedProjects[i].paidToll)
				{
					delayedProjects[i].nextCallTime = gtTime.SecondsSince1970(false) + 3600;
				}
				UpdateDelayedProjectInSave(delayedProjects[i]);
				break;
			}
		}
	}

	public void RemoveDelayProjectCall(string delayedProjectId)
	{
		for (int i = 0; i < delayedProjects.Count; i++)
		{
			if (delayedProjects[i].delayedProjectId == delayedProjectId)
			{
				RemoveDelayedProjectFromSave(delayedProjects[i]);
				delayedProjects.RemoveAt(i);
				break;
			}
		}
	}

	/// <summary>
	/// Adjusts the counter for the project's type by change, and adjusts num_collabs as well when
	/// the project is a collab. Types other than date, professional and salon only touch the collab
	/// counter.
	/// </summary>
	public void ChangeNumProjectVariable(ProjectManager.ProjectDefinition projDef, int change)
	{
		VariableTable variableTable = GameManager.Instance.GetGtComponent<VariableTable>();
		if (projDef.Type == "date")
		{
			variableTable.SetValue("num_dates", variableTable.GetValue("num_dates") + change);
		}
		else if (projDef.Type == "professional")
		{
			variableTable.SetValue("num_professional", variableTable.GetValue("num_professional") + change);
		}
		else if (projDef.Type == "salon")
		{
			variableTable.SetValue("num_salonshifts", variableTable.GetValue("num_salonshifts") + change);
		}
		if (projDef.IsCollab())
		{
			variableTable.SetValue("num_collabs", variableTable.GetValue("num_collabs") + change);
		}
	}

	/// <summary>
	/// Clears both the in-memory direction and the saved key, so the guide does not return after
	/// the next fade-in.
	/// </summary>
	public void SwipeGuideFinished()
	{
		savedStartDir = SwipeGuide.Direction.None;
		saveData.RemoveFromSave("swipe_prompt_start");
	}

	public void DEBUG_TriggerQuestEvent(string commandName, List<string> args)
	{
		// Only runs when the build type is 0. The call goes through OutcomeEventCallback, so the
		// same parameter checks apply.
		if (gtApplication.Instance.buildType != 0)
		{
			return;
		}
		QuestEventData questEventData = new QuestEventData();
		questEventData.eventType = commandName;
		questEventData.eventParams = args;
		OutcomeEventCallback(questEventData);
	}

	public void AddCurrentQuestGoalPreview()
	{
		// PlayerPrefs.GetInt returns 0 when the key is missing, so previews are on unless the key
		// has been set.
		if (PlayerPrefs.GetInt("goal_previews_are_off") == 0)
		{
			UpdateGoalNotification(CurrentQuest, Data.FindNextActiveGoal(CurrentQuest));
		}
	}

	private void OnDestroy()
	{
		// Removes every handler that OnPostLoadInit attached, so the chat data manager and quest
		// data keep no references to this destroyed component.
		base.OnDestroy();
		activeChatWindow = null;
		gtSingleton<gtChatDataManager>.Instance.OnCanSpend -= CanSpendCostItemCallback;
		gtSingleton<gtChatDataManager>.Instance.OnSpend -= SpendCostItemCallback;
		gtSingleton<gtChatDataManager>.Instance.OnVariableAdjust -= OutcomeVarAdjustCallback;
		gtSingleton<gtChatDataManager>.Instance.OnReward -= OutcomeRewardCallback;
		gtSingleton<gtChatDataManager>.Instance.OnEvent -= OutcomeEventCallback;
		gtSingleton<gtChatDataManager>.Instance.OnSave -= SaveCallback;
		Data.OnQuestStart -= QuestStarted;
		Data.OnVariableAdjust -= OutcomeVarAdjustCallback;
		Data.OnReward -= OutcomeRewardCallback;
		Data.OnQuestEvent -= OutcomeEventCallback;
		Data.OnGoalComplete -= QuestGoalCompleted;
		Data.OnGoalProgressed -= QuestGoalProgressed;
		Data.OnGoalReset -= QuestGoalReset;
		Data.OnQuestComplete -= QuestCompleted;
		Data.OnQuestCollected -= QuestCollected;
		Data.OnQuestFailed -= QuestFailed;
		Data.OnSaveTrigger -= SaveCallback;
		Data.OnSaveStartup -= SaveDataSetup;
		Data.OnAddQuestToSave -= AddQuestToSave;
		Data.OnRemoveQuestFromSave -= RemoveQuestFromSave;
		Data.OnUpdateQuestInSave -= UpdateQuestInSave;
		GameManager.Instance.OnGameEvent -= OutcomeEventCallback;
	}

	private void UpdateGoalNotification(ActiveQuest relatedQuest, ActiveGoal goalToDisplay)
	{
		if (!(notifTray == null))
		{
			// This first predicate is replaced in every path that uses a predicate. A null quest
			// clears all goal items without any predicate.
			Predicate<UnityEngine.GameObject> match = delegate(UnityEngine.GameObject obj)
			{
				GoalNotification notification = obj.GetComponent<GoalNotification>();
				return notification != null && (ActiveGoal)notification.Goal == goalToDisplay;
			};
			if (relatedQuest == null)
			{
				notifTray.RemoveItems("goal", null);
				return;
			}
			// For a completed quest, every notification belonging to it is removed. Otherwise
			// every goal item except the one for goalToDisplay is removed.
			if (relatedQuest.goalsComplete)
			{
				match = delegate(UnityEngine.GameObject obj)
				{
					GoalNotification notification = obj.GetComponent<GoalNotification>();
					return notification != null && notification.Quest == relatedQuest;
				};
			}
			else
			{
				match = delegate(UnityEngine.GameObject obj)
				{
					GoalNotification notification = obj.GetComponent<GoalNotification>();
					return notification != null && (ActiveGoal)notification.Goal != goalToDisplay;
				};
			}
			notifTray.RemoveItems("goal", match);
			if (goalToDisplay != null)
			{
				// If the queued notification rejects its data, the same removal runs again to
				// clear the new item.
				bool initialized = notifTray.QueueItem("goal").GetComponent<GoalNotification>().Initialize(relatedQuest, goalToDisplay, false);
				if (!initialized)
				{
					notifTray.RemoveItems("goal", match);
				}
			}
		}
	}

	private void UpdateQuestNotificationUI(ActiveQuest quest, ActiveGoal goalCompleting = null)
	{
		// A null quest clears the goal items even when previews are off.
		if (quest == null)
		{
			notifTray.RemoveItems("goal", null);
		}
		else
		{
			// Previews are off only when the stored value is exactly 1, unlike
			// AddCurrentQuestGoalPreview, which shows previews only when the value is 0.
			if (PlayerPrefs.GetInt("goal_previews_are_off") == 1)
			{
				return;
			}
			UpdateGoalNotification(quest, Data.FindNextActiveGoal(quest));
			if (goalCompleting != null)
			{
				notifTray.RemoveItems("goal_complete", null);
				// The "goal completed" card appears while goals remain, or when the quest hides
				// its popup. Otherwise the completion popup takes its place.
				if (!quest.goalsComplete || quest.linkedQuest.hidePopup)
				{
					bool initialized = notifTray.QueueItem("goal_complete").GetComponent<GoalNotification>().Initialize(quest, goalCompleting, true);
					if (!initialized)
					{
						notifTray.RemoveItems("goal_complete", null);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when the quest was collected right away, which removes it from
	/// pendingCompleteQuests. Callers use this to step back their loop index. If a chat window is
	/// open, the popup is deferred until that window's close event.
	/// </summary>
	private bool ShowQuestCompletePopup(ActiveQuest quest)
	{
		bool result = false;
		if (quest.linkedQuest.hidePopup)
		{
			CollectQuest(quest);
			result = true;
		}
		else if (ActiveChat != null)
		{
			ActiveChat.OnWindowClosed += delegate
			{
				PopupGoalComplete(quest);
			};
		}
		else
		{
			PopupGoalComplete(quest);
		}
		return result;
	}

	private void PopupGoalComplete(ActiveQuest quest)
	{
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		// Rewards are keyed by rewardId, so ids must be unique within the success outcome, because
		// Dictionary.Add throws on a repeated key.
		List<QuestRewardData> outcomeRewards = quest.linkedQuest.successOutcome.outcomeRewards;
		Dictionary<string, int> outcomeToReward = new Dictionary<string, int>();
		foreach (QuestRewardData reward in outcomeRewards)
		{
			outcomeToReward.Add(reward.rewardId, reward.rewardAmount);
		}
		string message = string.Format("You've completed {0}.", quest.linkedQuest.questName);
		if (outcomeToReward.Count > 0)
		{
			message += " Collect your reward!";
		}
		// The quest is collected only when the player confirms the popup, so until then it stays
		// in pendingCompleteQuests.
		popupManager.PopupGoalComplete("Goal Completed!", message, outcomeToReward, delegate
		{
			CollectQuest(quest);
		});
	}

	private void CollectQuest(ActiveQuest quest)
	{
		// Data.CollectQuest raises OnQuestCollected, which reaches QuestCollected and picks a new
		// current quest.
		if (pendingCompleteQuests.Contains(quest))
		{
			pendingCompleteQuests.Remove(quest);
		}
		Data.CollectQuest(quest.questIdentifier);
		RefreshAllChatWindows();
	}

	private bool CanSpendCostItemCallback(ChatCostItem costItem)
	{
		return gtGameManager.Instance.CheckCost(costItem.costName, costItem.costValue);
	}

	private bool SpendCostItemCallback(ChatCostItem costItem)
	{
		// Currency sinks are logged only for spending inside an active chat node, tagged with that
		// chat tree's name. The spend itself always runs.
		if (ActiveChat != null && ActiveChat.ActiveChatNode != null)
		{
			if (costItem.costName == "gems")
			{
				GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(costItem.costValue, ZenmetorAnalytic.CurrencySinkType.HC_SINK, ActiveChat.ActiveChatNode.chatTreeName, "Chat");
			}
			else if (costItem.costName == "cash")
			{
				GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(costItem.costValue, ZenmetorAnalytic.CurrencySinkType.SC_SINK, ActiveChat.ActiveChatNode.chatTreeName, "Chat");
			}
		}
		return gtGameManager.Instance.SpendCost(costItem.costName, costItem.costValue);
	}

	private void OutcomeVarAdjustCallback(QuestVarChangeData varAdjust)
	{
		int newValue = 0;
		// Change adds to the current value, and Set replaces it; for example, Change by 5 on a
		// variable holding 3 stores 8. Any other change type stores 0.
		switch (varAdjust.changeType)
		{
		case VarChangeType.Change:
			newValue = varAdjust.variableValue + GameManager.Instance.GetGtComponent<VariableTable>().GetValue(varAdjust.variableName);
			break;
		case VarChangeType.Set:
			newValue = varAdjust.variableValue;
			break;
		}
		GameManager.Instance.GetGtComponent<VariableTable>().SetValue(varAdjust.variableName, newValue);
	}

	private void OutcomeRewardCallback(QuestRewardData reward)
	{
		// The reward is tied to the focused chat's entity when there is one, and to an empty
		// entity otherwise. Cash and gems rewards are also logged as currency sources.
		if (activeChatWindow != null)
		{
			gtStaticComponent<gtRewardManager>.Instance.GenerateReward(UnityEngine.Camera.main.transform.position, reward.rewardId, reward.rewardAmount, activeChatWindow.ChatEntity, true);
		}
		else
		{
			gtStaticComponent<gtRewardManager>.Instance.GenerateReward(UnityEngine.Camera.main.transform.position, reward.rewardId, reward.rewardAmount, string.Empty, true);
		}
		if (reward.rewardId == "cash")
		{
			GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(reward.rewardAmount, ZenmetorAnalytic.CurrencySourceType.SC_SOURCE, "Game", "Quest_Complete");
		}
		else if (reward.rewardId == "gems")
		{
			GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(reward.rewardAmount, ZenmetorAnalytic.CurrencySourceType.HC_SOURCE, "Game", "Quest_Complete");
		}
	}

	private void ShowSwipeGuide(SwipeGuide.Direction start)
	{
		gtCanvas canvas = GameManager.Instance.GetGtComponent<UIManager>().InstantiateUIPrefab<SwipeGuide>();
		if (canvas != null)
		{
			SwipeGuide swipeGuide = canvas.GetComponent<SwipeGuide>();
			swipeGuide.Init(start);
			// The direction is written to the save so the guide comes back after a reload until
			// SwipeGuideFinished runs.
			saveData.Data["swipe_prompt_start"] = (int)start;
		}
	}

	/// <summary>
	/// Appends a trigger goal, completed by the event start_delayed_{projectName}, to the first
	/// active quest that has a delayed_project goal for this project. If that quest's last goal is
	/// already this trigger, nothing is added to it, and the search moves on to the next quest.
	/// </summary>
	public void CreateQuestForDelayedProject(string projectName)
	{
		QuestGoalData questGoalData = new QuestGoalData();
		string goalName = "waiting_for_delayed_project";
		questGoalData.goalName = goalName;
		questGoalData.localizedName = gtLocalizationManager.Instance.GetLocalizedString(goalName);
		questGoalData.goalCategory = "trigger";
		questGoalData.hashData.Add(string.Format("start_delayed_{0}", projectName));
		questGoalData.hashData.Add(projectName);
		List<ActiveQuest> activeQuests = Data.GetActiveQuests();
		bool inserted = false;
		for (int i = 0; i < activeQuests.Count; i++)
		{
			for (int j = 0; j < activeQuests[i].activeGoals.Count; j++)
			{
				QuestGoalData linkedGoal = activeQuests[i].activeGoals[j].linkedGoal;
				// Every active goal must already have a definition here, because linkedGoal is
				// read without a null check.
				if (linkedGoal.goalCategory != "delayed_project" || !(linkedGoal.hashData[0] == projectName))
				{
					continue;
				}
				QuestGoalData lastGoal = activeQuests[i].activeGoals[activeQuests[i].activeGoals.Count - 1].linkedGoal;
				if (lastGoal.goalCategory == "trigger" && lastGoal.hashData[0] == string.Format("start_delayed_{0}", projectName))
				{
					break;
				}
				ActiveGoal activeGoal = new ActiveGoal();
				activeGoal.currentStatus = GoalStatus.Incomplete;
				activeGoal.progressCount = 0;
				activeGoal.linkedGoal = questGoalData;
				// The waiting goal goes last, so saved goals keep their positions for relinking.
				activeQuests[i].activeGoals.Add(activeGoal);
				// The save entry is rewritten so the extra goal's status and progress persist, and
				// the goal preview and scene entrances are refreshed to show it.
				UpdateQuestInSave(activeQuests[i]);
				inserted = true;
				AddCurrentQuestGoalPreview();
				GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
				break;
			}
			if (inserted)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Rejects events that have too few parameters for their handler in OutcomeEventCallback. The
	/// minimum is 1, 2, 3 or 5 depending on the type. Event types not listed here always pass.
	/// </summary>
	private bool EventParameterCheck(QuestEventData eventData)
	{
		string eventType = eventData.eventType.ToLower();
		switch (eventType)
		{
		case "load_scene":
		case "start_project":
		case "trigger":
		case "pc_emotion":
		case "launch_keyboard":
		case "npc_emotion":
		case "set_relationship_type":
		case "item":
		case "play_sound":
		case "prompt":
		case "play_video":
		case "open_selfie":
		case "selfie_item":
		case "log_tutorial_event":
		case "log_mission_start_event":
		case "log_mission_complete_event":
		case "log_mission_return_event":
		case "text_load_scene":
			if (eventData.eventParams.Count < 1)
			{
				gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event without a parameter.");
				return false;
			}
			break;
		case "delayed_project":
		case "award_giftbox":
		case "log_mission_fail_event":
		case "set_xvar":
			if (eventData.eventParams.Count < 2)
			{
				gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event without enough parameter.");
				return false;
			}
			break;
		case "set_random_project":
		case "log_home_purchased":
			if (eventData.eventParams.Count < 3)
			{
				gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event without enough parameter.");
				return false;
			}
			break;
		case "feed":
		case "follow":
		case "feed_link":
			if (eventData.eventParams.Count < 5)
			{
				gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event without enough parameter.");
				return false;
			}
			break;
		case "set_relationship_status":
			if (eventData.eventParams.Count > 0)
			{
				// int.Parse throws on text that is not a number. Values from -1 to 3 are accepted,
				// and -1 is the value the breakup event writes.
				int status = int.Parse(eventData.eventParams[0]);
				if (status < -1 || status > 3)
				{
					gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event with parameter out of range " + status);
					return false;
				}
				break;
			}
			gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event without a parameter.");
			return false;
		}
		return true;
	}

	private void OutcomeEventCallback(QuestEventData eventData)
	{
		if (!EventParameterCheck(eventData))
		{
			return;
		}
		SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
		if (sceneManager == null)
		{
			gtLogger.LogError(SaveDataId, "SceneManager was null for some reason in OutcomeEventCallback.");
			return;
		}
		// Event types are matched in lower case. Handlers read eventParams by position, and
		// EventParameterCheck guarantees the minimum count for the types it lists.
		string eventType = eventData.eventType.ToLower();
		switch (eventType)
		{
		case "load_scene":
		{
			gtLocationData location = sceneManager.GetLocationDataFromLocationId(eventData.eventParams[0]);
			if (location != null)
			{
				// The destination id is recorded in load_scene_dest before the transition starts.
				varTable.SetString("load_scene_dest", eventData.eventParams[0]);
				sceneManager.StartSceneTransition(location, string.Empty);
			}
			else
			{
				gtLogger.LogError("Quest System", "Tried to trigger a {0} event for scne {1} but it did not exist.", eventData.eventType, eventData.eventParams[0]);
			}
			break;
		}
		case "text_load_scene":
		{
			gtLocationData textLocation = sceneManager.GetLocationDataFromLocationId(eventData.eventParams[0]);
			if (textLocation != null)
			{
				// The location is looked up again by its own UniqueId. If that lookup finds a
				// location, the transition goes there, but it always uses the text of the location
				// named by the parameter.
				gtLocationData targetLocation = sceneManager.GetLocationDataFromLocationId(textLocation.UniqueId);
				if (targetLocation != null)
				{
					sceneManager.StartSceneTransition(targetLocation, textLocation.text);
				}
				else
				{
					sceneManager.StartSceneTransition(textLocation, textLocation.text);
				}
			}
			else
			{
				gtLogger.LogError("Quest System", "Tried to trigger a {0} event for scne {1} but it did not exist.", eventData.eventType, eventData.eventParams[0]);
			}
			break;
		}
		case "start_project":
		{
			ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
			ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)projectManager.GetProjectDefinition(eventData.eventParams[0]);
			// The project counter is increased before starting. A date starts only when the
			// focused chat's speaker resolves to an NPC, and it uses the first project scene. Any
			// other project starts by its id.
			ChangeNumProjectVariable(projectDefinition, 1);
			if (projectDefinition.IsDate)
			{
				if (activeChatWindow != null && activeChatWindow.SpeakerFactory != null)
				{
					NPC npc = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
					if (npc != null)
					{
						projectManager.StartDate(projectDefinition.ProjectScenes[0].SceneName, npc, null);
					}
				}
			}
			else
			{
				projectManager.StartProject(eventData.eventParams[0]);
			}
			break;
		}
		case "start_project_audition":
			ProjectManager.Instance.StartProjectAudition(eventData.eventParams[0]);
			break;
		case "trigger":
			// Both category and value are hashed before the goal check, and this hashing is what
			// matches "trigger" goals whose hashData holds the event name.
			Data.GoalProgressCheck(gtHelpers.Hash("trigger"), gtHelpers.Hash(eventData.eventParams[0]), 0, 0);
			break;
		case "pc_emotion":
			if (player.Avatar != null)
			{
				player.Avatar.PlayCharacterAnimation(eventData.eventParams[0]);
			}
			break;
		case "refresh_entrances":
			sceneManager.RefreshAllEntrancesInScene();
			break;
		case "launch_keyboard":
		{
			string currentText = string.Empty;
			// The keyboard is pre-filled with the player's name or username when the field id asks
			// for it. The second parameter is optional, and an empty string is passed when it is
			// missing.
			if (eventData.eventParams[0] == "player_name")
			{
				currentText = player.FriendRecord.Name;
			}
			else if (eventData.eventParams[0] == "player_username")
			{
				currentText = player.FriendRecord.Username;
			}
			if (eventData.eventParams.Count == 1)
			{
				GameManager.Instance.GetGtComponent<PopupManager>().PopupKeyboard(eventData.eventParams[0], currentText, string.Empty);
			}
			else
			{
				GameManager.Instance.GetGtComponent<PopupManager>().PopupKeyboard(eventData.eventParams[0], currentText, eventData.eventParams[1]);
			}
			break;
		}
		case "npc_emotion":
			if (activeChatWindow != null && activeChatWindow.SpeakerFactory != null)
			{
				activeChatWindow.SpeakerFactory.PlayCharacterAnimation(eventData.eventParams[0]);
			}
			break;
		case "set_relationship_status":
			if (activeChatWindow != null && activeChatWindow.SpeakerFactory != null)
			{
				NPC npc = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
				if (npc != null)
				{
					npc.RelationshipStatus = int.Parse(eventData.eventParams[0]);
					npcManager.AddNPCtoContacts(npc);
				}
			}
			break;
		case "set_relationship_type":
			if (activeChatWindow != null && activeChatWindow.SpeakerFactory != null)
			{
				NPC npc = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
				if (npc != null)
				{
					npc.SetRelationshipType(eventData.eventParams[0]);
				}
			}
			break;
		case "relationship_levelup":
		{
			// The NPC is looked up by the focused chat's entity rather than by the speaker
			// factory's NPC id.
			NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(activeChatWindow.ChatEntity);
			if (npc != null)
			{
				npc.RelationshipLevelUp(npc.RelationshipLevel + 1);
			}
			break;
		}
		case "item":
		{
			string itemId = eventData.eventParams[0];
			// An item that is already unlocked produces no breadcrumb, notification or unlock.
			if (!player.CustomizationHandler.IsItemUnlocked(itemId))
			{
				UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
				if (uiManager != null)
				{
					uiManager.ActivateBreadCrumbCallouts("Customization", itemId);
				}
				CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
				if (customizationEngine != null)
				{
					customizationEngine.ShowNewCustNotification();
				}
				player.CustomizationHandler.UnlockItem(itemId);
			}
			break;
		}
		case "selfie_item":
		{
			string optionId = eventData.eventParams[0];
			SelfieCustDataSource selfieDataSource = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();
			ISelfieCustData option = selfieDataSource.GetOptionById(optionId);
			if (option != null && selfieDataSource.IsOptionLocked(option))
			{
				GameManager.Instance.GetGtComponent<UIManager>().ActivateBreadCrumbCallouts("Selfie", optionId);
			}
			break;
		}
		case "change_top":
		{
			// Falls back to the equipped dress when no top is equipped, and stores the result in
			// change_top.
			string top = player.CustomizationHandler.EquippedCustomizations["tops"];
			if (string.IsNullOrEmpty(top))
			{
				top = player.CustomizationHandler.EquippedCustomizations["dresses"];
			}
			varTable.SetString("change_top", top);
			break;
		}
		case "set_random_project":
		{
			// These three values are only stored here. start_random_project applies them later.
			// The first variable named "location" sets project_location, and "there" is used when
			// none is found.
			randomProjectName = eventData.eventParams[0];
			randomProjectTitle = eventData.eventParams[1];
			randomProjectRoleId = eventData.eventParams[2];
			ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)ProjectManager.Instance.GetProjectDefinition(randomProjectName);
			string location = string.Empty;
			for (int i = 0; i < projectDefinition.Variables.Count; i++)
			{
				if (projectDefinition.Variables[i].Name == "location")
				{
					location = projectDefinition.Variables[i].Value;
					break;
				}
			}
			if (string.IsNullOrEmpty(location))
			{
				varTable.SetString("project_location", "there");
			}
			else
			{
				varTable.SetString("project_location", location);
			}
			// The offer time goes to 0 and the paid flag is cleared so a fresh offer can be made,
			// and goals waiting on "waitingForNewProject" advance.
			player.NextOfferTime = 0u;
			PaidCallChatCost = false;
			Data.GoalProgressCheck(gtHelpers.Hash("trigger"), gtHelpers.Hash("waitingForNewProject"), 0, 0);
			break;
		}
		case "start_random_project":
			if (!string.IsNullOrEmpty(randomProjectName))
			{
				ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)ProjectManager.Instance.GetProjectDefinition(randomProjectName);
				if (projectDefinition == null)
				{
					gtLogger.LogWarning("manager", "Tried to start a random project without a valid project definition.");
					return;
				}
				// The title and role are written onto the shared definition itself. The quest's
				// extraData carries the project name after the prefix that OnPostLoadInit strips
				// to rebuild the quest after a load.
				projectDefinition.ProjectTitle = randomProjectTitle;
				projectDefinition.RoleId = randomProjectRoleId;
				player.AssignedRandomProject = projectDefinition;
				ProjectManager.Instance.StartProjectAudition(projectDefinition);
				pellaNo.Manager.QuestData questData = CreateQuestForRandomProject(projectDefinition);
				Data.StartQuest(questData.questName, "random_project_" + projectDefinition.Name);
				GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
			}
			randomProjectName = string.Empty;
			break;
		case "queue_random_project":
			// With the time now at N and a wait of W, the offer time is reset to N+W when it is
			// unset, later than N+W, or already past. A valid time still waiting keeps its value.
			if (player.NextOfferTime == 0 || player.NextOfferTime > gtTime.SecondsSince1970(false) + ProjectManager.RandomProjectWaitTime || player.NextOfferTime < gtTime.SecondsSince1970(false))
			{
				player.NextOfferTime = gtTime.SecondsSince1970(false) + ProjectManager.RandomProjectWaitTime;
			}
			player.AssignedRandomProject = null;
			// A first parameter of "declined" also creates the declined-project quest.
			if (eventData.eventParams != null && eventData.eventParams.Count > 0 && eventData.eventParams[0] == "declined")
			{
				CreateQuestForDeclinedProject();
			}
			break;
		case "reload_scene":
			// Chat windows are force-closed before the reload.
			ForceCloseAllChatWindows();
			gtSceneManager.Instance.ReloadScene();
			break;
		case "breakup":
		{
			NPC npc = npcManager.GetNPCByUniqueId(eventData.eventParams[0]);
			if (npc != null)
			{
				npc.RelationshipStatus = -1;
			}
			gtLogger.Log("DEBUG", "You have broken up with NPC {0}", eventData.eventParams[0]);
			break;
		}
		case "charm":
			gtLogger.Log("DEBUG", "You Charmed an NPC {0}", eventData.eventParams[0]);
			break;
		case "start_delayed_project":
		{
			uint callDelay = 0u;
			// The second parameter is a delay in seconds added to the current time; for example,
			// "600" at time 1000 gives a due time of 1600. If it does not parse, the delay is 0
			// and the call is due at once.
			uint.TryParse(eventData.eventParams[1], out callDelay);
			callDelay += gtTime.SecondsSince1970(false);
			DelayedProject delayedProject = new DelayedProject();
			delayedProject.delayedProjectId = eventData.eventParams[0];
			delayedProject.nextCallTime = callDelay;
			delayedProjects.Add(delayedProject);
			AddDelayedProjectToSave(delayedProject);
			gtProjectManager.gtProjectDefinition projectDefinition = GameManager.Instance.GetGtComponent<ProjectManager>().GetProjectDefinition(eventData.eventParams[0]);
			// The quest goal is keyed by the definition's Name, while the delayed entry keeps the
			// raw id from the event.
			CreateQuestForDelayedProject(projectDefinition.Name);
			break;
		}
		case "leave_npc_group":
			GameManager.Instance.GetGtComponent<GroupManager>().LeaveJoinedGroup();
			break;
		case "visitnpc":
			if (activeChatWindow != null && activeChatWindow.SpeakerFactory != null)
			{
				NPC npc = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
				if (npc != null && !string.IsNullOrEmpty(npc.HomeLocationId))
				{
					gtLocationData homeLocation = sceneManager.GetLocationDataFromLocationId(npc.HomeLocationId);
					if (homeLocation != null)
					{
						sceneManager.StartSceneTransition(homeLocation, string.Empty);
					}
					else
					{
						gtLogger.LogError("Quests", "Failed to move to NPC home because {0} is not a location.", npc.HomeLocationId);
					}
				}
				else
				{
					gtLogger.LogError("Quests", "Tried to visit the home of an npc that does not have a home.");
				}
			}
			break;
		case "play_sound":
			GameManager.Instance.GetGtComponent<AudioManager>().PlaySoundById(eventData.eventParams[0]);
			break;
		case "sexnpc":
		{
			// Reads the focused chat's speaker without a null check on activeChatWindow, then
			// counts a date and starts one at the NPC's home location.
			NPC npc = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
			if (npc != null)
			{
				varTable.SetValue("num_dates", varTable.GetValue("num_dates") + 1);
				GameManager.Instance.GetGtComponent<ProjectManager>().StartDate(npc.HomeLocationId, npc, null);
			}
			break;
		}
		case "feed":
		case "follow":
		case "feed_link":
		{
			// The parameters are: entity id, post text (both filled in from the variable table),
			// fame mode, fame, amount, and optionally a photo flag, an image URL and a link.
			string entityId = varTable.FillInString(eventData.eventParams[0]);
			string postText = varTable.FillInString(eventData.eventParams[1]);
			int fameMode = 0;
			int.TryParse(eventData.eventParams[2], out fameMode);
			double fame = 0.0;
			double.TryParse(eventData.eventParams[3], out fame);
			// A fame mode other than 1 treats the fame value as a multiplier of the player's fame;
			// for example, 0.1 with a player fame of 5000 gives 500. Mode 1 uses the value as it
			// is.
			if (fameMode != 1)
			{
				fame = GameManager.Instance.GetGtComponent<FameManager>().PlayerFame * fame;
			}
			int amount = 0;
			int.TryParse(eventData.eventParams[4], out amount);
			bool photoNeeded = false;
			if (eventData.eventParams.Count >= 6)
			{
				bool.TryParse(eventData.eventParams[5], out photoNeeded);
			}
			string imageURL = string.Empty;
			if (eventData.eventParams.Count >= 7)
			{
				imageURL = eventData.eventParams[6];
				// Restores the colon in a URL written as "http//" or "https//". Only one form is
				// repaired, with "http//" checked first.
				int httpIndex = imageURL.IndexOf("http//");
				if (httpIndex >= 0)
				{
					imageURL = imageURL.Replace("http//", "http://");
				}
				else
				{
					int httpsIndex = imageURL.IndexOf("https//");
					if (httpsIndex >= 0)
					{
						imageURL = imageURL.Replace("https//", "https://");
					}
				}
			}
			string link = string.Empty;
			if (eventData.eventParams.Count >= 8)
			{
				link = eventData.eventParams[7];
			}
			SocialNetwork socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
			if (socialNetwork != null)
			{
				// Only the "follow" event type passes true for the follow flag.
				socialNetwork.MakeNPCPost(entityId, postText, amount, fame, eventType == "follow", photoNeeded, imageURL, link);
			}
			break;
		}
		case "feed_video":
		{
			SocialNetwork socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
			if (socialNetwork != null)
			{
				if (eventData.eventParams.Count < 1)
				{
					gtLogger.LogError(SaveDataId, "feed_video call has no eventParams.");
					break;
				}
				VideoPostData videoPost = socialNetwork.GetVideoPost(eventData.eventParams[0]);
				if (videoPost != null)
				{
					socialNetwork.MakeVideoPost(videoPost);
				}
				else
				{
					gtLogger.LogError(SaveDataId, "Video with id: " + eventData.eventParams[0] + "not found. Post not created.");
				}
			}
			else
			{
				gtLogger.LogError(SaveDataId, "No Social Network found. Post not created.");
			}
			break;
		}
		case "swipe_prompt_left":
			ShowSwipeGuide(SwipeGuide.Direction.Left);
			break;
		case "swipe_prompt_right":
			ShowSwipeGuide(SwipeGuide.Direction.Right);
			break;
		case "dont_come_back":
			if (activeChatWindow != null)
			{
				// Changing the focused chat window's Type to "none" changes how that window is
				// handled later.
				activeChatWindow.Type = "none";
			}
			break;
		case "open_selfie":
			GameManager.Instance.GetGtComponent<VariableTable>().SetString("open_selfie_fame", eventData.eventParams[0]);
			break;
		case "show_top_hud":
		{
			UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
			// Each HUD flag is also stored in the variable table, whether or not a UIManager
			// exists to toggle it.
			if ((bool)uiManager)
			{
				uiManager.ToggleTopHud(true);
			}
			GameManager.Instance.GetGtComponent<VariableTable>().SetValue("show_top_hud", 1);
			break;
		}
		case "show_bot_hud":
		{
			UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
			if ((bool)uiManager)
			{
				uiManager.ToggleBottomHud(true);
			}
			GameManager.Instance.GetGtComponent<VariableTable>().SetValue("show_bot_hud", 1);
			break;
		}
		case "show_follow_hud":
		{
			UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
			if ((bool)uiManager)
			{
				uiManager.ToggleFollowersHud(true);
			}
			GameManager.Instance.GetGtComponent<VariableTable>().SetValue("show_follow_hud", 1);
			break;
		}
		case "feed_pet":
			GameManager.Instance.GetGtComponent<FurnitureManager>().PetHandler.FeedPet(eventData.eventParams[0]);
			break;
		case "prompt":
			if (eventData.eventParams[0] == "rating")
			{
				// The store name shown depends on the build. The app version is recorded in
				// currentRatingVersion before the popup is shown.
				string storeString = AJavaTools.Properties.IsBuildGoogle() ? "Play Store" : "Amazon Appstore";
				if (varTable != null)
				{
					varTable.SetString("currentRatingVersion", gtApplication.GetAppVersion());
				}
				PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
				if (popupManager != null)
				{
					popupManager.PopupAlert("Like the game?", string.Format("Having fun? Please show us some love in the {0}! Thanks!", storeString), "ok", "later", delegate
					{
						gtGameManager.Instance.OpenAppStorePage();
					}, null, "popup_generic");
				}
			}
			else if (eventData.eventParams[0] == "greenlantern")
			{
				PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
				gtRemoteConstantsManager remoteConstantManager = GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager;
				if (popupManager != null && remoteConstantManager != null)
				{
					// The title and body come from remote constants, with built-in fallback text.
					// The popup needs both the popup manager and the remote constant manager.
					popupManager.PopupGreenLantern(remoteConstantManager.Get("gl_popup_title", "Apps For Earth"), remoteConstantManager.Get("gl_popup_body", "Reach level 6 to access exclusive Apps For Earth content and events for a limited time!"), "ok", null, "popup_generic");
				}
			}
			break;
		case "play_video":
			gtFileManager.PlayMovieFile(eventData.eventParams[0], FullScreenMovieControlMode.Hidden);
			break;
		case "facebook_login":
			// The login popup is skipped when a session is active or when the FacebookLoggedIn
			// variable is not zero.
			if (GameManager.Instance.GetGtComponent<FacebookManager>().IsLoggedIn() || GameManager.Instance.GetGtComponent<VariableTable>().GetValue("FacebookLoggedIn") != 0)
			{
				gtLogger.Log("quests", "Skipping bringing up facebook login popup because user is logged in already or has logged in previously.");
			}
			else
			{
				GameManager.Instance.GetGtComponent<PopupManager>().PopupFacebookLogin();
			}
			break;
		case "award_giftbox":
		{
			// The gacha kill switch turns this event off entirely. The first parameter is the
			// reward id and the second is the amount, which is 0 when it does not parse.
			if (KillSwitchManager.IsKilled("gacha"))
			{
				break;
			}
			string rewardId = eventData.eventParams[0];
			int amount = 0;
			int.TryParse(eventData.eventParams[1], out amount);
			GameManager.Instance.GetGtComponent<RewardManager>().GenerateReward(UnityEngine.Camera.main.transform.position, gtHelpers.Hash("giftbox"), amount, rewardId, true);
			break;
		}
		case "log_tutorial_event":
		{
			Dictionary<string, object> logParams = new Dictionary<string, object>();
			AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			// The tutorial step id is logged along with the player's stored A/B group and the
			// session and total play times.
			logParams["tid"] = eventData.eventParams[0];
			logParams["ab_group"] = PlayerPrefs.GetInt("ab_group");
			logParams["tig"] = GameManager.Instance.GetSessionTime();
			logParams["ttig"] = GameManager.Instance.GetTotalTimeInGame();
			analytics.LogEvent(eventData.eventParams[0], "PROG", "TUTORIAL_STEP_COMPLETED", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, logParams);
			break;
		}
		case "log_mission_start_event":
		{
			Dictionary<string, object> logParams = new Dictionary<string, object>();
			AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			analytics.AddPlayerData(logParams);
			logParams["mid"] = eventData.eventParams[0];
			// Each mission log reuses the mission id as its tier. Only the fail event passes a
			// second parameter, as its reason.
			logParams["tier"] = eventData.eventParams[0];
			logParams["mt"] = "Quest";
			analytics.LogEvent(eventData.eventParams[0], "PROG", "MISSION_STARTED", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, logParams);
			break;
		}
		case "log_mission_complete_event":
		{
			Dictionary<string, object> logParams = new Dictionary<string, object>();
			AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			analytics.AddPlayerData(logParams);
			logParams["mid"] = eventData.eventParams[0];
			logParams["tier"] = eventData.eventParams[0];
			logParams["mt"] = "Quest";
			analytics.LogEvent(eventData.eventParams[0], "PROG", "MISSION_COMPLETED", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, logParams);
			break;
		}
		case "log_mission_return_event":
		{
			Dictionary<string, object> logParams = new Dictionary<string, object>();
			AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			analytics.AddPlayerData(logParams);
			logParams["mid"] = eventData.eventParams[0];
			logParams["tier"] = eventData.eventParams[0];
			logParams["mt"] = "Quest";
			analytics.LogEvent(eventData.eventParams[0], "PROG", "MISSION_RETURN", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, logParams);
			break;
		}
		case "log_mission_fail_event":
		{
			Dictionary<string, object> logParams = new Dictionary<string, object>();
			AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			analytics.AddPlayerData(logParams);
			logParams["mid"] = eventData.eventParams[0];
			logParams["tier"] = eventData.eventParams[0];
			logParams["mt"] = "Quest";
			analytics.LogEvent(eventData.eventParams[0], "PROG", "MISSION_FAILED", eventData.eventParams[1], GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, logParams);
			break;
		}
		case "log_home_purchased":
		{
			string homeId = eventData.eventParams[0];
			int price = 0;
			int.TryParse(eventData.eventParams[1], out price);
			string currency = eventData.eventParams[2];
			// Only cash and gems purchases are logged as sinks. Any purchase except "bedroom_own"
			// sets first_home_purchase.
			if (currency == "cash")
			{
				GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(price, ZenmetorAnalytic.CurrencySinkType.SC_SINK, homeId, "House");
			}
			else if (currency == "gems")
			{
				GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(price, ZenmetorAnalytic.CurrencySinkType.HC_SINK, homeId, "House");
			}
			if ((bool)varTable && homeId != "bedroom_own")
			{
				varTable.SetValue("first_home_purchase", 1);
			}
			break;
		}
		case "set_xvar":
		{
			string key = eventData.eventParams[0];
			string value = eventData.eventParams[1];
			CrossoverManager crossoverManager = GameManager.Instance.GetGtComponent<CrossoverManager>();
			if (crossoverManager != null)
			{
				crossoverManager.SetVar(key, value);
			}
			break;
		}
		}
	}

	private void SaveCallback()
	{
		gtLogger.LogWarningOnce("QuestSystem", "Empty save callback. Implement this function!");
	}

	private void QuestStarted(ActiveQuest quest)
	{
		// A pass_npc goal is checked as soon as the quest starts, so an NPC the player has already
		// passed in fame counts at once. Ids that start with "rival" are reported as "rival".
		for (int i = 0; i < quest.linkedQuest.questGoals.Count; i++)
		{
			if (quest.linkedQuest.questGoals[i].goalCategory == "pass_npc")
			{
				double playerFame = GameManager.Instance.GetGtComponent<FameManager>().PlayerFame;
				NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(quest.linkedQuest.questGoals[i].hashData[0]);
				if (npc != null && npc.Fame < playerFame)
				{
					string npcId = npc.UniqueId;
					if (npcId.StartsWith("rival"))
					{
						npcId = "rival";
					}
					Data.GoalProgressCheck(gtHelpers.Hash("pass_npc"), gtHelpers.Hash(npcId), 0, 0);
				}
			}
		}
		// A low-priority quest becomes current only when there is no current quest. Any other
		// quest always takes over.
		if (!quest.linkedQuest.lowPriority || currentQuest == null)
		{
			currentQuest = quest;
			UpdateQuestNotificationUI(currentQuest);
		}
		GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
	}

	private void QuestGoalCompleted(ActiveQuest goalQuest, ActiveGoal goal)
	{
		UpdateQuestNotificationUI(goalQuest, goal);
		GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
	}

	private void QuestGoalProgressed(ActiveQuest quest, ActiveGoal goal)
	{
		UpdateQuestNotificationUI(quest);
	}

	private void QuestGoalReset(ActiveQuest goalQuest, ActiveGoal goal)
	{
		UpdateQuestNotificationUI(goalQuest, goal);
	}

	/// <summary>
	/// The quest is always queued. Its popup shows at once only outside UI screens and when no
	/// scene change is in progress; otherwise OnPostFadeIn handles it.
	/// </summary>
	private void QuestCompleted(ActiveQuest quest)
	{
		pendingCompleteQuests.Add(quest);
		SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
		if (gtLocation.CurrentLocation != null && !gtLocation.CurrentLocation.Data.isUIScreen && !sceneManager.IsChangingScenes)
		{
			ShowQuestCompletePopup(quest);
			GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
		}
	}

	private void QuestCollected(ActiveQuest quest)
	{
		if (currentQuest == quest)
		{
			// The new current quest is the last active quest that is not this one; for example,
			// with three active quests and this one last, index 1 is chosen. With fewer than two
			// active quests, the current quest is left as it is and the notifications are
			// refreshed.
			int count = Data.GetActiveQuests().Count;
			if (count >= 2)
			{
				int index = count - 1;
				if (Data.GetActiveQuests()[index] == quest)
				{
					index--;
				}
				currentQuest = Data.GetActiveQuests()[index];
				UpdateQuestNotificationUI(currentQuest);
			}
			else
			{
				UpdateQuestNotificationUI(currentQuest);
			}
		}
	}

	private void QuestFailed(ActiveQuest quest)
	{
		if (currentQuest == quest)
		{
			// Same choice as QuestCollected, except that with fewer than two active quests the
			// current quest is cleared and the goal notifications are removed.
			int count = Data.GetActiveQuests().Count;
			if (count >= 2)
			{
				int index = count - 1;
				if (Data.GetActiveQuests()[index] == quest)
				{
					index--;
				}
				currentQuest = Data.GetActiveQuests()[index];
				UpdateQuestNotificationUI(currentQuest);
			}
			else
			{
				currentQuest = null;
				UpdateQuestNotificationUI(null);
			}
		}
	}

	private void SaveDataSetup()
	{
		SaveGameManager saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> savedData = (Dictionary<string, object>)saveGameManager.GetSaveData("QuestManager");
		if (savedData != null)
		{
			SaveMetaData saveMetaData = new SaveMetaData((Dictionary<string, object>)savedData["META"]);
			// Only versions 1 and 2 are loaded. Whether or not anything loads, CreateSaveData then
			// builds a fresh version 2 mirror of the in-memory state, so this must run after
			// LoadInData.
			if (saveMetaData.Version == 1 || saveMetaData.Version == 2)
			{
				LoadInData(savedData);
			}
		}
		// Frame 1 of the stack trace is the caller, and its method name is logged as a breadcrumb.
		StackTrace stackTrace = new StackTrace();
		GameManager.Instance.GetGtComponent<gtCrittercism>().LogBreadcrumb("QuestManager->SaveDataSetup is called by " + stackTrace.GetFrame(1).GetMethod().Name);
		CreateSaveData();
		// From now on, each highest-priority save trigger asks OnSaveTriggered to finalize and
		// register this file.
		saveGameManager.OnGameSaveHighestTriggered += OnSaveTriggered;
	}

	private void LoadInData(Dictionary<string, object> loadedData)
	{
		List<object> questList = loadedData["ActiveQuests"] as List<object>;
		List<ActiveQuest> loadedQuests = new List<ActiveQuest>();
		delayedProjects.Clear();
		// Older saves may lack this key, and in that case callChatPaid keeps its current value.
		if (loadedData.ContainsKey("paidrandomchat"))
		{
			callChatPaid = (bool)loadedData["paidrandomchat"];
		}
		for (int i = 0; i < questList.Count; i++)
		{
			Dictionary<string, object> questEntry = questList[i] as Dictionary<string, object>;
			if (questEntry != null)
			{
				ActiveQuest activeQuest = new ActiveQuest();
				activeQuest.questIdentifier = (string)questEntry["IdHash"];
				activeQuest.extraData = (string)questEntry["ExtraData"];
				// The serializer stores integers as long, so the start time is unboxed as long and
				// then narrowed to uint.
				activeQuest.startTime = (uint)(long)questEntry["StartTime"];
				activeQuest.goalsComplete = (bool)questEntry["GoalsComplete"];
				List<object> goalList = questEntry["ActiveGoals"] as List<object>;
				// Only status and progress are restored for each goal, and in order. Goal
				// definitions are relinked later by position. A quest entry without a goal list is
				// not loaded.
				if (goalList != null)
				{
					for (int j = 0; j < goalList.Count; j++)
					{
						Dictionary<string, object> goalEntry = goalList[j] as Dictionary<string, object>;
						if (goalEntry != null)
						{
							ActiveGoal activeGoal = new ActiveGoal();
							activeGoal.currentStatus = (GoalStatus)Convert.ToInt32(goalEntry["GoalStatus"]);
							activeGoal.progressCount = Convert.ToInt32(goalEntry["GoalProgress"]);
							activeQuest.activeGoals.Add(activeGoal);
						}
					}
					loadedQuests.Add(activeQuest);
				}
			}
		}
		Data.SetActiveQuests(loadedQuests);
		List<object> delayedList = loadedData["DelayedProjects"] as List<object>;
		for (int k = 0; k < delayedList.Count; k++)
		{
			Dictionary<string, object> projectEntry = delayedList[k] as Dictionary<string, object>;
			if (projectEntry != null)
			{
				DelayedProject delayedProject = new DelayedProject();
				delayedProject.delayedProjectId = Convert.ToString(projectEntry["DelayedProjectName"]);
				delayedProject.nextCallTime = Convert.ToUInt32(projectEntry["DelayedProjectNextTime"]);
				delayedProject.shownAtLeastOnce = Convert.ToBoolean(projectEntry["DelayedProjectShown"]);
				// Entries saved before the toll existed have no toll key and load as unpaid.
				if (projectEntry.ContainsKey("DelayedProjectToll"))
				{
					delayedProject.paidToll = Convert.ToBoolean(projectEntry["DelayedProjectToll"]);
				}
				else
				{
					delayedProject.paidToll = false;
				}
				delayedProjects.Add(delayedProject);
			}
		}
		if (loadedQuests.Count > 0)
		{
			// The first loaded quest becomes current. It is assigned straight to the field, so the
			// notifications are not rebuilt here.
			currentQuest = loadedQuests[0];
		}
		if (loadedData.ContainsKey("swipe_prompt_start"))
		{
			savedStartDir = (SwipeGuide.Direction)Convert.ToInt32(loadedData["swipe_prompt_start"]);
		}
	}

	private void CreateSaveData()
	{
		// Replaces any previous save file, then writes every active quest and delayed project
		// again, so the mirror starts out equal to memory.
		saveData = new SaveFile(new SaveMetaData("QuestManager", 2));
		saveData.AddToSave("ActiveQuests", new List<Dictionary<string, object>>());
		saveData.AddToSave("CompletedQuests", new List<Dictionary<string, object>>());
		saveData.AddToSave("DelayedProjects", new List<Dictionary<string, object>>());
		saveData.AddToSave("paidrandomchat", callChatPaid);
		List<ActiveQuest> activeQuests = Data.GetActiveQuests();
		if (activeQuests != null && activeQuests.Count > 0)
		{
			for (int i = 0; i < activeQuests.Count; i++)
			{
				AddQuestToSave(activeQuests[i]);
			}
		}
		for (int j = 0; j < delayedProjects.Count; j++)
		{
			AddDelayedProjectToSave(delayedProjects[j]);
		}
	}

	/// <summary>
	/// A goal is stored as its status (as an int) and its progress only, and its place in the list
	/// ties it to its definition.
	/// </summary>
	private Dictionary<string, object> QuestToDictionary(ActiveQuest quest)
	{
		Dictionary<string, object> questEntry = new Dictionary<string, object>();
		questEntry.Add("IdHash", quest.questIdentifier);
		questEntry.Add("ExtraData", quest.extraData);
		questEntry.Add("StartTime", quest.startTime);
		questEntry.Add("GoalsComplete", quest.goalsComplete);
		List<Dictionary<string, object>> goalList = new List<Dictionary<string, object>>();
		for (int i = 0; i < quest.activeGoals.Count; i++)
		{
			Dictionary<string, object> goalEntry = new Dictionary<string, object>();
			goalEntry.Add("GoalStatus", (int)quest.activeGoals[i].currentStatus);
			goalEntry.Add("GoalProgress", quest.activeGoals[i].progressCount);
			goalList.Add(goalEntry);
		}
		questEntry.Add("ActiveGoals", goalList);
		return questEntry;
	}

	private Dictionary<string, object> DelayProjectToDictionary(DelayedProject project)
	{
		Dictionary<string, object> projectEntry = new Dictionary<string, object>();
		projectEntry.Add("DelayedProjectName", project.delayedProjectId);
		projectEntry.Add("DelayedProjectNextTime", project.nextCallTime);
		projectEntry.Add("DelayedProjectShown", project.shownAtLeastOnce);
		projectEntry.Add("DelayedProjectToll", project.paidToll);
		return projectEntry;
	}

	private void AddQuestToSave(ActiveQuest quest)
	{
		Dictionary<string, object> questEntry = QuestToDictionary(quest);
		List<Dictionary<string, object>> savedQuests = (List<Dictionary<string, object>>)saveData.GetFromSave("ActiveQuests");
		savedQuests.Add(questEntry);
		saveData.UpdateInSave("ActiveQuests", savedQuests, false);
	}

	/// <summary>
	/// Removes the first entry whose IdHash matches the quest. When nothing matches, the unchanged
	/// list is still written back.
	/// </summary>
	private void RemoveQuestFromSave(ActiveQuest quest)
	{
		List<Dictionary<string, object>> savedQuests = (List<Dictionary<string, object>>)saveData.GetFromSave("ActiveQuests");
		for (int i = 0; i < savedQuests.Count; i++)
		{
			if ((string)savedQuests[i]["IdHash"] == quest.questIdentifier)
			{
				savedQuests.RemoveAt(i);
				break;
			}
		}
		saveData.UpdateInSave("ActiveQuests", savedQuests, false);
	}

	/// <summary>
	/// Replaces the first entry whose IdHash matches the quest. A quest that was never added is not
	/// appended.
	/// </summary>
	private void UpdateQuestInSave(ActiveQuest quest)
	{
		Dictionary<string, object> questEntry = QuestToDictionary(quest);
		List<Dictionary<string, object>> savedQuests = (List<Dictionary<string, object>>)saveData.GetFromSave("ActiveQuests");
		for (int i = 0; i < savedQuests.Count; i++)
		{
			if ((string)savedQuests[i]["IdHash"] == quest.questIdentifier)
			{
				savedQuests[i] = questEntry;
				break;
			}
		}
		saveData.UpdateInSave("ActiveQuests", savedQuests, false);
	}

	private void AddDelayedProjectToSave(DelayedProject proj)
	{
		Dictionary<string, object> projectEntry = DelayProjectToDictionary(proj);
		List<Dictionary<string, object>> savedProjects = (List<Dictionary<string, object>>)saveData.GetFromSave("DelayedProjects");
		savedProjects.Add(projectEntry);
		saveData.UpdateInSave("DelayedProjects", savedProjects, false);
	}

	/// <summary>
	/// Removes only the first entry with this id, which is why the duplicate clean-up in
	/// OnPostLoadInit calls it once for each extra copy.
	/// </summary>
	private void RemoveDelayedProjectFromSave(DelayedProject proj)
	{
		List<Dictionary<string, object>> savedProjects = (List<Dictionary<string, object>>)saveData.GetFromSave("DelayedProjects");
		for (int i = 0; i < savedProjects.Count; i++)
		{
			if ((string)savedProjects[i]["DelayedProjectName"] == proj.delayedProjectId)
			{
				savedProjects.RemoveAt(i);
				break;
			}
		}
		saveData.UpdateInSave("DelayedProjects", savedProjects, false);
	}

	/// <summary>
	/// Replaces the first stored entry with this id. An id that was never added is not inserted.
	/// </summary>
	private void UpdateDelayedProjectInSave(DelayedProject proj)
	{
		Dictionary<string, object> projectEntry = DelayProjectToDictionary(proj);
		List<Dictionary<string, object>> savedProjects = (List<Dictionary<string, object>>)saveData.GetFromSave("DelayedProjects");
		for (int i = 0; i < savedProjects.Count; i++)
		{
			if ((string)savedProjects[i]["DelayedProjectName"] == proj.delayedProjectId)
			{
				savedProjects[i] = projectEntry;
				break;
			}
		}
		saveData.UpdateInSave("DelayedProjects", savedProjects, false);
	}

	private bool OnSaveTriggered(string bucket)
	{
		if (saveData != null)
		{
			// Dirty is read before DoFinalize runs, and that value is passed on with the
			// registration. The method returns true only when the file was finalized and
			// registered.
			bool dirty = saveData.Dirty;
			if (saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, dirty);
				return true;
			}
		}
		gtLogger.LogWarning("QuestManager", "Failed to finalize save data!");
		return false;
	}
}
