/*
 * Shows a running project or date as a countdown clock, a shortened title, a type icon, and stars
 * or hearts that fill with progress. Initialize stores the instance and chooses between the star
 * and heart sets by pointing activeIcons and activeCircles at the matching lists. Update then
 * calls Refresh every frame to recompute the time left and the fill. Initialize must run before
 * the first Update, because Refresh reads the stored instance.
 */
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;
using UnityEngine;

public class ProjectProgressUI : MonoBehaviour
{
    #region Members
    private gtProjectManager.ProjectInstance projectInstance;

    [SerializeField]
    private gtUIText locationText;
    [SerializeField]
    private gtImage projectIcon;
    [SerializeField]
    private GameObject starsContainer;
    [SerializeField]
    private GameObject heartsContainer;
    
    private string projectName = string.Empty;

    /// <summary>
    /// These point at either the star or the heart lists and are not copies, so fills change the
    /// serialized images directly.
    /// </summary>
    private List<gtImage> activeIcons = new List<gtImage>();
    private List<gtImage> activeCircles = new List<gtImage>();

    [SerializeField]
    private List<gtImage> stars = new List<gtImage>();
    [SerializeField]
    private List<gtImage> starCircles = new List<gtImage>();
    [SerializeField]
    private List<gtImage> hearts = new List<gtImage>();
    [SerializeField]
    private List<gtImage> heartCircles = new List<gtImage>();

    #endregion Members

    /// <summary>
    /// Empties whichever set activeIcons points at. Before Initialize, that is the empty default
    /// list, so nothing changes.
    /// </summary>
    void Start()
    {
        for (int i = 0; i < activeIcons.Count; i++)
        {
            activeIcons[i].fillAmount = 0.0f;
            if (activeCircles.Count > i)
            {
                activeCircles[i].gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        Refresh();
    }

    public void Initialize(gtProjectManager.ProjectInstance projectInstance)
    {
        this.projectInstance = projectInstance;
        if (projectInstance.IsDate)
        {
            projectName = "On a date with " + GameManager.Instance.GetGtComponent<NPCManager>().GetNPCName(projectInstance.DateNpcId);
            starsContainer.SetActive(false);
            heartsContainer.SetActive(true);
            activeIcons = hearts;
            activeCircles = heartCircles;
        }
        else
        {
            projectName = projectInstance.ProjectTitle;
            starsContainer.SetActive(true);
            heartsContainer.SetActive(false);
            activeIcons = stars;
            activeCircles = starCircles;
        }

        // Titles longer than 13 characters are cut and given "...". For example, a 20-character
        // name becomes 16 characters.
        if (projectName.Length > 13)
        {
            projectName = projectName.Remove(13) + "...";
        }

        if (projectIcon)
        {
            ProjectManager.TypeIconDefinition def = null;
            ProjectManager PM = GameManager.Instance.GetGtComponent<ProjectManager>();
            def = PM.GetTypeIcon(projectInstance.ProjectDefinition);
            if (def != null)
            {
                // In 2x mode the small 2x sprite is also stored as sprite2x; otherwise only the 1x
                // sprite is assigned.
                if (gtScreen.Use2xAssets())
                {
                    projectIcon.sprite = def.Sprite2xSmall;
                    projectIcon.sprite2x = def.Sprite2xSmall;
                }
                else
                {
                    projectIcon.sprite = def.Sprite1xSmall;
                }
                projectIcon.SetNativeSize();
            }
        }

        Refresh();
    }
    private void Refresh()
    {
        int secondsInTransit;
        if (projectInstance.IsDate)
        {
            // Remaining time is start plus duration minus now. It is clamped to 0 below so the
            // clock never shows a negative value.
            secondsInTransit = (int)projectInstance.StartTime + projectInstance.DateData.Duration - (int)gtTime.SecondsSince1970();
        }
        else
        {
            secondsInTransit = (int)projectInstance.StartTime + projectInstance.ProjectRole.TimeSeconds - (int)gtTime.SecondsSince1970();
        }
        secondsInTransit = secondsInTransit < 0 ? 0 : secondsInTransit;
        string clockString = gtHelpers.SecondsAsClockString((uint)secondsInTransit);
        locationText.SetText(string.Format("{0} {1}", clockString, projectName));

        float progress;
        if (projectInstance.IsDate)
        {
            progress = (float)projectInstance.Progress / (float)projectInstance.DateData.TargetPerformance;
        }
        else
        {
            progress = (float)projectInstance.Progress / (float)projectInstance.ProjectRole.TargetPerformance;
        }

        // Full icons are filled up to the truncated level, and the next icon takes the fraction.
        // For example, 5 hearts at progress 0.5 give 2.5: two full hearts and the third at 0.5.
        // Icons are only filled here, never emptied.
        float starLevel = (float)activeIcons.Count * progress;
        int starLevelInt = (int)starLevel;
        for (int i = 0; i < starLevelInt; i++)
        {
            activeIcons[i].fillAmount = 1.0f;
            activeCircles[i].gameObject.SetActive(true);
        }
        if (starLevelInt < activeIcons.Count)
        {
            activeIcons[starLevelInt].fillAmount = starLevel - starLevelInt;
        }

    }
}
