/*
 * Extends the base analytics manager with game-specific events and payloads. After post-load init
 * it loads A/B group names from a CSV, starts base analytics once the player has an id, optionally
 * starts Upsight, and logs a one-time Facebook login event. AddPlayerData is the shared payload
 * builder: it fills currency, level, event, session and project fields, including the mid, tier
 * and mt keys that the currency source and sink wrappers read back out. OnUpdate sends a
 * DaySession event about once a day, and OnApplicationFocus logs A/B and tier-spender events or
 * flushes accumulated task currency totals, depending on the focus flag.
 */
using pellaNo.Analytics;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Utilities;
using UnityEngine;
using Zenmetor.ZenmetorAnalytic;
using Zenmetor.Analytics;

using System.Collections.Generic;

public class AnalyticsManager : gtAnalyticsManager
{
    [SerializeField]
    private TextAsset ABCsv;

    /// <summary>
    /// Group names in CSV row order; a stored ab_group value n maps to abNames[n - 1].
    /// </summary>
    private List<string> abNames;

    private UpsightAnalytics upsight;
    private Player player;
    private VariableTable varTable;

    /// <summary>
    /// VariableTable key holding the Unix time after which the next DaySession event may be sent.
    /// </summary>
    private const string VarTableDaySessionTimeKey = "next_day_session_event_time";

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        // Prefers a copy from an asset bundle with the same name and falls back to the inspector
        // asset when none loads.
        TextAsset cachedAbcsv = gtAssetBundleManager.LoadFile<TextAsset>(ABCsv.name);
        if (!cachedAbcsv)
        {
            cachedAbcsv = ABCsv;
        }

        InitABData(cachedAbcsv);

        varTable = GameManager.Instance.GetGtComponent<VariableTable>();

        // Get the player.
        player = GameManager.Instance.GetGtComponent<Player>();

        // Need to check whether the id is assigned, otherwise return.
        // This is because there are certain times where player has
        // not been assigned yet.
        if (!string.IsNullOrEmpty(player.PlayerId))
        {
            InitAnalytics();
        }

        // Upsight starts independently of the player id check, gated only by its own kill switch.
        if (!KillSwitchManager.IsKilled("sdk_upsight"))
        {
            upsight = new UpsightAnalytics();
            upsight.Initialize();
        }
        else
        {
            gtLogger.Log("UPSIGHT killswitch is active");
        }

        // Register event for facebook login
        FacebookManager fbManager = GameManager.Instance.GetGtComponent<FacebookManager>();
        // Subscribes the one-time Facebook login event; OnFacebookLoggedIn uses a VariableTable
        // flag so it logs at most once.
        fbManager.OnFacebookLogin += OnFacebookLoggedIn;
    }

    /// <summary>
    /// The A/B event is logged even when the sdk_zenmetor_analytics kill switch keeps the base
    /// initialisation from running.
    /// </summary>
    public override void InitAnalytics()
    {
        if (!KillSwitchManager.IsKilled("sdk_zenmetor_analytics"))
        {
            base.InitAnalytics();
        }
        else
        {
            gtLogger.Log("ZENMETOR_ANALYTICS killswitch is active");
        }

        // Need to initialize after init otherwise the message will never be added to queue. 
        LogABEvent();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();    

        uint currentTime = gtTime.SecondsSince1970();

        // Day session event.
        if (postLoadInitDone && player != null && (!string.IsNullOrEmpty(player.PlayerId) 
            && currentTime > (uint)varTable.GetValue(VarTableDaySessionTimeKey)))
        {

            // ~1 Day.
            varTable.SetValue(VarTableDaySessionTimeKey, (int)currentTime + 86400);

            // Provide basic player data.
            Dictionary<string, object> userData = new Dictionary<string, object>();
            AddPlayerData(userData);

            // kk_X_kkh falls back to 0 when no CrossoverManager component is found.
            CrossoverManager crossMan = GameManager.Instance.GetGtComponent<CrossoverManager>();
            if (crossMan != null)
            {
                userData["kk_X_kkh"] = crossMan.GetKKHGameId();
            }
            else
            {
                userData["kk_X_kkh"] = 0;
            }

            LogEvent("DaySession", "APP",
                "DAY_SESSION", null, player.Data.CurrentLevel, 0, userData, true);
        }
    }

    /// <summary>
    /// Ignored until post-load init has run.
    /// </summary>
    public void OnApplicationFocus(bool gainFocus) 
    {
        if (!postLoadInitDone)
        {
            return;
        }

        // hasFocus holds the inverse of gainFocus, so it is true when focus is lost. Upsight
        // receives that value as its pause flag.
        bool hasFocus = !gainFocus;

        if (upsight != null)
        {
            upsight.OnPause(hasFocus);
        }

        // This branch runs when gainFocus is true: it logs a TS event if the active event promo is
        // a tier-spender event, and then logs the A/B event again.
        if (!hasFocus)
        {
            PromoManager pManager = GameManager.Instance.GetGtComponent<PromoManager>();
            Promo eventPromo = pManager.GetActiveEventPromo();
            if (eventPromo != null && eventPromo.PromoEventType == PromoEventTypes.TierSpender)
            {
                Dictionary<string, object> userData = new Dictionary<string, object>();
                AddPlayerData(userData);

                LogEvent("TS", "PROG", "TS", "INFO", player.Data.CurrentLevel, 0, userData);
            }
            
            LogABEvent();
        }
        else
        {
            // When gainFocus is false, accumulated task currency totals are sent as single source
            // events and reset to 0, so the same amount is never reported twice.
            if (TaskSCSourceTotal > 0)
            {
                LogCurrencySource(TaskSCSourceTotal, Zenmetor.ZenmetorAnalytic.CurrencySourceType.SC_SOURCE, "Game", "Task");
                TaskSCSourceTotal = 0;
            }
            if (TaskHCSourceTotal > 0)
            {
                LogCurrencySource(TaskHCSourceTotal, Zenmetor.ZenmetorAnalytic.CurrencySourceType.HC_SOURCE, "Game", "Task");
                TaskHCSourceTotal = 0;
            }
        }
    }

    /// <summary>
    /// Builds the full payload and forwards it to the base overload. mid, mt and tier are read back
    /// from what AddPlayerData just wrote, and current gems, cash and session time are passed
    /// alongside.
    /// </summary>
    public void LogCurrencySource(int amount, Zenmetor.ZenmetorAnalytic.CurrencySourceType type, string source, string sourceType,
        string thirdCurrencyName = null, Dictionary<string, object> additionalData = null)
    {
        Dictionary<string, object> postValues;
        if (additionalData != null)
        {
            // Copies the caller's dictionary so the player fields added below never change the
            // caller's object.
            postValues = new Dictionary<string, object>(additionalData);
        }
        else
        {
            postValues = new Dictionary<string, object>();
        }

        AddPlayerData(postValues);

        PlayerData pData = GameManager.Instance.GetGtComponent<Player>().Data;
        int curGems = pData.GetValue("gems");
        int curCash = pData.GetValue("cash");
        int timeInSession = GameManager.Instance.GetSessionTime();

        string mid = postValues["mid"].ToString();
        string mt = postValues["mt"].ToString();
        string tier = postValues["tier"].ToString();

        LogCurrencySource(amount, type, thirdCurrencyName, source, sourceType, mid, mt, tier, curGems, curCash, 
            timeInSession, postValues);
    }

    /// <summary>
    /// Mirrors LogCurrencySource for spending: it copies additionalData, adds player data, and
    /// reads mid, mt and tier from the result before calling the base overload.
    /// </summary>
    public void LogCurrencySink(int amount, Zenmetor.ZenmetorAnalytic.CurrencySinkType type, string item, string itemCategory,
        string thirdCurrencyName = null, Dictionary<string, object> additionalData = null)
    {
        Dictionary<string, object> postValues;
        if (additionalData != null)
        {
            postValues = new Dictionary<string, object>(additionalData);
        }
        else
        {
            postValues = new Dictionary<string, object>();
        }
        
        AddPlayerData(postValues);

        PlayerData pData = GameManager.Instance.GetGtComponent<Player>().Data;
        int curGems = pData.GetValue("gems");
        int curCash = pData.GetValue("cash");
        int timeInSession = GameManager.Instance.GetSessionTime();

        string mid = postValues["mid"].ToString();
        string mt = postValues["mt"].ToString();
        string tier = postValues["tier"].ToString();

        LogCurrencySink(amount, type, thirdCurrencyName, item, itemCategory, mid, mt, tier, curGems, curCash, timeInSession, postValues);
    }

    /// <summary>
    /// Sends bcost and relrank plus the player data. The event value is the count returned by
    /// IncrementNumBreakupDecisions, so every call also advances that counter on the Player.
    /// </summary>
    public void LogBreakupDecision(bool brokeUp, int cost, int rank)
    {
        Dictionary<string, object> postValues = new Dictionary<string, object>();

        AnalyticsManager aManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        postValues["bcost"]       = cost;
        postValues["relrank"]       = rank;
        aManager.AddPlayerData(postValues);

        aManager.LogEvent("BREAKUP", "PROG",
            "BREAKUP", brokeUp ? "YES" : "NO",
            player.Data.CurrentLevel, player.IncrementNumBreakupDecisions(), postValues);
    }
    
    /// <summary>
    /// Reads the 1-based ab_group preference and logs its group name, with the raw number as the
    /// event value.
    /// </summary>
    public void LogABEvent()
    {
        int abGroupVal = PlayerPrefs.GetInt("ab_group");
        int abGroupIdx = abGroupVal-1;
        
        Dictionary<string, object> postValues = new Dictionary<string, object>();

        // For example, ab_group 2 gives index 1 and the second name from the CSV. A value of 0
        // gives -1, and any number above the list size is out of range; both fall back to
        // "control" and log an error.
        if(abGroupIdx > -1 && abGroupIdx < abNames.Count )
        {
            postValues["test_group"] = abNames[abGroupIdx];
        }
        else
        {
            postValues["test_group"] = "control";
            gtLogger.LogError("analytics", "You have an unsupported AB group number! Assigning group name to control.");
        }

        postValues["test_name"] = "ab_test";
        
        LogEvent("AB_TEST", "APP",
            "AB_TEST", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel,
            abGroupVal, postValues);
    }

    public void LogIAPEvent(IAPProduct relatedProduct)
    {
        Dictionary<string, object> purchasedObj = new Dictionary<string, object>();

        // Price converted to hundredths and rounded, for example 4.99 becomes 499; the same value
        // goes into the payload as "v".
        int costInt = Mathf.RoundToInt((float)relatedProduct.Cost * 100);

        int curGems = player.Data.GetValue("gems");
        int curCash = player.Data.GetValue("cash");

        purchasedObj["v"] = costInt;
        AddPlayerData(purchasedObj);
        AddIAPData(purchasedObj, relatedProduct); 

        LogIAP(costInt, relatedProduct.ProductId, string.Empty, string.Empty,
            null, curGems, curCash, GameManager.Instance.GetSessionTime(), purchasedObj);
    }

    public void LogGiftboxPurchaseEvent(string giftboxId, int cost)
    {
        Dictionary<string, object> additionalData = null;
        
        // A null progress entry leaves additionalData null, and the sink is then logged with
        // player data only.
        GachaManager.GiftboxProgress progress = GameManager.Instance.GetGtComponent<GachaManager>().CurrentGiftboxProgress[giftboxId];
        if (progress != null)
        {
            additionalData = new Dictionary<string, object>();
            additionalData["gboxprog"] = progress.Progress;
        }

        LogCurrencySink(cost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, giftboxId, "Giftbox", null, additionalData);
    }

    // Add the similar key values to a dictionary.
    public void AddPlayerData(Dictionary<string, object> userData)
    {
        // Overwrites existing keys in the passed dictionary, so any caller-supplied value under
        // the same key is replaced. The caller's dictionary is filled in place.
        PlayerData pData = player.Data;

        userData["ab_group"] = PlayerPrefs.GetInt("ab_group");
        userData["act_grp_proj"] = varTable.GetValue("num_collabs");

        // playable activities
        userData["act_proj"] = varTable.GetValue("num_dates")
                                                    + varTable.GetValue("num_professional")
                                                    + varTable.GetValue("num_salonshifts");

        userData["datgen"] = player.GetDatingPreference();

        PromoManager promoMan = GameManager.Instance.GetGtComponent<PromoManager>();
        Promo eventPromo = promoMan.GetActiveEventPromo();
        
        // A tier-spender promo writes ts_event and ts_spent; any other active promo writes the
        // e_active, e_cur and e_id fields instead. With no active promo, none of these keys are
        // added.
        if (eventPromo != null)
        {
            if(eventPromo.PromoEventType == PromoEventTypes.TierSpender)
            {
                // ts_event is today's date as yyyy-MM-dd joined to the promo id with an
                // underscore.
                userData["ts_event"] = gtTime.UnixTimeStampToDateTime(gtTime.SecondsSince1970()).ToString("yyyy-MM-dd") + "_" + eventPromo.PromoID; 
                userData["ts_spent"] = eventPromo.CurrentEventProgress; 
            }
            else
            {
                userData["e_active"] = "TRUE";
                userData["e_cur"] = eventPromo.CurrentEventProgress;
                userData["e_id"] = eventPromo.PromoID;
            }
        }

        userData["hc"] = pData.GetValue("gems");
        userData["sc"] = pData.GetValue("cash");
        userData["energy"] = pData.Energy;
        userData["xp"] = pData.GetValue("xp");
        userData["lvl"] = pData.CurrentLevel;
        userData["num_frnd"] = GameManager.Instance.GetGtComponent<SocialManager>().Friends.Count;

        userData["fame"] = GameManager.Instance.GetGtComponent<FameManager>().PlayerFame.ToString("0.##");

        userData["gbox"] = GameManager.Instance.GetGtComponent<GachaManager>().PendingGiftboxes.Count;

        userData["gender"] = player.Sex == PlayerSex.MALE ? "m" : "f";

        userData["home"] = GameManager.Instance.GetGtComponent<HomeManager>().GetNumOwnedHomes();

        userData["tis"] = GameManager.Instance.GetSessionTime();
        userData["tig"] = GameManager.Instance.GetTotalTimeInGame();

		// Getting the closest project to being available again,
		// out of date and professional.
		gtProjectManager.ProjectInstance projToUse = null;
        // Starts near the uint maximum so the first project always replaces it.
        uint progTime = 4294967290u;
        ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
		// Picks the project with the earliest end time, its start time plus date duration or role
		// time. For example, a date starting at 100 with a duration of 50 ends at 150, and a
		// professional job starting at 120 with a time of 20 ends at 140, so the job is chosen.
		// Ties keep the earlier project in the list.
		for (int projIdx = 0; projIdx < projectManager.ProjectInstances.Count; projIdx++)
		{
			gtProjectManager.ProjectInstance proj = projectManager.ProjectInstances[projIdx];
			
			uint newProgTime = 0;
			// DATE
			if(proj.IsDate)
			{
				newProgTime = proj.StartTime + (uint)proj.DateData.Duration;
			}
			else
			{
				newProgTime = proj.StartTime + (uint)proj.ProjectRole.TimeSeconds;
			}
			
			if(progTime > newProgTime)
			{
				projToUse = proj;
				progTime = newProgTime;
			}
		}
		
		
        if (projToUse != null)
        {
            userData["mid"] = projToUse.ProjectDefinition.ProjectId;
            userData["tier"] = projToUse.ProjectDefinition.QuestLineId;
            
            // The chosen ids are saved so later payloads can still report them when no project is
            // running.
            varTable.SetString("last_proj_id", projToUse.ProjectDefinition.ProjectId);
            varTable.SetString("last_quest_id", projToUse.ProjectDefinition.QuestLineId);
        }
        else
        {
            // With no running projects and nothing saved, mid and tier are reported as "None".
            string lastMissionId = varTable.GetString("last_proj_id");
            userData["mid"] = string.IsNullOrEmpty(lastMissionId) ? "None" : lastMissionId;

            string lastQuestId = varTable.GetString("last_quest_id");
            userData["tier"] = string.IsNullOrEmpty(lastQuestId) ? "None" : lastQuestId;
        }
        userData["mt"] = "Project";

        userData["jail"] = Integrity.IsJailbroken() ? 1 : 0;
        userData["is_cheater"] = this.player.IsCheater ? 1 : 0;
		userData["is_cheater_kgems"] = this.player.IsCheaterKGems ? 1 : 0;

        userData["install_version"] = varTable.GetString("install_version");
    }

    /// <summary>
    /// Adds completion and classification fields for one project. Date projects take their target
    /// from DateData, and every other project takes it from ProjectRole.
    /// </summary>
    public void AddProjectData(Dictionary<string, object> userData, pellaNo.Manager.gtProjectManager.ProjectInstance project)
    {
        float percentage;
        if (project.IsDate)
        {
            // Completion is progress over target, for example 3 over 5 gives "0.6" after
            // formatting with up to two decimals.
            percentage = (float)project.Progress / (float)project.DateData.TargetPerformance;
            userData["req_e"] = project.DateData.TargetPerformance;
        }
        else
        {
            percentage = (float)project.Progress / (float)project.ProjectRole.TargetPerformance;
            userData["req_e"] = project.ProjectRole.TargetPerformance;
        }

        userData["comp"] = percentage.ToString("0.##");

        // Dates are checked first, so a date is never labelled Shift or Party. Non-date types
        // other than salon and party stay "Professional".
        string type = "Professional";
        if (project.IsDate)
        {
            type = "Date";
        }
        else if (project.ProjectDefinition.Type == "salon")
        {
            type = "Shift";
        }
        else if (project.ProjectDefinition.Type == "party")
        {
            type = "Party";
        }

        userData["prj_typ"] = type;
        userData["stars"] = project.Progress;

        userData["mid"] = project.ProjectDefinition.ProjectId;
        userData["tier"] = project.ProjectDefinition.QuestLineId;

        userData["mt"] = "Project";
    }

    /// <summary>
    /// Joins every non-empty equipped item and colour as key-value pairs, each ending in ';'. For
    /// example, hair h01 and top t02 give "hair-h01;top-t02;". Order follows the dictionaries'
    /// enumeration.
    /// </summary>
    public void AddClothingData(Dictionary<string, object> userData)
    {
        Dictionary<string, string> equipped = player.CustomizationHandler.EquippedCustomizations;
        Dictionary<string, string> colours = player.CustomizationHandler.EquippedColours;

        string res = string.Empty;
        foreach (KeyValuePair<string, string> customization in equipped)
        {
            if (!string.IsNullOrEmpty(customization.Value))
            {
                res += customization.Key + "-" + customization.Value + ";";
            }
        }

        foreach (KeyValuePair<string, string> colour in colours)
        {
            if (!string.IsNullOrEmpty(colour.Value))
            {
                res += colour.Key + "-" + colour.Value + ";";
            }
        }
        
        userData["outfit"] = res;
    }

    public void AddIAPData(Dictionary<string, object> userData, IAPProduct product)
    {
        userData["iap_type"] = product.Product.ToString();
        // Keeps the text after the last dot, so "a.b.gems_small" gives "gems_small". An id with no
        // dot yields the whole id, since -1 + 1 is 0.
        userData["iap_pack"] = product.ProductId.Substring(product.ProductId.LastIndexOf(".") + 1);
    }

    public void UpdateMoneySpent(IAPProduct relatedProduct)
    {
        // Scales the price to hundredths and drops any fractional remainder through the int cast,
        // then adds it to the stored moneyspent total.
        int costInt = (int)(relatedProduct.Cost * 100);
        int newTotalVal = varTable.GetValue("moneyspent") + costInt;
        varTable.SetValue("moneyspent", newTotalVal);
    }

    /// <summary>
    /// The player counts as a cheater if either cheater flag is set.
    /// </summary>
    protected override bool IsPlayerCheater()
    {
        return this.player.IsCheater || this.player.IsCheaterKGems;
    }

    #region event handlers

    private void OnFacebookLoggedIn()
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();
        // The logged_facebook_signin flag is set after logging, so only the first login that
        // passes this check sends LOGIN_FB.
        if (player != null && varTable != null && varTable.GetValue("logged_facebook_signin") == 0)
        {
            Dictionary<string, object> userData = new Dictionary<string, object>();
            
            this.AddPlayerData(userData);
            this.LogEvent("LOGIN_FB", "SOCIAL", "LOGIN_FB", null, player.Data.CurrentLevel, 0, userData);   
            
            varTable.SetValue("logged_facebook_signin", 1);
        }
    }

    private void OnGameCenterLoggedIn()
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();
        // Like the Facebook handler, logged_gamecenter_signin limits LOGIN_GC to one event.
        if (player != null && varTable != null && varTable.GetValue("logged_gamecenter_signin") == 0)
        {
            Dictionary<string, object> userData = new Dictionary<string, object>();
            
            this.AddPlayerData(userData);
            this.LogEvent("LOGIN_GC", "SOCIAL", "LOGIN_GC", null, player.Data.CurrentLevel, 0, userData);   
            
            varTable.SetValue("logged_gamecenter_signin", 1);
        }
    }
    
    #endregion

    /// <summary>
    /// A null asset leaves abNames unassigned.
    /// </summary>
    private void InitABData(TextAsset abcsv)
    {
        if (abcsv == null)
        {
            gtLogger.LogError("analytics", "The ab_groups csv is null. Please attach it in the inspector.");
            return;
        }

        abNames = new List<string>();

        List<List<string>> dataList = gtCSV.GetCSVDataFromTextAsset(abcsv); // No error checks - we are 100% certain that ab_groups.csv exist.

        for (int i = 1; i < dataList.Count; i++) //Row 0 is labels row. Start from 1.
        {
            // The group name is read from the second column; a row too short to have it reads as
            // empty, so it is logged as an error and skipped.
            string name = GetCsvCell(dataList[i], 1);
            if (!string.IsNullOrEmpty(name))
            {
                abNames.Add(name);
            }
            else
            {
                gtLogger.LogError("analytics", "The group name for row {0} of the ab_groups csv is empty.", i + 1);
            }
        }
    }

    private string GetCsvCell(List<string> csvLine, int index)
    {
        // Returns an empty string for a null row or an index past its end, rather than throwing.
        if (csvLine != null && index < csvLine.Count)
        {
            return csvLine[index];
        }
        return string.Empty;
    }
}
