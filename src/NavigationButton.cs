using System.Collections.Generic;
using UnityEngine;
using pellaNo.GameSystems;
using pellaNo.Objects;

/// <summary>
/// The game's navigation button: a map button on a marker of the location. A tap opens the list of
/// its entrances (a page at a time, with a "more"/"back" row when they don't fit), each an
/// EntranceUIObject whose tap travels; an entrance to an NPC's home is listed once per contact who
/// lives there. It keeps its entrances' locks up to date and knows whether it is the way toward
/// the player's next goal.
/// </summary>
public class NavigationButton : gtNavigationButton
{
    [SerializeField] EntranceUIObject entrancePrefab = null;
    [SerializeField] EntranceMoreOption moreOptionPrefab = null;
    /// <summary>Where the list of entrances is shown.</summary>
    [SerializeField] RectTransform optionsList = null;
    [SerializeField] int maxOptionsShown = 4;

    readonly List<EntranceUIObject> shownOptions = new List<EntranceUIObject>();
    EntranceMoreOption shownMoreOption;
    int shownStartIndex = -1;
    bool registered;

    /// <summary>Whether this button leads toward the location of the player's next goal.</summary>
    public bool ClosestNode { get; private set; }

    /// <summary>Whether the list of entrances is open.</summary>
    public bool IsShowingOptions { get { return shownStartIndex >= 0; } }

    protected override void Start()
    {
        base.Start();

        if (targetLocationNames != null && targetLocationNames.Count > 0)
        {
            GameManager.Instance.GetGtComponent<SceneManager>().RegisterWithSceneManager(this);
            registered = true;
        }
    }

    void OnDestroy()
    {
        if (registered && GameManager.Instance != null)
        {
            SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
            if (sceneManager != null)
            {
                sceneManager.UnregisterWithSceneManager(this);
            }
        }
    }

    /// <summary>
    /// Rechecks each entrance's lock (its level, its unlock variable, unless the debug switch
    /// disables locks), the button's look, whether it leads toward the next goal, and the list if
    /// it is open.
    /// </summary>
    public override void RefreshNavButton()
    {
        if (targetLocationNames == null)
        {
            return;
        }

        VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        int level = GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel;
        for (int i = 0; i < targetLocationNames.Count; i++)
        {
            gtEntranceData entrance = targetLocationNames[i];
            entrance.isNotVarLocked = string.IsNullOrEmpty(entrance.unlockVariable) || varTable.GetValue(entrance.unlockVariable) == 1;
            entrance.isLocked = !GameManager.Instance.disableLocks && (!entrance.isNotVarLocked || level < entrance.minLevel);
        }

        string closestLocation = GameManager.Instance.GetGtComponent<SceneManager>().GetNameOfClosestLocationToGoal();
        ClosestNode = !string.IsNullOrEmpty(closestLocation) && targetLocationNames.Exists(entrance => entrance.targetLocation == closestLocation);

        base.RefreshNavButton();

        if (IsShowingOptions)
        {
            ShowOptions(shownStartIndex);
        }
    }

    /// <summary>
    /// Opens the list of entrances, or closes it when it is open. A locked button does nothing.
    /// </summary>
    public override void OnNavButtonClicked()
    {
        if (locked && !hasActiveProject)
        {
            base.OnNavButtonClicked();
            return;
        }

        if (IsShowingOptions)
        {
            CloseOptions();
        }
        else
        {
            ShowOptions(0);
        }
    }

    /// <summary>
    /// Shows the page of entrances that starts at startIndex.
    /// </summary>
    public void ShowOptions(int startIndex)
    {
        ClearOptions();

        List<EntranceUIObject> options = new List<EntranceUIObject>();
        HomeManager homeManager = GameManager.Instance.GetGtComponent<HomeManager>();
        for (int i = 0; i < targetLocationNames.Count; i++)
        {
            gtEntranceData entrance = targetLocationNames[i];
            if (!entrance.isAvailable)
            {
                continue;
            }

            if (homeManager.SceneIsNPCHome(entrance.targetLocation))
            {
                foreach (NPC npc in GameManager.Instance.GetGtComponent<NPCManager>().Contacts)
                {
                    if (npc.HomeLocationId == entrance.targetLocation)
                    {
                        EntranceUIObject homeOption = CreateOption(entrance);
                        homeOption.name = entrance.locationId + "_" + npc.UniqueId;
                        homeOption.Init(npc);
                        options.Add(homeOption);
                    }
                }
            }
            else
            {
                options.Add(CreateOption(entrance));
            }
        }

        startIndex = System.Math.Max(0, System.Math.Min(startIndex, options.Count - 1));
        for (int i = 0; i < options.Count; i++)
        {
            if (i >= startIndex && i < startIndex + maxOptionsShown)
            {
                shownOptions.Add(options[i]);
            }
            else
            {
                Destroy(options[i].gameObject);
            }
        }

        if (options.Count > maxOptionsShown)
        {
            shownMoreOption = Instantiate(moreOptionPrefab);
            shownMoreOption.transform.SetParent(optionsList, false);
            shownMoreOption.Setup(startIndex, startIndex + maxOptionsShown < options.Count, startIndex > 0,
                index => ShowOptions(index + maxOptionsShown), index => ShowOptions(index - maxOptionsShown));
        }

        shownStartIndex = startIndex;
    }

    /// <summary>
    /// Closes the list of entrances.
    /// </summary>
    public void CloseOptions()
    {
        ClearOptions();
        shownStartIndex = -1;
    }

    EntranceUIObject CreateOption(gtEntranceData entrance)
    {
        EntranceUIObject option = Instantiate(entrancePrefab);
        option.name = entrance.locationId;
        option.transform.SetParent(optionsList, false);
        option.Init(entrance);
        return option;
    }

    void ClearOptions()
    {
        for (int i = 0; i < shownOptions.Count; i++)
        {
            if (shownOptions[i] != null)
            {
                shownOptions[i].FadeOut();
            }
        }
        shownOptions.Clear();

        if (shownMoreOption != null)
        {
            Destroy(shownMoreOption.gameObject);
            shownMoreOption = null;
        }
    }
}
