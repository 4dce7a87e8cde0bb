/*
 * Displays one quest in a quest list: its name with an optional fail countdown, goal rows and
 * reward rows drawn from two object pools, a combined progress bar, and a call-now button for
 * quests that wait on a delayed or random project. SetQuestItem builds the row and records which
 * waiting mode applies. Update applies a deferred selection and refreshes the countdown.
 * HandleButtonClicked notifies the list through its callback, then either triggers the delayed
 * call or forces a random project check before going back from the screen.
 */
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using UnityEngine;

public class QuestItemUI : MonoBehaviour
{
    #region Members
    private ActiveQuest                 activeQuest;
    /// <summary>
    /// Delayed project matched in SetQuestItem; it is not cleared between calls, and the three
    /// properties below read through it.
    /// </summary>
    private QuestManager.DelayedProject projectData;
    private gtObjectPooler              goalObjectPool;
    private gtObjectPooler              rewardObjectPool;
    private bool                        isSelected;
    private bool                        isTimed;
    /// <summary>
    /// Set when this quest is already the manager's current quest; the selection is applied in the
    /// next Update rather than during SetQuestItem.
    /// </summary>
    private bool                        toBeSelected;

    private QuestItemDelegate           onSelectCallback;

    private QuestManager                questManager;
    private bool                        isDelayProjQuest;
    private bool                        isWaitForRandomQuest;
    #endregion Members

    #region UI Elements
    public gtUIText QuestName;
    public gtImage ProgressBarFill;
    public GameObject GoalsContainer;
    public GoalItemUI GoalItemUIPrefab;
    public RewardUIItem RewardItemPrefab;
    public GameObject RewardsContainer;
    public gtUIText ProgressText;

    public gtButton CallNowButton;

    #endregion UI Elements

    #region MonoBehaviour methods

    private bool seenOnce { get { return projectData.shownAtLeastOnce; } }
    private uint nextCallTime { get { return projectData.nextCallTime; } }
    private string projId { get { return projectData.delayedProjectId; } }
    /// <summary>
    /// Awake builds both pools and caches the quest manager; SetQuestItem relies on the pools
    /// existing.
    /// </summary>
    public void Awake()
    {
        goalObjectPool = new gtObjectPooler(1, GoalItemUIPrefab.gameObject, true, true, false);
        rewardObjectPool = new gtObjectPooler(1, RewardItemPrefab.gameObject, true, true, false);
        questManager = GameManager.Instance.GetGtComponent<QuestManager>();
        if (CallNowButton != null)
        {
            CallNowButton.gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        if (toBeSelected)
        {
            toBeSelected = false;
            SetSelected(true);
        }

        if (isTimed)
        {
            uint timeRemaining = 0;

            // With absoluteTime set, failTime is a timestamp; otherwise it is an offset from the
            // quest's start time.
            if (activeQuest.linkedQuest.absoluteTime)
            {
                timeRemaining = (uint)activeQuest.linkedQuest.failTime - gtTime.SecondsSince1970();
            }
            else
            {
                timeRemaining = activeQuest.startTime + (uint)activeQuest.linkedQuest.failTime - gtTime.SecondsSince1970();
            }

            // The unsigned subtraction wraps once the time has passed, and reading it as int turns
            // the wrap into a negative value. For example, fail time 100 and now 105 wrap to
            // 4294967291, which reads as -5 and is clamped to 0.
            if ((int)timeRemaining < 0)
            {
                timeRemaining = 0;
            }
            QuestName.SetText(GameManager.Instance.GetGtComponent<VariableTable>().FillInString(activeQuest.linkedQuest.questName) + " ( " + gtHelpers.SecondsAsClockString(timeRemaining) + " )");
        }
    }

    public void SetQuestItem(ActiveQuest quest)
    {
        activeQuest = quest;
        if (object.ReferenceEquals(GameManager.Instance.GetGtComponent<QuestManager>().CurrentQuest, quest))
        {
            toBeSelected = true;
        }

        // turn off all goal icons
        for (int i = 0; i < GoalsContainer.transform.childCount; i++)
        {
            GoalsContainer.transform.GetChild(i).gameObject.SetActive(false);
        }

        // turn off all rewards icons
        for (int i = 0; i < RewardsContainer.transform.childCount; i++)
        {
            RewardsContainer.transform.GetChild(i).gameObject.SetActive(false);
        }
        
        // update values

        QuestName.SetText(GameManager.Instance.GetGtComponent<VariableTable>().FillInString(activeQuest.linkedQuest.questName));
        int numCompleteGoals = 0;
        int totalNumGoals = 0;
        int totalCurrent = 0;
        // Only a positive fail time turns on the countdown in Update.
        isTimed = activeQuest.linkedQuest.failTime > 0;
        for (int i = 0; i < activeQuest.activeGoals.Count; i++)
        {
            GameObject itemObj = this.goalObjectPool.GetPooledObject();
            GoalItemUI goalItem = itemObj.GetComponent<GoalItemUI>();
            goalItem.SetGoalItem(activeQuest.activeGoals[i]);
            itemObj.SetActive(true);
            itemObj.transform.SetParent(GoalsContainer.transform);
            itemObj.transform.localScale = Vector3.one;
            // Progress totals every goal's count against its required times. For example, goals at
            // 1/3 and 2/2 give 3/5, a fill of 0.6.
            totalCurrent += activeQuest.activeGoals[i].progressCount;
            totalNumGoals += activeQuest.activeGoals[i].linkedGoal.timesToComplete;
            if (activeQuest.activeGoals[i].currentStatus == GoalStatus.Complete)
            {
                numCompleteGoals += 1;
            }
            else if (activeQuest.activeGoals[i].linkedGoal.goalCategory == "delayed_project")
            {
                // This branch looks up the project only while the quest's last goal is still
                // incomplete. The project is matched by the goal's first hash data entry.
                if (activeQuest.activeGoals[activeQuest.activeGoals.Count - 1].currentStatus == GoalStatus.Incomplete)
                {
                    List<QuestManager.DelayedProject> projList = GameManager.Instance.GetGtComponent<QuestManager>().DelayedProjects;
                    for (int j = 0; j < projList.Count; j++)
                    {
                        if (projList[j].delayedProjectId == activeQuest.activeGoals[i].linkedGoal.hashData[0])
                        {
                            projectData = projList[j];
                            break;
                        }
                    }
                    // A matched project with a pending call time shows the call-now button; one
                    // with a zero call time is still tracked but hides the button.
                    if (projectData != null && nextCallTime > 0)
                    {
                        isDelayProjQuest = true;
                        CallNowButton.gameObject.SetActive(true);
                    }
                    else if (projectData != null)
                    {
                        isDelayProjQuest = true;
                        CallNowButton.gameObject.SetActive(false);
                    }
                }
            }
            else if (activeQuest.activeGoals[i].linkedGoal.goalName == "waiting_for_new_random_project")
            {
                isWaitForRandomQuest = true;
                CallNowButton.gameObject.SetActive(true);
            }
        }
        ProgressBarFill.fillAmount = (float)totalCurrent / (float)totalNumGoals;
        ProgressText.SetText(totalCurrent.ToString() + "/" + totalNumGoals.ToString());

        List<QuestRewardData> rewards = activeQuest.linkedQuest.successOutcome.outcomeRewards;
        for (int i = 0; i < rewards.Count; i++)
        {
            GameObject itemObj = this.rewardObjectPool.GetPooledObject();
            RewardUIItem rewardItemUi = itemObj.GetComponent<RewardUIItem>();
            if (rewardItemUi != null)
            {
                rewardItemUi.SetRewardIcon(rewards[i].rewardId, false);
                rewardItemUi.RewardText = string.Format("+{0}", rewards[i].rewardAmount);
            }
            itemObj.SetActive(true);
            itemObj.transform.SetParent(RewardsContainer.transform);
            itemObj.transform.localScale = Vector3.one;
        }
    }

    public void SetSelected(bool selected)
    {
        isSelected = selected;
        // Requires an Animator on the same object; the "IsSelected" bool drives the selected look.
        GetComponent<Animator>().SetBool("IsSelected", selected);

        if (isSelected)
        {
            // Selecting makes this quest current and refreshes scene entrances so they reflect the
            // new quest.
            QuestManager.Instance.CurrentQuest = activeQuest;
            GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
        }
    }

    public void SetOnSelectCallback(QuestItemDelegate callback)
    {
        onSelectCallback = callback;
    }

    public void HandleButtonClicked()
    {
        // The callback runs first, whether or not one of the waiting modes applies.
        if (onSelectCallback != null)
            onSelectCallback(this);

        QuestScreenUI activeScreen = gtUIManager.Instance.CurrentUIScreen as QuestScreenUI;

        // The delayed-project branch takes priority over the random-project branch when both flags
        // are set.
        if (isDelayProjQuest)
        {
            uint callDelay = nextCallTime - gtTime.SecondsSince1970();

            if (callDelay > 0)
            {
                GameManager.Instance.GetGtComponent<QuestManager>().TriggerProjectDelayCallNow(projId);
                activeScreen.OnBackButton();
            }
        }
        else if(isWaitForRandomQuest)
        {
            // check is forced because randomly offering the project might happen too slow or something - needs the player to get moving and do something - rather than wait for a random project
            GameManager.Instance.GetGtComponent<ProjectManager>().CheckForRandomProject(true, true);
            activeScreen.OnBackButton();
        }

    }

    #endregion MonoBehaviour methods

    #region Delegates
    /// <summary>
    /// Signature of the callback that receives the clicked item.
    /// </summary>
    public delegate void QuestItemDelegate(QuestItemUI item);
    #endregion Delegates
}
