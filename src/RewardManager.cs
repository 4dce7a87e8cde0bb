/*
 * Applies triggered rewards to game state according to their type string, decides how many
 * on-screen reward objects the base class spawns for each request, and saves pending rewards
 * across sessions. OnTriggered maps a type and value onto player energy, project progress, NPC
 * relationship points, promo progress, giftbox unlocks or a generic player counter. GenerateReward
 * splits or batches each request before handing it to the base implementation. OnPostLoadInit
 * builds a fresh save when none is stored and subscribes to save events, and OnPostSceneChange
 * loads a stored save once. OnSaveTriggered snapshots the displayed and delayed rewards into the
 * save file and registers it with the save manager.
 */
using UnityEngine;
using pellaNo.Rendering;
using pellaNo.Objects;
using pellaNo.Manager;

public class RewardManager : gtRewardManager
{
    /// <summary>
    /// Prefab instantiated once per spawned promoEvent object; GenerateReward swaps its icon for
    /// the active promo's event currency icon.
    /// </summary>
    public RewardObject eventRewardObject;
    public TextHalo textHaloPrefab;

    /// <summary>
    /// Written into every new or reloaded save's metadata; LoadSavedData reads per-reward extra
    /// data only from version 2 upward.
    /// </summary>
    const int currentSaveVersion = 2; //1 is pre-versioning

    /// <summary>
    /// Key used to fetch this manager's stored data, to name its save metadata and to tag its save
    /// warnings.
    /// </summary>
    const string fileName = "RewardManager";
    /// <summary>
    /// UpdateSaveData writes these keys and LoadSavedData reads them back, so the two sets must
    /// stay identical; a stored entry missing a required key throws during load.
    /// </summary>
    const string displayedRewardsKey = "displayedRewards";
    const string delayedRewardsKey = "delayedRewards";
    const string rewardTypeKey = "rewardType";
    const string rewardValueKey = "rewardValue";
    const string rewardExtraDataKey = "rewardExtraData";
    const string spawnPosXKey = "spawnPositionX";
    const string spawnPosYKey = "spawnPositionY";
    const string spawnNameKey = "spawnName";
    const string spawnAmountKey = "spawnAmount";

    /// <summary>
    /// Cached in OnPostLoadInit; OnPostSceneChange reads it without a check, so it needs
    /// OnPostLoadInit to have run first.
    /// </summary>
    SaveGameManager saveGameManager = null;
    /// <summary>
    /// Null until SetupSaveData or LoadSavedData runs; while null, saves are skipped with a
    /// warning, and OnPostSceneChange uses it as the marker that loading already happened.
    /// </summary>
    SaveFile saveData = null;

    public void OnTriggered (string rewardType, int value, string extraData)
    {
        // Fetched for every type, though only the energy and default cases use it; in those cases
        // a missing player just logs an error and the reward is lost.
        Player player = GameManager.Instance.GetGtComponent<Player>();

        switch (rewardType)
        {
            case "energy":
                {
                    if (player != null)
                    {
                        player.Data.GainEnergy(value, false);
                    }
                    else
                    {
                        gtLogger.LogError("game", "Player instance not found! Can't apply energy rewards of non-existant player." );
                    }
                }
                break;
            // Differs from the "energy" case only in the true flag passed to GainEnergy.
            case "energy_max":
                {
                    if (player != null)
                    {
                        player.Data.GainEnergy(value, true);
                    }
                    else
                    {
                        gtLogger.LogError("game", "Player instance not found! Can't apply energy rewards of non-existant player." );
                    }
                }
                break;
            case "project":
                {
                    // Progress is applied before the active project is read, and the costar gets
                    // the same value as relationship points, so a value of 3 advances the project
                    // by 3 and adds 3 points.
                    gtProjectManager.Instance.ProgressActiveProject(value);

                    gtProjectManager.ProjectInstance activeProject = GameManager.Instance.GetGtComponent<ProjectManager>().CurrentActiveProject;
                    // Only projects with a costar award relationship points; a missing NPC is skipped.
                    if (activeProject != null && !string.IsNullOrEmpty( activeProject.CostarNpcId ) )
                    {
                        NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(activeProject.CostarNpcId);
                        if (npc != null)
                        {
                            npc.IncrementRelationshipPoints(value);
                        }
                    }
                }
                break;
            case "date":
                {
                    // Same as "project", except the relationship points go to the project's date
                    // NPC.
                    gtProjectManager.Instance.ProgressActiveProject(value);

                    gtProjectManager.ProjectInstance activeProject = GameManager.Instance.GetGtComponent<ProjectManager>().CurrentActiveProject;
                    if (activeProject != null)
                    {
                        // Unlike the "project" case, DateNpcId is not checked for empty before the
                        // lookup; a missing NPC is skipped.
                        NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(activeProject.DateNpcId);
                        if (npc != null)
                        {
                            npc.IncrementRelationshipPoints(value);
                        }
                    }
                }
                break;

            case "promoEvent":
                {
                    PromoManager promoMan = GameManager.Instance.GetGtComponent<PromoManager>();
                    // Without a PromoManager the promo reward is dropped silently.
                    if(promoMan)
                    {
                        promoMan.RewardActiveEventPromoProgress(value);
                    }
                }
                break;

            case "npcdate":
            case "npcprof":
                {
                    // This is primarily used for Promo rewards. We could revisit how we award these if they get extended
                    // but I don't expect that to be necessary
                    gtProjectManager.ProjectInstance activeProject = GameManager.Instance.GetGtComponent<ProjectManager>().CurrentActiveProject;
                    if (activeProject != null)
                    {
                        NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(activeProject.DateNpcId);
                        if (npc != null)
                        {
                            npc.IncrementRelationshipPoints(value);
                        }
                    }
                }
                break;

            case "giftbox":
                {
                    // The value is ignored; each trigger unlocks exactly one giftbox named by
                    // extraData, and an empty name does nothing.
                    if (!string.IsNullOrEmpty(extraData))
                    {
                        GachaManager gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
                        if (gachaManager != null)
                        {
                            gachaManager.UnlockGiftbox(extraData, 1);
                        }
                    }
                }
                break;

            default:
                {
                    // It is either a cost type or error - That covers everything else
                    if (player != null)
                    {
                        // Any other type string is used as a counter key on the player data, so
                        // "gems" with value 5 adds 5 to the player's "gems" value.
                        player.Data.IncrementValue(rewardType,value);
                    }
                    else
                    {
                        gtLogger.LogError( "game", "Player instance not found! Can't increment costs of non-existant player." );
                    }
                }
                break;
        }
    }

    public override void OnPostLoadInit()
    {
        // The base initialization runs before the save manager is fetched.
        base.OnPostLoadInit();

        saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();

        System.Collections.Generic.Dictionary<string, object> loadedData = saveGameManager.GetSaveData(fileName) as System.Collections.Generic.Dictionary<string, object>;
        // When data is already stored, saveData stays null until OnPostSceneChange loads it, so a
        // save triggered before then is skipped with a warning.
        if (loadedData == null)
        {
            SetupSaveData();
        }

        // Subscribed whether or not stored data was found, so OnSaveTriggered runs for every
        // highest-level save.
        saveGameManager.OnGameSaveHighestTriggered += OnSaveTriggered;
    }

    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        base.OnPostSceneChange(sceneData);

        System.Collections.Generic.Dictionary<string, object> loadedData = saveGameManager.GetSaveData(fileName) as System.Collections.Generic.Dictionary<string, object>;
        // The saveData null check makes this load run at most once, since saveData is set here
        // whether or not the loaded data has META.
        if (loadedData != null && saveData == null)
        {
            if (!LoadSavedData(loadedData))
            {
                // Builds an empty save in place of stored data that has no META entry, so the
                // stored rewards are discarded.
                SetupSaveData();
            }
        }
    }

    /// <summary>
    /// Gems or droplets requests of at least this count spawn one object carrying the whole amount:
    /// 19 gems give 19 objects worth 1 each, while 20 gives one object worth 20.
    /// </summary>
    const int largeBatchThreshold = 20;

    // Generates rewards in the simplest way possible to not break anything calling it now
    public override void GenerateReward(
        Vector2 position,
        int rewardType,
        int amount,
        string extraData = "",
        bool cleanup = true)
    {
        // Only zero returns early; a negative amount spawns nothing through the per-unit loops but
        // reaches the base unchanged for other types.
        if (amount == 0)
        {
            //because we're not batching anymore, it was getting lost anyway.
            gtLogger.LogWarning("managers", "Generating a reward with an amount of 0! Returning.");
            return;
        }

        // Reward types arrive as hashes, so each branch compares against the hash of its type
        // string.
        if (rewardType == gtHelpers.Hash("promoEvent"))
        {
            // At the base class's on-screen limit, the first displayed reward is triggered once to
            // make room, even when several objects are about to launch.
            if (displayedRewards.Count >= maximumRewardsOnScreen)
            {
                displayedRewards[0].Trigger();
            }
            int numberOfRewardsToLaunch = amount;

            int amountPerReward = 1;
            // Same split as largeBatchThreshold, written as a literal: an amount of 5 launches
            // five objects worth 1 each, and 25 launches one object worth 25.
            if (numberOfRewardsToLaunch >= 20)
            {
                amountPerReward = numberOfRewardsToLaunch;
                numberOfRewardsToLaunch = 1;
            }

            for (int i = 0; i < numberOfRewardsToLaunch; ++i)
            {
                RewardObject newRewardObject = ((RewardObject)Instantiate(eventRewardObject)).GetComponent<RewardObject>();

                //grab the icon.
                PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
                if(promoManager)
                {
                    Promo CurPromo = promoManager.GetActiveEventPromo();
                    if( CurPromo != null )
                    {
                        if (!string.IsNullOrEmpty(CurPromo.EventCurrencyIcon))
                        {
                            CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
                            Sprite icon = null;
                            string iconName = CurPromo.EventCurrencyIcon;

                            // With 2x assets on, the "_2x" icon is tried first and the plain name
                            // is the fallback.
                            if( gtScreen.Use2xAssets() )
                            {
                                icon = iconCache.GetIconFromCache(iconName+"_2x");
                            }
                            if( icon == null )
                            {
                                icon = iconCache.GetIconFromCache(iconName);
                            }

                            newRewardObject.iconImage.sprite = icon;
                            // Both sprite slots get the same icon, since at most one variant was
                            // found.
                            newRewardObject.iconImage.sprite2x = icon;
                            newRewardObject.iconImage.SetNativeSize();
                        }
                    }
                }
                // The type is passed as the string "promoEvent" and extraData is always empty for
                // promo objects.
                SetUpRewardObject( newRewardObject, position, amountPerReward, "promoEvent", string.Empty );
            }
        }
        else if (rewardType == gtHelpers.Hash("project") || rewardType == gtHelpers.Hash("date") || rewardType == gtHelpers.Hash("giftbox"))
        {
            // This is backwards dumb and stupid, but we actually want to call repeatedly for these rewards.
            for (int i = 0; i < amount; ++i)
            {
                base.GenerateReward(position, rewardType, 1, extraData, cleanup);
            }
        }
        else if(rewardType == gtHelpers.Hash("gems") || rewardType == gtHelpers.Hash("droplets"))
        {
            if (amount >= largeBatchThreshold)
            {
                // Gems and droplets always drop extraData, whether batched or split.
                base.GenerateReward(position, rewardType, amount, string.Empty, cleanup);
            }
            else
            {
                for (int i = 0; i < amount; i++)
                {
                    base.GenerateReward(position, rewardType, 1, string.Empty, cleanup);
                }
            }
        }
        else
        {
            // Every other type spawns through one base call with the full amount and no extraData.
            base.GenerateReward(position, rewardType, amount, string.Empty, cleanup);
        }
    }

    protected override void OnRewardTriggered(gtRewardObject reward)
    {
        base.OnRewardTriggered(reward);
    }

    void SetupSaveData()
    {
        // The live reward collections are registered as-is; UpdateSaveData overwrites these
        // entries with serialized dictionary lists before each save.
        saveData = new SaveFile(new SaveMetaData(fileName, currentSaveVersion));
        saveData.AddToSave(displayedRewardsKey, displayedRewards);
        saveData.AddToSave(delayedRewardsKey, delayedRewards);
    }

    bool LoadSavedData(System.Collections.Generic.Dictionary<string, object> loadedData)
    {
        // Stays 1 when META or its Version entry is absent.
        int version = 1;
        {
            object metaObject = null;
            if (loadedData.TryGetValue("META", out metaObject))
            {
                System.Collections.Generic.Dictionary<string, object> metaData = metaObject as System.Collections.Generic.Dictionary<string, object>;
                if (metaData.ContainsKey("Version"))
                {
                    version = System.Convert.ToInt32(metaData["Version"]);
                }
            }
        }

        if (loadedData.ContainsKey("META"))
        {
            // Without META the data is ignored and false is returned; the caller then sets up a
            // fresh save.
            saveData = new SaveFile(new SaveMetaData(fileName, currentSaveVersion), loadedData);

            foreach (System.Collections.IEnumerable displayedReward in (System.Collections.IEnumerable)loadedData[displayedRewardsKey])
            {
                System.Collections.Generic.Dictionary<string, object> rewardData = displayedReward as System.Collections.Generic.Dictionary<string, object>;
                if (rewardData != null)
                {
                    int rewardValue = System.Convert.ToInt32(rewardData[rewardValueKey]);
                    string rewardType = (string)rewardData[rewardTypeKey];
                    string rewardExtraData = string.Empty;
                    if(version >= 2)
                    {
                        if(rewardData.ContainsKey(rewardExtraDataKey))
                        {
                            rewardExtraData = (string)rewardData[rewardExtraDataKey];
                        }
                    }
                    // Rewards that were on screen are restored as delayed rewards at (0,0), not as
                    // displayed objects.
                    AddDelayedReward(new Vector2(0,0), rewardType, rewardValue, rewardExtraData);
                }
            }

            foreach (System.Collections.IEnumerable delayedReward in (System.Collections.IEnumerable)loadedData[delayedRewardsKey])
            {
                System.Collections.Generic.Dictionary<string, object> rewardData = delayedReward as System.Collections.Generic.Dictionary<string, object>;
                if (rewardData != null)
                {
                    DelayedRewardData reward = new DelayedRewardData();
                    reward.toSpawnName = (string)rewardData[spawnNameKey];
                    reward.toSpawnAmount = System.Convert.ToInt32(rewardData[spawnAmountKey]);
                    // Positions are stored as floats but read back through Convert.ToInt32, which
                    // rounds to the nearest integer: a stored 12.7 loads as 13.
                    Vector2 position =  new Vector2(System.Convert.ToInt32(rewardData[spawnPosXKey]),System.Convert.ToInt32(rewardData[spawnPosYKey]));
                    reward.toSpawnPosition = position;
                    string rewardExtraData = string.Empty;
                    if(version >= 2)
                    {
                        if(rewardData.ContainsKey(rewardExtraDataKey))
                        {
                            rewardExtraData = (string)rewardData[rewardExtraDataKey];
                        }
                    }
                    reward.extraData = rewardExtraData;
                    // Appended to the existing delayedRewards list, which is not cleared first.
                    delayedRewards.Add(reward);
                }
            }

            return true;
        }

        return false;
    }

    void UpdateSaveData()
    {
        if (saveData != null)
        {
            // Both lists are rebuilt from the live state on every save, so the saved contents
            // always match what is pending at that moment.
            System.Collections.Generic.List <System.Collections.Generic.Dictionary <string, object>> displayedRewardsInformation = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();

            foreach (gtRewardObject rewardObject in displayedRewards)
            {
                System.Collections.Generic.Dictionary<string, object> rewardData = new System.Collections.Generic.Dictionary<string, object>();
                rewardData[rewardTypeKey] = rewardObject.RewardType;
                rewardData[rewardValueKey] = rewardObject.Value;
                // Extra data is always written, which the loader reads only for version 2 or
                // later.
                rewardData[rewardExtraDataKey] = rewardObject.ExtraData;
                displayedRewardsInformation.Add(rewardData);
            }

            saveData.UpdateInSave(displayedRewardsKey, displayedRewardsInformation);

            System.Collections.Generic.List <System.Collections.Generic.Dictionary <string, object>> delayedRewardsInformation = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();

            foreach (DelayedRewardData rewardData in delayedRewards)
            {
                System.Collections.Generic.Dictionary<string, object> rewardInformation = new System.Collections.Generic.Dictionary<string, object>();
                rewardInformation[spawnNameKey] = rewardData.toSpawnName;
                rewardInformation[spawnPosXKey] = rewardData.toSpawnPosition.x;
                rewardInformation[spawnPosYKey] = rewardData.toSpawnPosition.y;
                rewardInformation[spawnAmountKey] = rewardData.toSpawnAmount;
                rewardInformation[rewardExtraDataKey] = rewardData.extraData;
                delayedRewardsInformation.Add(rewardInformation);
            }

            saveData.UpdateInSave(delayedRewardsKey, delayedRewardsInformation);
        }
    }

    bool OnSaveTriggered(string bucket)
    {
        // Runs before the null check; with saveData null it does nothing.
        UpdateSaveData ();

        if (saveData != null)
        {
            // Read before DoFinalize so that RegisterSaveData receives the dirty state from before
            // finalizing.
            bool wasDirty = saveData.Dirty;

            bool wasFinalized = saveData.DoFinalize();
            if (wasFinalized)
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
                return true;
            }
        }

        // Reached when saveData is null or finalizing fails; returning false reports that nothing
        // was registered.
        gtLogger.LogWarning(fileName, "Failed to finalize save data!");

        return false;
    }
}
