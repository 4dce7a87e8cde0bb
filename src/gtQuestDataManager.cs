using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;

/// <summary>
/// The quest engine behind gtQuestManager.Data: the quest definitions, the quests the player has
/// running (each with its goals), goal progress from the game's goal checks, and the outcomes of
/// finished quests. It tells the quest manager what happens through its events; the manager keeps
/// the save and shows the UI.
/// </summary>
public class gtQuestDataManager
{
    /// <summary>
    /// Receives an outcome event of a quest or chat (load_scene, start_project...).
    /// </summary>
    public delegate void QuestEventCallback(QuestEventData eventData);

    #region Fields

    /// <summary>
    /// The quest files (quests and their chats), one JSON object under Resources: each key is a
    /// quest file's name, its value holds "quests" (read here) and "chats" (read by
    /// gtChatDataManager).
    /// </summary>
    const string QuestFilesFolder = "GameContent/Quests";
    const string QuestFilesName = "quests";

    readonly List<QuestData> quests = new List<QuestData>();
    List<ActiveQuest> activeQuests = new List<ActiveQuest>();

    #endregion

    #region Events

    public event Action<ActiveQuest> OnQuestStart;
    public event Action<ActiveQuest> OnQuestComplete;
    public event Action<ActiveQuest> OnQuestCollected;
    public event Action<ActiveQuest> OnQuestFailed;

    public event Action<ActiveQuest, ActiveGoal> OnGoalComplete;
    public event Action<ActiveQuest, ActiveGoal> OnGoalProgressed;
    public event Action<ActiveQuest, ActiveGoal> OnGoalReset;

    public event Action<QuestVarChangeData> OnVariableAdjust;
    public event Action<QuestRewardData> OnReward;
    public event QuestEventCallback OnQuestEvent;

    /// <summary>Asks the manager to save now.</summary>
    public event Action OnSaveTrigger;
    /// <summary>Asks the manager to read the saved quests (during Init).</summary>
    public event Action OnSaveStartup;
    public event Action<ActiveQuest> OnAddQuestToSave;
    public event Action<ActiveQuest> OnRemoveQuestFromSave;
    public event Action<ActiveQuest> OnUpdateQuestInSave;

    #endregion

    #region Quests

    /// <summary>
    /// Reads the saved quests: the manager answers OnSaveStartup by handing them to
    /// SetActiveQuests. The definitions are the ones in GetQuests().
    /// </summary>
    public void Init()
    {
        LoadQuests();
        if (OnSaveStartup != null)
        {
            OnSaveStartup();
        }
    }

    /// <summary>
    /// Reads the quest definitions of every quest file.
    /// </summary>
    void LoadQuests()
    {
        foreach (KeyValuePair<string, Dictionary<string, object>> file in ReadQuestFiles())
        {
            List<object> fileQuests = file.Value.ContainsKey("quests") ? file.Value["quests"] as List<object> : null;
            if (fileQuests == null)
            {
                continue;
            }

            for (int i = 0; i < fileQuests.Count; ++i)
            {
                Dictionary<string, object> entry = fileQuests[i] as Dictionary<string, object>;
                if (entry == null || string.IsNullOrEmpty(ReadString(entry, "name")))
                {
                    gtLogger.LogWarning("quests", "Quest {0} of quest file {1} has no name; skipped.", i, file.Key);
                    continue;
                }

                quests.Add(ParseQuest(entry));
            }
        }

        gtLogger.Log("quests", "Quest data ready: {0} quests.", quests.Count);
    }

    static QuestData ParseQuest(Dictionary<string, object> entry)
    {
        QuestData quest = new QuestData();
        quest.questName = ReadString(entry, "name");
        quest.startLocation = ReadString(entry, "location");
        quest.failTime = (uint)ReadInt(entry, "fail_time", 0);
        quest.absoluteTime = ReadBool(entry, "absolute_time");
        quest.hidePopup = ReadBool(entry, "hide_popup");
        quest.lowPriority = ReadBool(entry, "low_priority");
        quest.requirements = ParseRequirements(entry.ContainsKey("requirements") ? entry["requirements"] : null);
        quest.startOutcome = ParseOutcome(entry.ContainsKey("start") ? entry["start"] : null);
        quest.successOutcome = ParseOutcome(entry.ContainsKey("success") ? entry["success"] : null);

        List<object> goals = entry.ContainsKey("goals") ? entry["goals"] as List<object> : null;
        if (goals != null)
        {
            for (int i = 0; i < goals.Count; ++i)
            {
                Dictionary<string, object> goalEntry = goals[i] as Dictionary<string, object>;
                if (goalEntry == null)
                {
                    continue;
                }

                QuestGoalData goal = new QuestGoalData();
                goal.goalName = ReadString(goalEntry, "name");
                goal.localizedName = gtLocalizationManager.Instance != null ? gtLocalizationManager.Instance.GetLocalizedString(goal.goalName) : goal.goalName;
                goal.goalCategory = ReadString(goalEntry, "category");
                goal.goalLocation = ReadString(goalEntry, "location");
                goal.timesToComplete = ReadInt(goalEntry, "times", 1);
                List<object> data = goalEntry.ContainsKey("data") ? goalEntry["data"] as List<object> : null;
                if (data != null)
                {
                    for (int j = 0; j < data.Count; ++j)
                    {
                        goal.hashData.Add(Convert.ToString(data[j], CultureInfo.InvariantCulture));
                    }
                }

                quest.questGoals.Add(goal);
            }
        }

        return quest;
    }

    #endregion

    #region Quest files

    /// <summary>
    /// The quest files by name, each a JSON object; empty (with an error) when the file is
    /// missing or not a JSON object.
    /// </summary>
    public static Dictionary<string, Dictionary<string, object>> ReadQuestFiles()
    {
        Dictionary<string, Dictionary<string, object>> files = new Dictionary<string, Dictionary<string, object>>();
        TextAsset asset = gtFileManager.LoadResource<TextAsset>(new AssetPath(QuestFilesFolder, QuestFilesName, string.Empty));
        Dictionary<string, object> root = asset != null ? MiniJSON.Json.Deserialize(asset.text) as Dictionary<string, object> : null;
        if (root == null)
        {
            gtLogger.LogError("quests", "The quest files {0}/{1} are missing or not a JSON object.", QuestFilesFolder, QuestFilesName);
            return files;
        }

        foreach (KeyValuePair<string, object> file in root)
        {
            Dictionary<string, object> content = file.Value as Dictionary<string, object>;
            if (content != null)
            {
                files[file.Key] = content;
            }
        }

        return files;
    }

    /// <summary>
    /// Variable requirements: a list of { "name", "min", "max" } ("max" left out: no upper end).
    /// </summary>
    public static List<ChatRequirementItem> ParseRequirements(object json)
    {
        List<ChatRequirementItem> requirements = new List<ChatRequirementItem>();
        List<object> list = json as List<object>;
        if (list == null)
        {
            return requirements;
        }

        for (int i = 0; i < list.Count; ++i)
        {
            Dictionary<string, object> entry = list[i] as Dictionary<string, object>;
            if (entry == null)
            {
                continue;
            }

            ChatRequirementItem requirement = new ChatRequirementItem();
            requirement.requirementName = ReadString(entry, "name");
            requirement.ranges.Add(ReadInt(entry, "min", 0));
            if (entry.ContainsKey("max"))
            {
                requirement.ranges.Add(ReadInt(entry, "max", 0));
            }

            requirements.Add(requirement);
        }

        return requirements;
    }

    /// <summary>
    /// An outcome: { "events": [ { "type", "params": [...] } ], "rewards": [ { "id", "amount" } ],
    /// "variables": [ { "name", "set" | "change" } ] }, each part optional.
    /// </summary>
    public static QuestOutcomeData ParseOutcome(object json)
    {
        QuestOutcomeData outcome = new QuestOutcomeData();
        Dictionary<string, object> entry = json as Dictionary<string, object>;
        if (entry == null)
        {
            return outcome;
        }

        List<object> events = entry.ContainsKey("events") ? entry["events"] as List<object> : null;
        for (int i = 0; events != null && i < events.Count; ++i)
        {
            Dictionary<string, object> eventEntry = events[i] as Dictionary<string, object>;
            if (eventEntry == null)
            {
                continue;
            }

            QuestEventData eventData = new QuestEventData();
            eventData.eventType = ReadString(eventEntry, "type");
            List<object> parameters = eventEntry.ContainsKey("params") ? eventEntry["params"] as List<object> : null;
            for (int j = 0; parameters != null && j < parameters.Count; ++j)
            {
                eventData.eventParams.Add(Convert.ToString(parameters[j], CultureInfo.InvariantCulture));
            }

            outcome.outcomeEvents.Add(eventData);
        }

        List<object> rewards = entry.ContainsKey("rewards") ? entry["rewards"] as List<object> : null;
        for (int i = 0; rewards != null && i < rewards.Count; ++i)
        {
            Dictionary<string, object> rewardEntry = rewards[i] as Dictionary<string, object>;
            if (rewardEntry != null)
            {
                QuestRewardData reward = new QuestRewardData();
                reward.rewardId = ReadString(rewardEntry, "id");
                reward.rewardAmount = ReadInt(rewardEntry, "amount", 0);
                outcome.outcomeRewards.Add(reward);
            }
        }

        List<object> variables = entry.ContainsKey("variables") ? entry["variables"] as List<object> : null;
        for (int i = 0; variables != null && i < variables.Count; ++i)
        {
            Dictionary<string, object> variableEntry = variables[i] as Dictionary<string, object>;
            if (variableEntry != null)
            {
                QuestVarChangeData change = new QuestVarChangeData();
                change.variableName = ReadString(variableEntry, "name");
                change.changeType = variableEntry.ContainsKey("set") ? VarChangeType.Set : VarChangeType.Change;
                change.variableValue = ReadInt(variableEntry, variableEntry.ContainsKey("set") ? "set" : "change", 0);
                outcome.outcomeVarChanges.Add(change);
            }
        }

        return outcome;
    }

    public static string ReadString(Dictionary<string, object> entry, string key)
    {
        object value;
        return entry.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
    }

    public static int ReadInt(Dictionary<string, object> entry, string key, int defaultValue)
    {
        object value;
        return entry.TryGetValue(key, out value) && value != null ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
    }

    static bool ReadBool(Dictionary<string, object> entry, string key)
    {
        object value;
        return entry.TryGetValue(key, out value) && value is bool && (bool)value;
    }

    /// <summary>
    /// True when every requirement's variable is within its range: at least ranges[0], and at
    /// most ranges[1] when the range has an upper end.
    /// </summary>
    public static bool RequirementsMet(List<ChatRequirementItem> requirements)
    {
        gtVariableTable variables = gtGameManager.Instance.GetGtComponent<gtVariableTable>();
        for (int i = 0; i < requirements.Count; ++i)
        {
            ChatRequirementItem requirement = requirements[i];
            if (requirement.ranges.Count == 0)
            {
                continue;
            }

            int value = variables != null ? variables.GetValue(requirement.requirementName) : 0;
            if (value < requirement.ranges[0] || (requirement.ranges.Count > 1 && value > requirement.ranges[1]))
            {
                return false;
            }
        }

        return true;
    }

    #endregion

    #region Running quests

    /// <summary>
    /// Every quest definition.
    /// </summary>
    public List<QuestData> GetQuests()
    {
        return quests;
    }

    /// <summary>
    /// The quests running now, oldest first.
    /// </summary>
    public List<ActiveQuest> GetActiveQuests()
    {
        return activeQuests;
    }

    /// <summary>
    /// Replaces the running quests (with the ones read from the save).
    /// </summary>
    public void SetActiveQuests(List<ActiveQuest> quests)
    {
        activeQuests = new List<ActiveQuest>();
        if (quests == null)
        {
            return;
        }

        // A saved quest is linked again to its definition (by its identifier) and its goals to
        // the definition's goals, in order. A quest with extra data was made by the game at run
        // time and is linked by the game; any other quest whose definition is gone is dropped.
        for (int i = 0; i < quests.Count; ++i)
        {
            ActiveQuest quest = quests[i];
            QuestData definition = FindQuest(quest.questIdentifier);
            if (definition != null)
            {
                quest.linkedQuest = definition;
                for (int j = 0; j < quest.activeGoals.Count && j < definition.questGoals.Count; ++j)
                {
                    quest.activeGoals[j].linkedGoal = definition.questGoals[j];
                }
            }
            else if (string.IsNullOrEmpty(quest.extraData))
            {
                gtLogger.LogWarning("quests", "The saved quest {0} has no definition; dropped.", quest.questIdentifier);
                continue;
            }

            activeQuests.Add(quest);
        }
    }

    /// <summary>
    /// The identifier a running quest of this definition gets: the hash of its name.
    /// </summary>
    static string GetQuestIdentifier(string questName)
    {
        return gtHelpers.Hash(questName).ToString(CultureInfo.InvariantCulture);
    }

    QuestData FindQuest(string questIdentifier)
    {
        for (int i = 0; i < quests.Count; ++i)
        {
            if (GetQuestIdentifier(quests[i].questName) == questIdentifier)
            {
                return quests[i];
            }
        }

        return null;
    }

    ActiveQuest FindActiveQuest(string questIdentifier)
    {
        for (int i = 0; i < activeQuests.Count; ++i)
        {
            if (activeQuests[i].questIdentifier == questIdentifier)
            {
                return activeQuests[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Adds a quest definition made at run time (a quest for a project offer); one of the same
    /// name is replaced.
    /// </summary>
    public void AddQuest(QuestData quest)
    {
        QuestData existing = FindQuest(GetQuestIdentifier(quest.questName));
        if (existing != null)
        {
            quests.Remove(existing);
        }

        quests.Add(quest);
    }

    /// <summary>
    /// Starts the quest called questName; extraData stays with the running quest (and its save).
    /// </summary>
    public void StartQuest(string questName, string extraData)
    {
        string questIdentifier = GetQuestIdentifier(questName);
        QuestData definition = FindQuest(questIdentifier);
        if (definition == null)
        {
            gtLogger.LogError("quests", "Tried to start the quest {0}, which does not exist.", questName);
            return;
        }

        if (FindActiveQuest(questIdentifier) != null)
        {
            gtLogger.LogWarning("quests", "The quest {0} is already running.", questName);
            return;
        }

        ActiveQuest quest = new ActiveQuest();
        quest.questIdentifier = questIdentifier;
        quest.linkedQuest = definition;
        quest.extraData = extraData ?? string.Empty;
        quest.startTime = gtTime.SecondsSince1970();
        for (int i = 0; i < definition.questGoals.Count; ++i)
        {
            ActiveGoal goal = new ActiveGoal();
            goal.linkedGoal = definition.questGoals[i];
            quest.activeGoals.Add(goal);
        }

        activeQuests.Add(quest);
        gtLogger.Log("quests", "Quest started: {0}", questName);
        if (OnAddQuestToSave != null)
        {
            OnAddQuestToSave(quest);
        }

        if (OnQuestStart != null)
        {
            OnQuestStart(quest);
        }

        HandOutOutcome(definition.startOutcome);
    }

    /// <summary>
    /// Starts each quest that starts by itself (it has requirements), is not running, and whose
    /// requirements the variables meet, when the player is at its start location (locationId;
    /// any location for a quest without one).
    /// </summary>
    public void StartAvailableQuests(string locationId)
    {
        List<QuestData> definitions = new List<QuestData>(quests);
        for (int i = 0; i < definitions.Count; ++i)
        {
            QuestData definition = definitions[i];
            if (definition.requirements.Count == 0 || FindActiveQuest(GetQuestIdentifier(definition.questName)) != null)
            {
                continue;
            }

            if (!string.IsNullOrEmpty(definition.startLocation) && definition.startLocation != locationId)
            {
                continue;
            }

            if (RequirementsMet(definition.requirements))
            {
                StartQuest(definition.questName, string.Empty);
            }
        }
    }

    /// <summary>
    /// Hands out the rewards of a completed quest and ends it: its success outcome's variable
    /// changes, rewards and events, once; then the quests those changes unlock start.
    /// </summary>
    public void CollectQuest(string questIdentifier)
    {
        ActiveQuest quest = FindActiveQuest(questIdentifier);
        if (quest == null || !quest.goalsComplete)
        {
            gtLogger.LogWarning("quests", "Tried to collect the quest {0}, which is not running or not complete.", questIdentifier);
            return;
        }

        gtLogger.Log("quests", "Quest collected: {0}", quest.linkedQuest.questName);
        HandOutOutcome(quest.linkedQuest.successOutcome);

        // The quest is still in the running list while the manager picks the next current quest.
        if (OnQuestCollected != null)
        {
            OnQuestCollected(quest);
        }

        activeQuests.Remove(quest);
        if (OnRemoveQuestFromSave != null)
        {
            OnRemoveQuestFromSave(quest);
        }

        if (OnSaveTrigger != null)
        {
            OnSaveTrigger();
        }

        StartAvailableQuests(gtLocation.CurrentLocation != null && gtLocation.CurrentLocation.Data != null ? gtLocation.CurrentLocation.Data.UniqueId : string.Empty);
    }

    void HandOutOutcome(QuestOutcomeData outcome)
    {
        if (outcome == null)
        {
            return;
        }

        for (int i = 0; i < outcome.outcomeVarChanges.Count; ++i)
        {
            if (OnVariableAdjust != null)
            {
                OnVariableAdjust(outcome.outcomeVarChanges[i]);
            }
        }

        for (int i = 0; i < outcome.outcomeRewards.Count; ++i)
        {
            if (OnReward != null)
            {
                OnReward(outcome.outcomeRewards[i]);
            }
        }

        for (int i = 0; i < outcome.outcomeEvents.Count; ++i)
        {
            if (OnQuestEvent != null)
            {
                OnQuestEvent(outcome.outcomeEvents[i]);
            }
        }
    }

    /// <summary>
    /// Ends each running timed quest whose time is up before its goals were all done: it fails
    /// and pays nothing.
    /// </summary>
    public void FailExpiredQuests()
    {
        for (int i = activeQuests.Count - 1; i >= 0 && i < activeQuests.Count; --i)
        {
            ActiveQuest quest = activeQuests[i];
            if (quest.goalsComplete || quest.linkedQuest == null || quest.linkedQuest.failTime == 0 || GetQuestTimeRemaining(quest) > 0)
            {
                continue;
            }

            gtLogger.Log("quests", "Quest failed: {0}", quest.linkedQuest.questName);
            // The quest is still in the running list while the manager picks the next current quest.
            if (OnQuestFailed != null)
            {
                OnQuestFailed(quest);
            }

            activeQuests.Remove(quest);
            if (OnRemoveQuestFromSave != null)
            {
                OnRemoveQuestFromSave(quest);
            }
        }
    }

    /// <summary>
    /// Completes every goal of the oldest running quest whose goals are not all done (debug
    /// command "completegoal").
    /// </summary>
    public void DEBUG_CompleteOldestQuest()
    {
        for (int i = 0; i < activeQuests.Count; ++i)
        {
            ActiveQuest quest = activeQuests[i];
            if (quest.goalsComplete)
            {
                continue;
            }

            for (int j = 0; j < quest.activeGoals.Count; ++j)
            {
                ActiveGoal goal = quest.activeGoals[j];
                if (goal.currentStatus == GoalStatus.Complete)
                {
                    continue;
                }

                goal.progressCount = goal.linkedGoal.timesToComplete;
                goal.currentStatus = GoalStatus.Complete;
                if (OnGoalComplete != null)
                {
                    OnGoalComplete(quest, goal);
                }
            }

            quest.goalsComplete = true;
            if (OnUpdateQuestInSave != null)
            {
                OnUpdateQuestInSave(quest);
            }

            if (OnQuestComplete != null)
            {
                OnQuestComplete(quest);
            }

            return;
        }
    }

    #endregion

    #region Goals

    /// <summary>
    /// Tells the running quests that something happened: goalCategory is the hash of what
    /// ("task", "location", "buy_item"...), goalData the hash of which one, amount and scale
    /// what was earned, where the goal counts that.
    /// </summary>
    public void GoalProgressCheck(int goalCategory, int goalData = 0, int amount = 0, int scale = 0)
    {
        // A goal's data only says what counts and how many times, so each matching check counts
        // once, whatever the amount.
        List<ActiveQuest> running = new List<ActiveQuest>(activeQuests);
        for (int i = 0; i < running.Count; ++i)
        {
            ActiveQuest quest = running[i];
            if (quest.goalsComplete)
            {
                continue;
            }

            bool progressed = false;
            for (int j = 0; j < quest.activeGoals.Count; ++j)
            {
                ActiveGoal goal = quest.activeGoals[j];
                if (goal.currentStatus == GoalStatus.Complete || !GoalMatches(goal.linkedGoal, goalCategory, goalData))
                {
                    continue;
                }

                progressed = true;
                ++goal.progressCount;
                if (goal.progressCount >= goal.linkedGoal.timesToComplete)
                {
                    goal.currentStatus = GoalStatus.Complete;
                    if (OnGoalComplete != null)
                    {
                        OnGoalComplete(quest, goal);
                    }
                }
                else if (OnGoalProgressed != null)
                {
                    OnGoalProgressed(quest, goal);
                }
            }

            if (!progressed)
            {
                continue;
            }

            if (FindNextActiveGoal(quest) == null)
            {
                quest.goalsComplete = true;
                if (OnQuestComplete != null)
                {
                    OnQuestComplete(quest);
                }
            }

            if (OnUpdateQuestInSave != null)
            {
                OnUpdateQuestInSave(quest);
            }
        }
    }

    /// <summary>
    /// True when the goal counts this kind of progress: same category, and one of its ids
    /// matches (a goal without ids takes any).
    /// </summary>
    static bool GoalMatches(QuestGoalData goal, int goalCategory, int goalData)
    {
        if (goal == null || gtHelpers.Hash(goal.goalCategory) != goalCategory)
        {
            return false;
        }

        if (goal.hashData.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < goal.hashData.Count; ++i)
        {
            if (gtHelpers.Hash(goal.hashData[i]) == goalData)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The quest's first goal that is not complete; null when all are.
    /// </summary>
    public ActiveGoal FindNextActiveGoal(ActiveQuest quest)
    {
        if (quest == null)
        {
            return null;
        }

        for (int i = 0; i < quest.activeGoals.Count; ++i)
        {
            if (quest.activeGoals[i].currentStatus != GoalStatus.Complete)
            {
                return quest.activeGoals[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Seconds until a timed quest fails: its fail time is a moment (absoluteTime) or a span from
    /// the quest's start. 0 for an untimed quest or one whose time is up.
    /// </summary>
    public uint GetQuestTimeRemaining(ActiveQuest quest)
    {
        if (quest == null || quest.linkedQuest == null || quest.linkedQuest.failTime == 0)
        {
            return 0;
        }

        long end = quest.linkedQuest.absoluteTime ? (long)quest.linkedQuest.failTime : (long)quest.startTime + quest.linkedQuest.failTime;
        long remaining = end - gtTime.SecondsSince1970();
        return remaining > 0 ? (uint)remaining : 0;
    }

    #endregion
}
