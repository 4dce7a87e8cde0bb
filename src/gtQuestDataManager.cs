using System;
using System.Collections.Generic;
using pellaNo;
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
        if (OnSaveStartup != null)
        {
            OnSaveStartup();
        }
    }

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
        activeQuests = quests ?? new List<ActiveQuest>();
    }

    /// <summary>
    /// Starts the quest called questName; extraData stays with the running quest (and its save).
    /// </summary>
    public void StartQuest(string questName, string extraData)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Hands out the rewards of a completed quest and ends it.
    /// </summary>
    public void CollectQuest(string questIdentifier)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Completes every goal of the oldest running quest (debug command "completegoal").
    /// </summary>
    public void DEBUG_CompleteOldestQuest()
    {
        throw new NotImplementedException();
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
