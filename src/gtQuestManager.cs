using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;

/// <summary>
/// The framework's quest component: owns the quest engine (Data), starts the quests the variables
/// unlock when the player arrives somewhere, and makes the quests the game builds at run time for
/// its project offers.
/// </summary>
public class gtQuestManager : gtStaticComponent<gtQuestManager>
{
    /// <summary>The goal a declined-offer quest waits on, shown with the time to the next offer.</summary>
    const string WaitingForNewProjectGoal = "waiting_for_new_random_project";

    /// <summary>The trigger the next random-project offer raises.</summary>
    const string WaitingForNewProjectTrigger = "waitingForNewProject";

    const string DeclinedProjectQuestName = "New Project Offer";

    readonly gtQuestDataManager data = new gtQuestDataManager();

    /// <summary>
    /// The quest engine: definitions, running quests, goal progress and their events.
    /// </summary>
    public gtQuestDataManager Data
    {
        get { return data; }
    }

    /// <summary>
    /// The declined-offer quest is built before the saved quests are read, so a saved one finds
    /// its definition again.
    /// </summary>
    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();
        data.AddQuest(CreateDeclinedProjectQuestData());
    }

    /// <summary>
    /// Timed quests whose time is up fail.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();
        data.FailExpiredQuests();
    }

    /// <summary>
    /// Arriving at a location (not a UI screen) starts the quests the variables have unlocked
    /// there.
    /// </summary>
    public override void OnPostFadeIn(gtLocationData sceneData)
    {
        base.OnPostFadeIn(sceneData);
        if (sceneData != null && !sceneData.isUIScreen)
        {
            data.StartAvailableQuests(sceneData.UniqueId);
        }
    }

    /// <summary>
    /// Builds the quest that follows a random project offer the player accepted: one goal, to
    /// finish the project (in its first scene). Collecting it queues the next offer. The quest is
    /// named after the project, so building it again (after a load) gives the same quest.
    /// </summary>
    protected QuestData CreateQuestForRandomProject(gtProjectManager.gtProjectDefinition projectDefinition)
    {
        QuestData quest = new QuestData();
        quest.questName = projectDefinition.ProjectName;
        quest.hidePopup = true;

        QuestGoalData goal = new QuestGoalData();
        goal.goalName = string.Format("Finish {0}", projectDefinition.ProjectName);
        goal.localizedName = goal.goalName;
        goal.goalCategory = "project";
        goal.hashData.Add(projectDefinition.Name);
        if (projectDefinition.ProjectScenes.Count > 0)
        {
            goal.goalLocation = projectDefinition.ProjectScenes[0].SceneName;
        }
        quest.questGoals.Add(goal);

        QuestEventData queueNext = new QuestEventData();
        queueNext.eventType = "queue_random_project";
        quest.successOutcome.outcomeEvents.Add(queueNext);

        data.AddQuest(quest);
        return quest;
    }

    /// <summary>
    /// Starts the quest that follows a random project offer the player declined: it waits for the
    /// next offer.
    /// </summary>
    protected void CreateQuestForDeclinedProject()
    {
        data.StartQuest(DeclinedProjectQuestName, string.Empty);
    }

    static QuestData CreateDeclinedProjectQuestData()
    {
        QuestData quest = new QuestData();
        quest.questName = DeclinedProjectQuestName;
        quest.hidePopup = true;

        QuestGoalData goal = new QuestGoalData();
        goal.goalName = WaitingForNewProjectGoal;
        goal.localizedName = gtLocalizationManager.Instance != null ? gtLocalizationManager.Instance.GetLocalizedString(WaitingForNewProjectGoal) : WaitingForNewProjectGoal;
        goal.goalCategory = "trigger";
        goal.hashData.Add(WaitingForNewProjectTrigger);
        quest.questGoals.Add(goal);
        return quest;
    }
}
