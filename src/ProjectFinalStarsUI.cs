/*
 * Shows a final rating as a row of stars with optional circles behind them. SetProjectProgress
 * derives the number of stars from the project's progress, and SetFilledStars takes a count
 * directly. Both methods fill stars up to the count and clear the rest, showing circles only where
 * a circle exists at that index.
 */
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.UI;
using UnityEngine;

public class ProjectFinalStarsUI : MonoBehaviour
{
    #region Members
    public List<gtImage> stars = new List<gtImage>();
    public List<gtImage> starCircles = new List<gtImage>();
    #endregion Members

    public void SetProjectProgress(gtProjectManager.ProjectInstance projectInstance)
    {
        float progress;
        if (projectInstance.IsDate)
        {
            progress = (float)projectInstance.Progress / (float)projectInstance.DateData.TargetPerformance;
        }
        else
        {
            progress = (float)projectInstance.Progress / (float)projectInstance.ProjectRole.TargetPerformance;
        }

        // Progress is scaled onto the star count and truncated. For example, 5 stars at progress
        // 0.5 give 2.5 and then 2 full stars; the third is left empty, with no partial fill.
        float starLevel = (float)stars.Count * progress;
        int starLevelInt = (int)starLevel;
        for (int i = 0; i < starLevelInt; i++)
        {
            // The bound check covers progress above the target, where the truncated level can
            // exceed the number of stars.
            if (i < stars.Count)
            {
                stars[i].fillAmount = 1.0f;
                // A rating of two stars or fewer tints the filled stars with a separate colour;
                // higher ratings keep the existing colour.
                if (starLevelInt <= 2)
                {
                    stars[i].Colour = gtHelpers.Colour_FromHexString("ff0000ff");
                }
            }

            if (starCircles.Count > i)
            {
                starCircles[i].gameObject.SetActive(true);
            }
        }
        int emptyStarLevel = (stars.Count - starLevelInt);
        if (emptyStarLevel > 0)
        {
            for (int i = starLevelInt; i < stars.Count; i++)
            {
                stars[i].fillAmount = 0.0f;
                if (starCircles.Count > i)
                {
                    starCircles[i].gameObject.SetActive(false);
                }
            }
        }

    }
    public void SetFilledStars(int numStars)
    {
        for (int i = 0; i < numStars; i++)
        {
            if (i < stars.Count)
            {
                stars[i].fillAmount = 1.0f;
            }

            if (starCircles.Count > i)
            {
                starCircles[i].gameObject.SetActive(true);
            }
        }
        // Stars from numStars onward are emptied and their circles hidden; a numStars larger than
        // the list skips this loop.
        for (int i = numStars; i < stars.Count; i++)
        {
            stars[i].fillAmount = 0.0f;
            if (starCircles.Count > i)
            {
                starCircles[i].gameObject.SetActive(false);
            }
        }
    }
}
