/*
 * Drives the goals button on the bottom bar. Its main callout shows a count of active quests, and
 * a separate achievements callout follows the UI manager's "Quest" callout flag. Once the button
 * is unlocked, Update checks both every frame: active quests show the counted callout, a raised
 * "Quest" flag shows the achievements callout instead, and otherwise the main callout hides.
 * Pressing the button clears that flag, hides the achievements callout and opens the Quest screen.
 */
using System.Collections.Generic;
using pellaNo;
using pellaNo.UI;
using pellaNo.Manager;
using UnityEngine;

public class GoalsButton : BottomHUDButton
{   
    private UIManager uiManager;
    [SerializeField]
    private gtUIText calloutText;

    [SerializeField]
    private GameObject achievementsCallout;

    [SerializeField]
    private int calloutFontSize1To9 = 30;
    [SerializeField]
    private int calloutFontSize10Plus = 25;

    /// <see cref="MonoBehaviour"/>
    protected void Start()
    {
        //Add UIManager OpenScreen as a callback for ButtonPress
        this.OnButtonPressed = this.OpenGoalsScreen;

        // Until this is set, Update skips all callout handling and a press only logs an error.
        uiManager = GameManager.Instance.GetGtComponent<UIManager>();        
    }

    /// <see cref="MonoBehaviour"/>
    protected override void Update()
    {
        // Base Update handles unlocking first, and the callout check below runs in the same frame.
        base.Update();

        // Handle callout
        if (!this.isLocked && uiManager != null)
        {
            // IsCalloutVisible returns false whenever the "Quest" flag is raised, so that flag
            // takes priority over the quest count.
            if (this.IsCalloutVisible())
            {
                this.ShowCallout();
            }
            else if (uiManager != null && uiManager.IsCalloutVisible("Quest"))
            {
                // The achievements callout replaces the counted one. Once shown here, it is turned
                // off again in OpenGoalsScreen.
                this.ShowRealCallout();
                this.HideCallout();
            }
            else
            {
                this.HideCallout();
            }
        }
    }

    /// <summary>
    /// Open the achievements screen.
    /// </summary>
    private void OpenGoalsScreen()
    {
        if (uiManager != null)
        {
            // The flag is cleared before the screen opens, so Update stops showing the
            // achievements callout.
            if (uiManager.IsCalloutVisible("Quest"))
            {
                if (achievementsCallout != null)
                {
                    achievementsCallout.SetActive(false);
                }
                else
                {
                    gtLogger.LogError("debug", "achievementsCallout is null on the GoalsButton on the BottomHUD. Please attach it in the inspector.");
                }

                uiManager.EnableCalloutVisibility("Quest", false);
            }

            uiManager.OpenScreen("Quest");
        }
        else
        {
            gtLogger.LogError("debug", "The uiManager was null when we tried to open the goals screen (GoalsButton.OpenGoalsScreen).");
        }
    }

    protected override void SetLockedState(bool isLocked)
    {
        base.SetLockedState(isLocked);
    }

    /// <summary>
    /// Override to grab data for count and play tweens in the callout.
    /// </summary>
    public override void ShowCallout()
    {
        if (!this.callout)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        if (this.calloutText)
        {
            QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();

            if (questManager != null && questManager.Data != null)
            {
                List<ActiveQuest> questsToShow = questManager.Data.GetActiveQuests();
                int numQuestsToComplete = questsToShow.Count;

                // The font is reset to the smaller-count size on each call and shrunk only for
                // counts above 9, which show as "+". For example, 12 quests shows "+" and 4 shows
                // "4".
                this.calloutText.fontSize = calloutFontSize1To9;
                string questCalloutText = string.Empty;

                if (numQuestsToComplete > 9)
                {
                    questCalloutText = "+";
                    this.calloutText.fontSize = calloutFontSize10Plus;
                }
                else
                {
                    questCalloutText = numQuestsToComplete.ToString();
                }
                
                this.calloutText.text = questCalloutText;
            }
        }
        // Like the other overrides, this saves no visibility flag and keeps the callout hidden
        // while locked.
        if (!this.callout.activeSelf && !isLocked)
        {
            this.callout.SetActive(true);
        }
    }

    /// <summary>
    /// Show the real callout and not the one we simulate when the screen we're on has a callout.
    /// </summary>
    private void ShowRealCallout()
    {
        if (this.achievementsCallout == null)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        if (!this.achievementsCallout.activeSelf && !isLocked)
        {
            this.achievementsCallout.SetActive(true);
        }
    }

    /// <see cref="BottomHUDButton"/>
    public override void HideCallout()
    {
        if (!this.callout)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        if (this.callout.activeSelf)
        {
            this.callout.SetActive(false);
        }
    }

    /// <summary>
    /// Hide the achievements callout.
    /// </summary>
    private void HideRealCallout()
    {
        if (this.achievementsCallout == null)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        if (this.achievementsCallout.activeSelf)
        {
            this.achievementsCallout.SetActive(false);
        }
    }

    /// <see cref="BottomHUDButton"/>
    public override bool IsCalloutVisible()
    {
        // A raised "Quest" flag or an unset uiManager makes this false whatever the quests are.
        // Otherwise it is true with at least one active quest.
        if (uiManager != null && !uiManager.IsCalloutVisible("Quest"))
        {
            QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();

            if (questManager != null && questManager.Data != null)
            {
                List<ActiveQuest> questsToShow = questManager.Data.GetActiveQuests();

                return questsToShow.Count > 0;
            }
        }
        return false;
    }
}
