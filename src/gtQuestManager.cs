using System;
using pellaNo.Manager;
using pellaNo.Objects;

/// <summary>
/// The framework's quest component: owns the quest engine (Data) and makes the quests the game
/// builds at run time for its project offers.
/// </summary>
public class gtQuestManager : gtStaticComponent<gtQuestManager>
{
    readonly gtQuestDataManager data = new gtQuestDataManager();

    /// <summary>
    /// The quest engine: definitions, running quests, goal progress and their events.
    /// </summary>
    public gtQuestDataManager Data
    {
        get { return data; }
    }

    /// <summary>
    /// Builds the quest that follows a random project offer the player accepted.
    /// </summary>
    protected QuestData CreateQuestForRandomProject(gtProjectManager.gtProjectDefinition projectDefinition)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Builds the quest that follows a random project offer the player declined.
    /// </summary>
    protected void CreateQuestForDeclinedProject()
    {
        throw new NotImplementedException();
    }
}
