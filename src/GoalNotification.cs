using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;

public class GoalNotification : MonoBehaviour
{
  private ActiveQuest questItem;
  public ActiveQuest Quest
  {
    get { return questItem; }
    private set { questItem = value; }
  }

  private ActiveGoal goalItem;
  public ActiveGoal Goal
  {
    get { return goalItem; }
    private set { goalItem = value; }
  }

  private bool isWaitForRandomQuest;
  private bool isWaitForDelayed;
  private string delayedId = string.Empty;
  private bool isTimed;
  private bool isGoalComplete;
  private bool isAnimPlaying;
  private bool isClosing;

  private bool isDelayProjQuest = false;
  private QuestManager.DelayedProject projectData = null;

  public gtUIText goalText;           // The goal text display.
  public Animator fanfareAnimator;          // The animator for the goal complete fanfare.
  public gtUIText timerText;          // The timer display for timed goals.
  public gtButton textNowButton;      // The Text Now button for delayed project quests.

  // Time until the new project text arrives on perry.
  private uint TimeDiff
  {
    // Counts down to the project's next call time. It is 0 when there is no project or the time
    // has passed. An unsigned subtraction is only done when nextCallTime is later than now, so it
    // cannot wrap.
    get
    {
      if (projectData != null)
      {
        uint now = gtTime.SecondsSince1970();
        if (projectData.nextCallTime > now)
        {
          return projectData.nextCallTime - now;
        }
      }

      return 0;
    }
  }

  //=========================================================================
  //=========================================================================
  public bool Initialize(ActiveQuest quest, ActiveGoal goal, bool isGoalComplete = false)
  {
    if (quest == null || goal == null)
    {
      return false;
    }

    Quest = quest;
    Goal = goal;
    this.isGoalComplete = isGoalComplete;

    // If this is a delayed project goal get the data.
    if (goal.linkedGoal.goalName == "waiting_for_delayed_project")
    {
      // Project data is only looked up while the quest's first goal is current.
      if (Quest.activeGoals[0].currentStatus == GoalStatus.Current)
      {
        List<QuestManager.DelayedProject> delayedProjects = GameManager.Instance.GetGtComponent<QuestManager>().DelayedProjects;
        for (int i = 0; i < delayedProjects.Count; ++i)
        {
          // Matches the exact id or an id ending in the project id, so a prefixed hash entry still
          // finds its project.
          if (delayedProjects[i].delayedProjectId == goal.linkedGoal.hashData[0] || goal.linkedGoal.hashData[0].EndsWith(delayedProjects[i].delayedProjectId))
          {
            projectData = delayedProjects[i];
            break;
          }
        }

        // The Text Now button only shows while there is time left to skip.
        if (projectData != null && TimeDiff > 0)
        {
          isDelayProjQuest = true;
          textNowButton.gameObject.SetActive(true);
        }
        else if (projectData != null)
        {
          isDelayProjQuest = true;
          textNowButton.gameObject.SetActive(false);
        }
      }
    }
    else if (goal.linkedGoal.goalName == "waiting_for_new_random_project")
    {
      textNowButton.gameObject.SetActive(true);
    }


    UpdateCurrentGoalDisplay(Goal);

    return true;
  }

  //=========================================================================
  // Removes this notification from the notification tray.
  //=========================================================================
  public void CloseNotification()
  {
    isClosing = true;

    // The tag must match the one the notification was added with, or RemoveItems finds nothing.
    string trayTag = (isGoalComplete) ? "goal_complete" : "goal";
    GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems(trayTag, (GameObject goalNotif) =>
    {
      return goalNotif == gameObject;
    });
  }

  //=========================================================================
  // On Click function for the text now button on the new random quest
  // notification and the text now button on the delayed quest.
  //=========================================================================
  public void TextNowClicked()
  {
    // While a delay is still running, the project call is triggered now. Otherwise a
    // random-project check is forced.
    if (TimeDiff > 0)
    {
      GameManager.Instance.GetGtComponent<QuestManager>().TriggerProjectDelayCallNow(projectData.delayedProjectId);
      CloseNotification();
    }
    else
    {
      GameManager.Instance.GetGtComponent<ProjectManager>().CheckForRandomProject(true, true);
    }
  }

  //=========================================================================
  // If the entry is clicked and it is a location based goal, bring up the map
  // and point at the goal location.
  //=========================================================================
  public void OnClicked()
  {
    if (!string.IsNullOrEmpty(Goal.linkedGoal.goalLocation))
    {
      SceneCamera sceneCam = Camera.main.GetComponent<SceneCamera>();
      SceneManager manager = GameManager.Instance.GetGtComponent<SceneManager>();
      if (sceneCam != null && manager != null)
      {
        // Find the correct nav button
        foreach (NavigationButton button in manager.NavigationButtonsInScene)
        {
          // The camera pans to the first button flagged as the closest node. Only X moves, and the
          // camera keeps its height and depth.
          if (button.ClosestNode == true)
          {
            sceneCam.PanCameraTo(new Vector3(button.transform.position.x, sceneCam.transform.position.y, sceneCam.transform.position.z), 0.5f, null);
            return;
          }
        }
      }
    }
    else if (Goal.linkedGoal.goalName == "waiting_for_delayed_project" ||
             Goal.linkedGoal.goalName == "waiting_for_new_random_project")
    {
      GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Quest");
    }
  }

  //=========================================================================
  // Update function for watching the fanfare animation and updating the
  // displayed timers.
  //=========================================================================
  public void Update()
  {
    UpdateGoalCompleteAnimation();

    if (isWaitForRandomQuest && goalText != null)  		// Figure out the wait time until the next random project
    {
		Player player = gtGameManager.Instance.GetGtComponent<Player>();
		if (player != null)
		{
			// The wait is recomputed every frame. When it reaches 0, updates stop and a fixed 0s
			// message stays.
			if (player.NextOfferTime > gtTime.SecondsSince1970())
			{
				goalText.SetText("Wait " + gtHelpers.SecondsAsDurationString((player.NextOfferTime - gtTime.SecondsSince1970())) + " for Perry's text");
			}
			else
			{
				isWaitForRandomQuest = false;
				goalText.SetText("Wait 0s for Perry's text");
			}
    	}
  	}
    else if (isWaitForDelayed && goalText != null && timerText != null)
    {
      string displayText = "Wait for text from Perry ";

      uint nextCallTime = 0;

      QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
      if (questManager != null)
	    {
		    var delayedProjects = questManager.DelayedProjects;
		    if (delayedProjects != null)
		    {
			    for (int i = 0; i < delayedProjects.Count; ++i)
			    {
				    if (delayedProjects[i] != null && delayedId == delayedProjects[i].delayedProjectId)
				    {
					    nextCallTime = delayedProjects[i].nextCallTime;
					    break;
				    }
			    }

			    // When the project is gone or its time is up, nextCallTime stays 0 and the timer
			    // switches to "available soon" for good.
			    if (nextCallTime > gtTime.SecondsSince1970())
			    {
				    timerText.text = gtHelpers.SecondsAsDurationString(nextCallTime - gtTime.SecondsSince1970());
			    }
			    else
			    {
				    isWaitForDelayed = false;
				    timerText.text = "(available soon)";
			    }

			    goalText.SetText(displayText);
		    }
      }
    }
    else if (isTimed && goalText != null && timerText != null && Goal != null && Goal.linkedGoal != null)
    {
	    VariableTable variableTable = GameManager.Instance.GetGtComponent<VariableTable>();
	    QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();

	    if (variableTable != null && questManager != null && questManager.Data != null)
      {
		    string displayText = variableTable.FillInString(Goal.linkedGoal.goalName);
	      if (Goal.linkedGoal.timesToComplete > 1)
	      {
		      displayText += string.Format(" ({0}/{1})", Goal.progressCount, Goal.linkedGoal.timesToComplete);
	      }

	      uint timeRemaining = questManager.Data.GetQuestTimeRemaining(Quest);
	      // GetQuestTimeRemaining returns 0 or MaxValue when there is no running timer. Either
	      // ends timed mode, and the last clock text stays.
	      if (timeRemaining != 0 && timeRemaining != uint.MaxValue)
		    {
			    timerText.text = gtHelpers.SecondsAsClockString(timeRemaining);      
		    }
		    else
		    {
			    isTimed = false;
		    }

		    goalText.SetText(displayText);
	    }
    }


    // Check on the delayed proj buttons if there are no longer any things to wait on bring up the other text now button.
    if (isDelayProjQuest && TimeDiff <= 0 && textNowButton != null && textNowButton.gameObject.activeSelf)
    {
      textNowButton.gameObject.SetActive(false);
    }
  }

  //=========================================================================
  // Check if the fanfare animation is over, if so close the notification.
  //=========================================================================
  private void UpdateGoalCompleteAnimation()
  {
    // The fanfare only runs for completed goals, and stops once closing begins, so
    // CloseNotification is not called twice.
    if (!isGoalComplete || isClosing || fanfareAnimator == null) return;

    string animName = "fanfare";

    // Check the current state of the animator.
    AnimatorStateInfo animationState = fanfareAnimator.GetCurrentAnimatorStateInfo(0);
    if (!isAnimPlaying)
    {
      // Play the animation if it has not started yet.
      fanfareAnimator.Play(animName);

      // Check that it actually started.
      if (animationState.shortNameHash == Animator.StringToHash(animName))
      {
        isAnimPlaying = true;
      }
    }
    // Accounts for animation that hasn't hit the states yet.
    else if (animationState.shortNameHash != Animator.StringToHash(animName))
    {
      // The other animation has ended, close the notification.
      CloseNotification();
    }
  }

  //=========================================================================
  // Handles display of the random delay and delayed project goals.
  //=========================================================================
  private void UpdateCurrentGoalDisplay(ActiveGoal goal)
  {
    VariableTable variableTable = GameManager.Instance.GetGtComponent<VariableTable>();

    if (goal != null && goal.linkedGoal != null)
    {
      if (goal.linkedGoal.goalName == "waiting_for_new_random_project")
      {
        isWaitForRandomQuest = true;
      }
      else if (goal.linkedGoal.goalName == "waiting_for_delayed_project")
      {
        if (goal.currentStatus == GoalStatus.Complete)
        {//waiting for project goal
          goalText.SetText ("Wait for text from Perry");
        }	
        else if (goal.linkedGoal.hashData.Count < 2)
        {
          gtLogger.LogError("quests", "For some reason delayed quest goal was missing a second hashdata item for the projectname.");
          goalText.SetText(variableTable.FillInString(goal.linkedGoal.goalName));
        }
        else
        {
          isWaitForDelayed = true;
          delayedId = goal.linkedGoal.hashData[1];
        }
      }
      else
	  {
        isWaitForRandomQuest = false;  // might be set to true from the last update

        // Quest with a count down timer
        uint timeRemaining = GameManager.Instance.GetGtComponent<QuestManager>().Data.GetQuestTimeRemaining(Quest);
	      if (timeRemaining != 0 && timeRemaining != uint.MaxValue)
        {
          isTimed = true;
        }
        // A regular goal
        else
        {
          string displayText = variableTable.FillInString(goal.linkedGoal.goalName);
	        if(goal.linkedGoal.timesToComplete > 1)
	        {
		        displayText += string.Format(" ({0}/{1})", goal.progressCount, goal.linkedGoal.timesToComplete);
	        }

	        goalText.SetText(displayText);
        }
	  }
    }

    // Don't display the timer text for quests that don't need it.
    timerText.gameObject.SetActive(isTimed || isWaitForDelayed);
  }
}
