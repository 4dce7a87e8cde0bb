/*
 * Shows one quest goal as a line of text plus a complete or incomplete marker. Two special goal
 * names switch the row into countdown modes instead of showing fixed text. SetGoalItem picks the
 * mode and sets flags, and Update then rewrites the text every frame while a flag is set. In the
 * random-project mode the time comes from the player's next offer time. In the delayed-project
 * mode it comes from the quest manager's delayed project whose id was stored from the goal's hash
 * data.
 */
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;
using UnityEngine;

public class GoalItemUI : MonoBehaviour
{
    #region Members
    /// <summary>
    /// Id of the delayed project to look up in Update; it is filled from the goal's second hash
    /// data entry.
    /// </summary>
    private string        delayedId = string.Empty;
    private bool          isWaitForRandomQuest;
    private bool          isWaitForDelayed;
    #endregion Members

    #region UI Elements
    public gtImage CompleteImage;
    public gtImage IncompleteImage;
    public gtUIText GoalName;
    #endregion UI Elements

    public void SetGoalItem(ActiveGoal activeGoal)
    {
        if (activeGoal.linkedGoal.goalName == "waiting_for_new_random_project")
        {
            isWaitForRandomQuest = true;
        }
        else if (activeGoal.linkedGoal.goalName == "waiting_for_delayed_project")
        {
            // A finished delayed goal gets fixed text and no countdown flag.
            if (activeGoal.currentStatus == GoalStatus.Complete)
            {
                GoalName.SetText("Wait for text from Perry");
            }
            else if (activeGoal.linkedGoal.hashData.Count < 2)
            {
                // With fewer than two hash data entries there is no project id to track, so the
                // row logs an error and falls back to the plain filled-in goal name.
                gtLogger.LogError("quests", "For some reason delayed quest goal was missing a second hashdata item for the projectname.");
                GoalName.SetText(GameManager.Instance.GetGtComponent<VariableTable>().FillInString(activeGoal.linkedGoal.goalName));
            }
            else
            {
                isWaitForDelayed = true;
                delayedId = activeGoal.linkedGoal.hashData[1];
            }
        }
        else
        {
            GoalName.SetText(GameManager.Instance.GetGtComponent<VariableTable>().FillInString(activeGoal.linkedGoal.goalName));
        }

        // Statuses other than Complete and Incomplete leave both markers as they are.
        switch (activeGoal.currentStatus)
        {
            case GoalStatus.Complete:
                CompleteImage.gameObject.SetActive(true);
                IncompleteImage.gameObject.SetActive(false);
                break;
            case GoalStatus.Incomplete:
                CompleteImage.gameObject.SetActive(false);
                IncompleteImage.gameObject.SetActive(true);
                break;
        }
    }

    public void Update()
    {
        // Update does nothing until the text element exists, and each branch checks it again
        // through Unity's object truth test.
        if (GoalName != null)
        {
            if (isWaitForRandomQuest && GoalName)
            {
                Player player = gtGameManager.Instance.GetGtComponent<Player>();

                // While the offer time is still ahead the text shows the remaining duration. Once
                // it has passed, the flag is cleared so the final text is written only once.
                if (player != null && player.NextOfferTime > gtTime.SecondsSince1970())
                {
                    GoalName.SetText("Perry will text you in " + gtHelpers.SecondsAsDurationString(player.NextOfferTime - gtTime.SecondsSince1970()));
                }
                else// call back has happened, so time to accept quest
                {
                    isWaitForRandomQuest = false; // unset bool so don't have to check
                    GoalName.SetText("Wait 0s for your manager to call back");
                }
            }
            else if (isWaitForDelayed && GoalName)
            {
                string goalText = "Wait for text from Perry ";
                uint callTime = 0;
                QuestManager QM = GameManager.Instance.GetGtComponent<QuestManager>();
                if (QM != null)
                {
                    var projList = QM.DelayedProjects;
                    // Finds the delayed project with the stored id; if none matches, callTime
                    // stays 0 and the else branch below shows "(available soon)".
                    for (int i = 0; i < projList.Count; i++)
                    {
                        if (delayedId == projList[i].delayedProjectId)
                        {
                            callTime = projList[i].nextCallTime;
                            break;
                        }
                    }
                }
                if (callTime > gtTime.SecondsSince1970())
                {
                    goalText += "(" + gtHelpers.SecondsAsDurationString(callTime - gtTime.SecondsSince1970()) + ")";
                }
                else
                {
                    // Clearing the flag stops any later lookups, so the "(available soon)" text
                    // stays in place.
                    isWaitForDelayed = false; // unset bool so don't have to check
                    goalText += "(available soon)";
                }

                GoalName.SetText(goalText);
            }
        }
    }
}
