/*
 * Drives one option card of a task. Init binds the card to its owning TaskUIObject and a
 * gtTaskOption. It sets the text and type icon, tints the bar pink for date projects and sizes the
 * progress bar. RefreshCostUI totals the currency still needed and lays out the cash, energy and
 * star badges. ClickOption asks the task to progress and hands the bar animation to the owner,
 * whose callback later refreshes or removes this card. FadeOut and FadeIn tween every visible part
 * together, and FadeOut destroys the card when its tween ends.
 */
using UnityEngine;
using System;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.UI;

/// <summary>
/// Represents a task option displayed by the task UI.
/// </summary>
public class TaskOptionUIObject : MonoBehaviour 
{
    #region Public Members
    public gtUIText optionText;
    /// <summary>
    /// Cost badges are expected to hold their amount text at child index 1, which RefreshCostUI
    /// looks up.
    /// </summary>
    public RectTransform cashCost;
    public RectTransform starsCost;
    public RectTransform energyCost;
    public gtImage progressBar;

    [Header("Header")]
    public GameObject headerContainer;
    public gtUIText headerText;

	public gtImage TaskType;

    [Header("Colors")]
    public Sprite pinkBar1x;
    public Sprite pinkBar2x;
    #endregion

    #region Public Properties
    public gtTaskOption OptionData 
    { 
        get { return optionData; }
        set { optionData = value; }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Must run before ClickOption does anything, because initialized is set only at the end.
    /// </summary>
    public void Init(TaskUIObject task, gtTaskOption optionInfo, Sprite TaskTypeSprite)
    {
        taskObject = task;
        optionData = optionInfo;

        if (optionText)
        {
            optionText.SetText(optionInfo.Text);
        }
		if(TaskType != null)
		{
			TaskType.gameObject.SetActive(true);
			if(TaskTypeSprite != null)
			{
                TaskType.sprite = TaskTypeSprite;
                // On 2x screens the same sprite is also stored as the 2x variant, so both
                // resolutions show it.
                if(gtScreen.Use2xAssets())
                {
                    TaskType.sprite2x = TaskTypeSprite;
                }
				TaskType.SetNativeSize();
			}
		}
        // Reads optionData, so it has to follow the assignment above.
        RefreshCostUI();

        ProjectManager projectMan = GameManager.Instance.GetGtComponent<ProjectManager>();
        // Looks up the project that belongs to the current location's scene; none means the
        // default bar colour stays.
        ProjectManager.ProjectInstance projectInst = projectMan.GetProjectInstanceForScene(gtLocation.CurrentLocation.Data.UniqueId);
        //check if we need to change the color here
        if (projectInst != null)
        {
            if (projectInst.IsDate)
            {
                //pink colored bars
                progressBar.sprite = gtScreen.Use2xAssets() ? pinkBar2x : pinkBar1x;
            }
        }

        float totalWitdh = this.gameObject.GetComponent<RectTransform>().rect.width;
        // The bar width is the card width times the completed fraction. For example, a 300-wide
        // card with 2 of 5 clicks gives 0.4 and a 120-wide bar. Clamp01 keeps overshooting counts
        // at full width.
        float progress = Mathf.Clamp01((float)optionInfo.TotalClicks / (float)optionInfo.TotalClicksRequired);
        progressBar.GetComponent<RectTransform>().sizeDelta = new Vector2(totalWitdh * progress, progressBar.GetComponent<RectTransform>().sizeDelta.y);
        initialized = true;
    }

    /// <summary>
    /// Called when this task option is selected.
    /// </summary>
    public void ClickOption()
    {
        // Clicks are ignored before Init and while the owner's progress tween runs, so only one
        // animation plays at a time.
        if (initialized == false ||
            taskObject.IsProgressing)
            return;

        // The animation starts only when Progress returns true. Its callback,
        // OnProgressAnimFinish, receives this option's data.
        if (taskObject != null &&
            taskObject.Task.Progress(optionData))
        {
            //kick off animation
            taskObject.AnimateProgress(this, taskObject.OnProgressAnimFinish);
        }
    }

    public void FadeOut(float animationTime = 0)
    {
        // Only this tween carries the callback, so the card is destroyed once its own image has
        // faded. The other tweens share the same duration and easing.
        gtTweener.AddTween(GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(0).WithCallback(OnFinishClosing, null);
        gtTweener.AddTween(optionText, animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(0);
        gtTweener.AddTween(progressBar, animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(0);
        // Hidden badges are skipped. Their text fields are filled by RefreshCostUI, so it must
        // have run first.
        if (cashCost.gameObject.activeInHierarchy)
        {
          gtTweener.AddTween(cashCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(0);
          gtTweener.AddTween(cashCostText, animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(0);
        }
        if (energyCost.gameObject.activeInHierarchy)
        {
          gtTweener.AddTween(energyCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(0);
          gtTweener.AddTween(energyCostText, animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(0);
        }
        if (starsCost.gameObject.activeInHierarchy)
        {
          gtTweener.AddTween(starsCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(0);
          gtTweener.AddTween(starsCostText, animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(0);
        }
    }

    public void FadeIn(float animationTime = 0)
    {
        // Mirrors FadeOut with alpha 1 as the target and no destroy callback.
        gtTweener.AddTween(GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(1, 0);
        gtTweener.AddTween(optionText, animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(1, 0);
        gtTweener.AddTween(progressBar, animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(1, 0);
        if (cashCost.gameObject.activeInHierarchy)
        {
          gtTweener.AddTween(cashCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(1, 0);
          gtTweener.AddTween(cashCostText, animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(1, 0);
        }
        if (energyCost.gameObject.activeInHierarchy)
        {
          gtTweener.AddTween(energyCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(1, 0);
          gtTweener.AddTween(energyCostText, animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(1, 0);
        }
        if (starsCost.gameObject.activeInHierarchy)
        {
          gtTweener.AddTween(starsCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(1, 0);
          gtTweener.AddTween(starsCostText, animationTime, gtTweener.ProgressStyle.EaseInOut, false).TweenAlpha(1, 0);
        }
    }

    /// <summary>
    /// Totals each currency still owed. The sum is the per-click cost times the clicks left, plus
    /// the first-time costs if no click has happened yet. For example, cash 10 per click with 2 of
    /// 5 clicks done gives 30. With 0 clicks and a 25 first-time cost it gives 50 + 25 = 75. Names
    /// other than cash, gems and energy add nothing.
    /// </summary>
    public void RefreshCostUI()
    {
        int cashAmt = 0;
        int starAmt = 0;
        int energyAmt = 0;

        int optionClicksLeft = optionData.TotalClicksRequired - optionData.TotalClicks;

        //per click costs.
        for (int i = 0; i < optionData.PerClickCosts.Count; ++i)
        {
            TaskCurrency cost = optionData.PerClickCosts[i];

            switch (cost.Name)
            {
                case "cash":
                    cashAmt += cost.Amount * optionClicksLeft;
                    break;
                // The "gems" currency is shown in the stars badge.
                case "gems":
                    starAmt += cost.Amount * optionClicksLeft;
                    break;
                case "energy":
                    energyAmt += cost.Amount * optionClicksLeft;
                    break;             
            }
        }

        //if this is first time of clicking this option, add the first time costs too.
        if (optionData.TotalClicks == 0)
        {
            for (int j = 0; j < optionData.FirstTimeCosts.Count; ++j)
            {
                TaskCurrency cost = optionData.FirstTimeCosts[j];
                switch (cost.Name)
                {
                    case "cash":
                        cashAmt += cost.Amount;
                        break;
                    case "gems":
                        starAmt += cost.Amount;
                        break;
                    case "energy":
                        energyAmt += cost.Amount;
                        break;             
                }
            }
        }

        // Counts the badges already placed, which decides each badge's slot from the right.
        int visibleCount = 0;

        //Spacing between the buttons to look like its float around
        //They should only be visible if value is non-zero.
        if (cashAmt != 0 && cashCost)
        {
            cashCost.gameObject.SetActive(true);
            // The badge x position is (-width + gap) × slot + gap, with a gap of -10. A 60-wide
            // badge in slot 0 sits at -10, and in slot 1 at (-60 - 10) × 1 - 10 = -80. Badges are
            // placed in the order cash, energy, stars.
            cashCost.anchoredPosition = new Vector2((-cashCost.sizeDelta.x + costObjectGap)*visibleCount + costObjectGap, cashCost.anchoredPosition.y);            
            if (cashCost.childCount >= 2)
            {
                cashCostText = cashCost.GetChild(1).GetComponent<gtUIText>();
            }
            // The text is checked separately because a badge with fewer than two children keeps
            // any text found earlier.
            if (cashCostText)
            {
                cashCostText.SetText(cashAmt.ToString());
            }
            visibleCount++;
        }
        else if(cashCost)
        {
            cashCost.gameObject.SetActive(false);
        }

        //anchor point doesnt seem to work properly if active first. Bug in unity i guess.
        if (energyAmt != 0 && energyCost)
        {
            energyCost.gameObject.SetActive(true);
            energyCost.anchoredPosition = new Vector2((-energyCost.sizeDelta.x + costObjectGap)*visibleCount + costObjectGap, energyCost.anchoredPosition.y);
            if (energyCost.childCount >= 2)
            {
                energyCostText = energyCost.GetChild(1).GetComponent<gtUIText>();
            }
            if (energyCostText)
            {
                energyCostText.SetText(energyAmt.ToString());
            }
            visibleCount++;
        }
        else if(energyCost)
        {
            energyCost.gameObject.SetActive(false);
        }

        // Stars are placed last, so visibleCount is not incremented here.
        if (starAmt != 0 && starsCost)
        {
            starsCost.gameObject.SetActive(true);
            starsCost.anchoredPosition = new Vector2((-starsCost.sizeDelta.x + costObjectGap)*visibleCount + costObjectGap, starsCost.anchoredPosition.y);
            if (starsCost.childCount >= 2)
            {
                starsCostText = starsCost.GetChild(1).GetComponent<gtUIText>();
            }
            if (starsCostText)
            {
                starsCostText.SetText(starAmt.ToString());
            }
        }
        else if(starsCost)
        {
            starsCost.gameObject.SetActive(false);
        }

    }

    public void SetHeaderText(string text)
    {
        // A null or empty header hides the container but still passes the text on.
        headerContainer.SetActive(string.IsNullOrEmpty(text) == false);
        headerText.SetText(text);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Tween callback for FadeOut.
    /// </summary>
    private void OnFinishClosing(gtEvent e)
    {
        Destroy(this.gameObject);
    }

    #endregion

    #region Protected Variables
    /// <summary>
    /// Negative, so each badge shifts left by its width plus 10 and the first badge sits 10 in from
    /// the anchor.
    /// </summary>
    private static int costObjectGap = -10;

    private TaskUIObject taskObject;
    private gtTaskOption optionData;

    gtUIText cashCostText;
    gtUIText starsCostText;
    gtUIText energyCostText;

    bool initialized=false;
    #endregion
}
