/*
 * Adds air-travel handoff, a per-scene navigation button registry, breadth-first pathing over
 * location adjacency and persistence of the last non-UI location to the base scene manager.
 * PrepForAirTravel stores the destination and costs and blocks touches, and FinishedAirTravel
 * charges the costs, starts the transition and clears that state. After each scene change,
 * ResetPathing and BuildPathingTree recompute distance and parent on the location data outward
 * from the current location. GetNameOfClosestLocationToGoal follows those parents toward the next
 * quest goal and caches its answer until a refresh or scene change. On load the saved location id
 * becomes defaultSceneName, and OnSaveTriggered registers the save with the save manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Manager;

public class SceneManager : gtSceneManager
{
    const int currentSaveVersion = 1;
    const string SaveDataId = "SceneManager";
    const string LocationSaveId = "LocationId";

    SaveFile saveData = null;

    /// <summary>
    /// Null until OnPostLoadInit in play mode, nulled when a transition begins and recreated after
    /// the change, so buttons registering during a transition are rejected.
    /// </summary>
    List<NavigationButton> navigationButtonsInScene = null;
    public List<NavigationButton> NavigationButtonsInScene { get { return navigationButtonsInScene; } }

    bool isAirTravelScene = false;
    public bool IsAirTravelScene { get { return isAirTravelScene; } }

    gtLocationData airTravelDest = null;
    /// <summary>
    /// Reads airTravelDest without a check, so it may only be read between PrepForAirTravel and
    /// FinishedAirTravel.
    /// </summary>
    public string AirTravelDestination{ get { return airTravelDest.UserFacingSceneName; } }

    gtEntranceData airTravelData = null;

    public string AirTravelOrigin { get; private set; }

    /// <summary>
    /// An empty string means not yet computed; empty results are not cached, so they are recomputed
    /// on each call.
    /// </summary>
    string cachedMapLocation = string.Empty;

    public void PrepForAirTravel(gtLocationData dest, gtEntranceData data, string originName)
    {
        isAirTravelScene = true;
        airTravelDest = dest;
        airTravelData = data;
        AirTravelOrigin = originName;
        // Touches stay blocked until FinishedAirTravel turns them back on.
        gtUIManager.AllowTouches = false;
    }

    public void FinishedAirTravel()
    {
        gtUIManager.AllowTouches = true;

        // Costs are charged only when a destination is set; without one, nothing is charged and
        // the default scene is loaded.
        if (airTravelDest != null)
        {
            if (airTravelData != null)
            {
                // Each cost is spent only when positive; cash and gems spending is logged as a
                // currency sink, while energy spending is not.
                if (airTravelData.softCost > 0)
                {
                    GameManager.Instance.SpendCost("cash", airTravelData.softCost);
                    GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(airTravelData.softCost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.SC_SINK, airTravelData.locationId, "Travel");
                }

                if (airTravelData.hardCost > 0)
                {
                    GameManager.Instance.SpendCost("gems", airTravelData.hardCost);
                    GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(airTravelData.hardCost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, airTravelData.locationId, "Travel");
                }

                if (airTravelData.engeryCost > 0)
                {
                    GameManager.Instance.SpendCost("energy", airTravelData.engeryCost);
                }
            }

            StartSceneTransition(airTravelDest);
        }
        else
        {
            StartSceneTransition(this.GetDefaultScene());
        }
            

        // Cleared after the transition has started, so the transition still sees the air-travel
        // flag.
        isAirTravelScene = false;
        airTravelDest = null;
        airTravelData = null;
    }

    public void RegisterWithSceneManager(NavigationButton navBtn)
    {
        if (navigationButtonsInScene != null)
        {
            navigationButtonsInScene.Add(navBtn);
        }
        else
        {
            // The button is not stored, so later refreshes skip it.
            gtLogger.LogError( "SceneManager", "Navigation button tried to register too early!" );
        }

    }

    public void UnregisterWithSceneManager(NavigationButton navBtn)
    {
        if (navigationButtonsInScene != null)
        {
            navigationButtonsInScene.Remove(navBtn);
        }
    }

    public override void RefreshAllEntrancesInScene()
    {
        if (navigationButtonsInScene != null)
        {
            // Cleared before the buttons refresh, so any goal lookup during the refresh recomputes
            // instead of reusing a stale answer.
            cachedMapLocation = string.Empty;

            for( int i = 0; i < navigationButtonsInScene.Count; ++i )
            {
                navigationButtonsInScene[i].RefreshNavButton();
            }
        }
    }

    /// <summary>
    /// Returns the id of the location one step from the current location toward the next active
    /// goal, using the parents set by BuildPathingTree, or empty when no move applies.
    /// </summary>
    public string GetNameOfClosestLocationToGoal()
    {
        if (!string.IsNullOrEmpty(cachedMapLocation))
        {
            return cachedMapLocation;
        }

        QuestManager questMan = GameManager.Instance.GetGtComponent<QuestManager>();
        ActiveQuest currentQuest = questMan.CurrentQuest;

        gtLocationData currentLocation = gtLocation.CurrentLocation.Data;
        // Working and audition locations never show a direction.
        if(currentLocation.UniqueId.Contains("_working") || currentLocation.UniqueId.Contains("_audition"))
        {
            return string.Empty;
        }

        if (currentQuest != null)
        {
            ActiveGoal nextGoal = questMan.Data.FindNextActiveGoal(currentQuest);
            if( nextGoal != null)
            {
                gtLocationData nextLocation = GetLocationDataFromLocationId(nextGoal.linkedGoal.goalLocation);
                if (nextLocation != null)
                {
                    if (nextLocation.UniqueId == currentLocation.UniqueId)
                    {
                        return string.Empty;
                    }

                    // A goal location adjacent to the current one is returned directly.
                    if (nextLocation.parent == currentLocation.UniqueId)
                    {
                        cachedMapLocation = nextLocation.UniqueId;
                        return nextLocation.UniqueId;
                    }

                    // Climbs the parent chain from the goal back toward the current location. With
                    // tree A to B to C, current A and goal C, the climb stops at B because B's
                    // parent is A, and B is returned.
                    while (!string.IsNullOrEmpty(nextLocation.parent) && nextLocation.parent != currentLocation.UniqueId)
                    {
                        nextLocation = (gtLocationData)GetLocationDataFromLocationId(nextLocation.parent);
                    }

                    // The climb ended on a location with no parent, so no neighbour of the current
                    // location leads to the goal; the current location's parent is used when it
                    // has one, otherwise the result is empty.
                    if (nextLocation.parent == null)
                    {
                        //Go back to parent if you can't reach it any other way

                        if(!string.IsNullOrEmpty(currentLocation.parent))
                        {
                            cachedMapLocation = currentLocation.parent;
                            return currentLocation.parent;
                        }
                    }
                    else
                    {
                        cachedMapLocation = nextLocation.UniqueId;
                        return nextLocation.UniqueId;
                    }
                }
            }
        }

        return string.Empty;
    }

    public void ResetPathing()
    {
        // Null or UI-screen locations have no pathing.
        if (gtLocation.CurrentLocation.Data == null || gtLocation.CurrentLocation.Data.isUIScreen)
        {
            return;
        }

        Queue sceneTree = new Queue();

        gtLocationData currentLocation = gtLocation.CurrentLocation.Data;
        // The same walk BuildPathingTree takes, but it marks each reachable location with
        // int.MaxValue and no parent, skipping ones already marked so the walk ends. Locations not
        // reachable keep their old values.
        currentLocation.parent = null;
        currentLocation.distance = 0;
        sceneTree.Enqueue(currentLocation);

        while (sceneTree.Count > 0)
        {
            gtLocationData currLoc = sceneTree.Dequeue() as gtLocationData;

            for (int i = 0; i < currLoc.Adjacent.Count; ++i )
            {
                gtLocationData adjLocation = GetLocationDataFromLocationId(currLoc.Adjacent[i]);

                if (adjLocation != null && adjLocation.distance != int.MaxValue)
                {
                    adjLocation.distance = int.MaxValue;
                    adjLocation.parent = null;
                    sceneTree.Enqueue(adjLocation);
                }
            }
        }
    }

    /// <summary>
    /// Standard breadth-first search from the current location: each reachable location gets its
    /// hop count as distance and the id of its neighbour one hop closer as parent. It relies on
    /// ResetPathing having set int.MaxValue, which marks a location as unvisited.
    /// </summary>
    public void BuildPathingTree()
    {
        if (gtLocation.CurrentLocation.Data == null || gtLocation.CurrentLocation.Data.isUIScreen)
        {
            return;
        }

        Queue sceneTree = new Queue();

        gtLocationData currentLocation = gtLocation.CurrentLocation.Data;
        currentLocation.parent = null;
        currentLocation.distance = 0;
        sceneTree.Enqueue(currentLocation);

        while (sceneTree.Count > 0)
        {
            gtLocationData currLoc = sceneTree.Dequeue() as gtLocationData;

            for (int i = 0; i < currLoc.Adjacent.Count; ++i )
            {
                gtLocationData adjLocation = GetLocationDataFromLocationId(currLoc.Adjacent[i]);

                if (adjLocation != null && adjLocation.distance == int.MaxValue)
                {
                    // With current A adjacent to B and B adjacent to C, B gets distance 1 and
                    // parent A, and C gets distance 2 and parent B.
                    adjLocation.distance = currLoc.distance + 1;

                    adjLocation.parent = currLoc.UniqueId;
                    sceneTree.Enqueue(adjLocation);
                }
            }
        }
    }

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        // Outside play mode no save is read or created and the button list stays null.
        if (Application.isPlaying)
        {

            SaveGameManager saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();

            System.Collections.Generic.Dictionary<string, object> loadedData = saveGameManager.GetSaveData(SaveDataId) as System.Collections.Generic.Dictionary<string, object>;
            if (loadedData != null && loadedData.ContainsKey("META"))
            {
                SaveMetaData loadedSaveMetaData = new SaveMetaData((System.Collections.Generic.Dictionary<string, object>)loadedData["META"]);
                // Only version 1 data sets the default scene; other versions keep the existing
                // defaultSceneName.
                if (loadedSaveMetaData.Version == 1)
                {
                    if(loadedData.ContainsKey(LocationSaveId))
                    {
                        this.defaultSceneName = (string)loadedData[LocationSaveId];
                    }
                    else
                    {
                        gtLogger.LogError("SceneManager", "Scene manager save file missing the location id item.");
                    }
                }
            }

            //
            // Create a new save (overwriting old data)
            //
            saveData = new SaveFile(new SaveMetaData(SaveDataId, currentSaveVersion));
            saveData.AddToSave(LocationSaveId, this.defaultSceneName);

            navigationButtonsInScene = new List<NavigationButton>();

            // Subscribed once here; OnSaveTriggered then runs on every highest-level save.
            saveGameManager.OnGameSaveHighestTriggered += OnSaveTriggered;
        }


    }

    public override void OnPostFadeIn(gtLocationData sceneData)
    {
        base.OnPostFadeIn(sceneData);

        QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
        if (questManager != null)
        {
            // Chats open automatically only after the new scene has faded in.
            questManager.AutoOpenChats();
        }
    }

    protected override void BeginSceneTransition(gtLocationData sceneData, string transitionText = "")
    {
        if (gtLocation.CurrentLocation != null && gtLocation.CurrentLocation.Data != null)
        {
            gtLocationData loc = gtLocation.CurrentLocation.Data;

            // Leaving a location with a task category lets the task manager end that category
            // before the scene changes.
            if (loc != null && !string.IsNullOrEmpty(loc.taskCatagory))
            {
                TaskManager taskManager = GameManager.Instance.GetGtComponent<TaskManager>();

                if (taskManager.ShouldEndSceneCategory(loc.UniqueId, loc.taskCatagory))
                {
                    taskManager.EndCategory(loc.UniqueId, loc.taskCatagory);
                }
            }

            // Nulled only when a current location exists; registrations are rejected until
            // PostSceneChange creates a new list.
            navigationButtonsInScene = null;
        }

        // Owned items are queried on every transition except to the player-select scene, and only
        // when both instances exist.
        if (CustomAndroidUtils.Instance != null
           && !sceneData.SceneName.Equals(GetPlayerSelectScene().SceneName)
            && AIAP_Wrapper.Instance != null)
        {
            gtLogger.Log("QPN", "Starting a scene other than Player Select: " + sceneData.SceneName);
            AIAP_Wrapper.Instance.QueryOwnedItems();
        }
        else
        {
            gtLogger.Log("QPN", "Starting the Player Select scene");
        }

        base.BeginSceneTransition(sceneData, transitionText);
    }

    protected override void PostSceneChange(gtLocationData sceneData)
    {
        if( sceneData != null && sceneData.isUIScreen == false)
        {
            // Only non-UI scenes are recorded, so the next launch returns to the last real
            // location.
            saveData.UpdateInSave(LocationSaveId, sceneData.UniqueId);
            gtSingleton<gtChatDataManager>.Instance.ClearActiveChats();
        }

        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        // Without an icon cache, unused assets are unloaded instead.
        if (iconCache != null)
        {
            iconCache.ClearCache();
        }
        else
        {
            Resources.UnloadUnusedAssets();
        }

        base.PostSceneChange(sceneData);

        // Pathing is rebuilt after the base change, and reset must run before building, which
        // treats int.MaxValue as unvisited.
        this.ResetPathing();
        this.BuildPathingTree();
        cachedMapLocation = string.Empty;

        //Nice resets.
        navigationButtonsInScene = new List<NavigationButton>();
        
        //Show an ad.
        if(!sceneData.isUIScreen)
        {
            // Saving is switched on and an ad shown only when arriving in a non-UI scene.
            GameManager.Instance.GetGtComponent<SaveGameManager>().ToggleSaving(true);
            GameManager.Instance.GetGtComponent<AdManager>().ShowMoPubAd();
        }
    }

    public override void OnPreSceneChange(gtLocationData sceneData)
    {
        base.OnPreSceneChange(sceneData);
        if(!sceneData.isUIScreen)
        {
            //Load Ad.
            GameManager.Instance.GetGtComponent<AdManager>().FetchMoPubAd("scene");
        }
    }

    bool OnSaveTriggered(string bucket)
	{
		// No contents are updated here, since PostSceneChange already writes the location id into
		// the save.
		if (saveData != null)
		{
			bool wasDirty = saveData.Dirty;

			bool wasFinalized = saveData.DoFinalize();
			if (wasFinalized)
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
				return true;
			}
		}

		gtLogger.LogWarning("SceneManager", "Failed to finalize save data!");

		return false;
	}
}
