/*
 * Creates each kind of game popup from inspector-assigned prefabs, and for several kinds waits
 * until no UI screen is open before creating it. A waiting request is stored in pendingPopups as a
 * closure that calls the same method again. ShowPendingPopups replays and clears them; it runs
 * when a canvas screen fully closes (hooked through ScreenChange) or after a scene fade-in with no
 * screen open. OnPostLoadInit must run before the popup methods: it reads the login popup text and
 * rewards from CSV, hands the reward list to FacebookManager, and caches the UIManager and icon
 * cache used later. Project completion popups pick a rating-based title and message before
 * showing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using pellaNo.Objects;
using pellaNo.GameSystems;
using pellaNo.Rendering;
using pellaNo.Manager;
using pellaNo.GameSystems.Achievements;
using pellaNo.Utilities;

/// <summary>
/// A manager for handling custom popups of any kind.
/// </summary>
public class PopupManager : gtStaticComponent<PopupManager>
{
    #region SerializeFields

    /// <summary>
    /// Prefab fields are assigned in the inspector. MakePopup returns null for any left unassigned,
    /// and each Popup method clones its own prefab.
    /// </summary>
    [SerializeField] private SimplePopup simplePopupPrefab;
    [SerializeField] private GiftContentsPopup giftContentsPrefab;
    [SerializeField] private SimpleTimerPopup simpleTimerPopupPrefab;
    [SerializeField] private Alert alertPrefab;
    [SerializeField] private UnpaidItemsPopup unpaidItemsPrefab;
    /// <summary>
    /// This shares the UnpaidItemsPopup type with unpaidItemsPrefab; PopupGiftReceived reuses its
    /// three button events for send back, view contents and OK.
    /// </summary>
    [SerializeField] private UnpaidItemsPopup giftReceivedPrefab;
    [SerializeField] private SelfieSharePopup selfiePrefab;
    [SerializeField] private ProjectCompletePopup projectCompletePrefab;
    /// <summary>
    /// Chosen over projectCompletePrefab when the project instance is a date.
    /// </summary>
    [SerializeField] private ProjectCompletePopup dateCompletePrefab;
    [SerializeField] private ProjectNoPostPopup projectNoPostPrefab;
    [SerializeField] private LevelupPopup levelupPopupPrefab;
    [SerializeField] private ClubPopup clubPopupPrefab;
    [SerializeField] private GigStartPopup gigStartPopupPrefab;
    [SerializeField] private KeyboardPopup keyboardPopupPrefab;
    [SerializeField] private MasteryPopup masteryPopupPrefab;
    [SerializeField] private GoalCompletePopup goalPopupPrefab;
    [SerializeField] private NotEnoughPopup notEnoughPrefab;
    [SerializeField] private FreeOffersPopup freeOffersPrefab;
    [SerializeField] private SaveFoundPopup saveFoundPrefab;
    [SerializeField] private FacebookLoginPopup facebookLoginPrefab;
    /// <summary>
    /// CSV text read in OnPostLoadInit. Its second row holds the title, body, gem reward and cash
    /// reward in columns 0 to 3.
    /// </summary>
    [SerializeField] private TextAsset facebookPopupData;
    [SerializeField] private ClothesBuyConfirmPopup clothesBuyPopupPrefab;
    [SerializeField] private EventRewardPopup eventRewardPopupPrefab;

    /// <summary>
    /// Despite lacking a Prefab suffix, this is cloned by PopupGreenLantern like the other prefabs.
    /// </summary>
    [SerializeField] private SimplePopup greenLanternPopup;

    #endregion

    #region Fields

    /// <summary>
    /// Cache of top-left icon sprites by name, filled lazily by GetTopLeftSprite.
    /// </summary>
    private Dictionary<string, Sprite> popupTopLeftSprites;
    /// <summary>
    /// Each entry calls a Popup method again with its original arguments, so a deferred popup is
    /// built later exactly as first requested.
    /// </summary>
    private List<Action> pendingPopups = new List<Action>();
    /// <summary>
    /// The same list instance is handed to FacebookManager in OnPostLoadInit and passed to the
    /// login popup, so both see identical rewards.
    /// </summary>
    private List<pellaNo.GameSystems.TaskCurrency> facebookLoginRewards;
    private string facebookPopupTitle;
    private string facebookPopupBody;

    #endregion

    /// <summary>
    /// Set in OnPostLoadInit. ScreenChange, OnPostFadeIn, PopupGreenLantern and the PromoReward
    /// gift overload read it, so they depend on that having run.
    /// </summary>
    private UIManager uiMan;
    private CustIconCache iconCache;

    protected override void OnAwake()
    {
        // Created at awake, so the sprite cache exists before any post-load setup.
        popupTopLeftSprites = new Dictionary<string, Sprite>();
    }

    /// <summary>
    /// OnPostLoadInit is called after initial setup and loading
    /// </summary>
    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        // A new list is built on each load, and the fallback branch below adds to this same list.
        facebookLoginRewards = new List<pellaNo.GameSystems.TaskCurrency>();
        bool failedToLoad = false;
        if (facebookPopupData == null)
        {
            failedToLoad = true;
        }
        else
        {
            // A same-named file from the asset bundles takes precedence; the inspector asset is
            // used when the bundle has none.
            TextAsset newFacePopupData = pellaNo.Manager.gtAssetBundleManager.LoadFile<TextAsset>(facebookPopupData.name);
            if (!newFacePopupData)
            {
                newFacePopupData = facebookPopupData;
            }
            List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(newFacePopupData);
            // Row 0 is skipped as a header, so fewer than two rows counts as a load failure.
            if (csvData == null || csvData.Count < 2)
            {
                failedToLoad = true;
            }
            else
            {
                List<string> row = csvData[1];
                facebookPopupTitle = row[0];
                facebookPopupBody = row[1];

                int gems = 0;
                // A blank or non-numeric cell leaves the value at 0, which adds no reward. For
                // example, "25" in column 2 and "0" in column 3 give a single 25-gem reward.
                Int32.TryParse(row[2], out gems);
                if (gems > 0)
                {
                    facebookLoginRewards.Add(new pellaNo.GameSystems.TaskCurrency("gems", gems));
                }

                int cash = 0;
                Int32.TryParse(row[3], out cash);
                if (cash > 0)
                {
                    facebookLoginRewards.Add(new pellaNo.GameSystems.TaskCurrency("cash", cash));
                }
            }
        }
        // On failure, the built-in title and body and a 10-gem reward are used instead.
        if (failedToLoad)
        {
            facebookPopupTitle = "Log In to Facebook?";
            facebookPopupBody = "Co-star with your friends to finish projects faster, be part of a krew, and get free gifts! Plus, you'll receive the following reward:";
            facebookLoginRewards.Add(new pellaNo.GameSystems.TaskCurrency("gems", 10)); 
        }

        GameManager.Instance.GetGtComponent<FacebookManager>().FacebookLoginRewards = facebookLoginRewards;

        uiMan = GameManager.Instance.GetGtComponent<UIManager>();
        // On every screen change, the new screen's full-close event is hooked if it is a canvas
        // screen, so deferred popups appear once that screen is gone.
        uiMan.OnUIScreenChanged += ScreenChange;

        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
    }

    public void ScreenChange(string newScreenName)
    {
        // Only canvas screens expose OnFullClose. Other screen types, or no screen, leave the
        // queue waiting for another trigger such as OnPostFadeIn.
        UICanvasScreen canvasScreen = uiMan.CurrentUIScreen as UICanvasScreen;
        if (canvasScreen != null)
        {
            canvasScreen.OnFullClose += ShowPendingPopups;
        }
    }

    public void ShowPendingPopups()
    {
        // Entries run in insertion order, and the list is cleared only after they have run.
        for (int i = 0; i < pendingPopups.Count; i++)
        {
            pendingPopups[i].Invoke();
        }
        pendingPopups.Clear();
    }

    public override void OnPostFadeIn(pellaNo.Objects.gtLocationData sceneData)
    {
        base.OnPostFadeIn(sceneData);

        // After a scene fades in with no UI screen showing, queued popups are shown at once.
        if (uiMan.CurrentUIScreen == null)
        {
            ShowPendingPopups();
        }
    }

    public void PopupSimple(string title, string message, string buttonText, SimplePopup.PopupDelegate buttonCallback = null,
        string iconName = "popup_generic", bool showImmediate = true, bool forcedDelay = false)
    {
        UIManager ui = GameManager.Instance.GetGtComponent<UIManager>();
        if (ui == null)
        {
            gtLogger.LogError("PopupManager", "For some reason, the ui manager is null in PopupManager.PopupSimple.");
        }

        // forcedDelay always queues the popup. Otherwise it is queued only when showImmediate is
        // false and a screen is open. The queued call passes forcedDelay false so that, on replay,
        // forcedDelay does not queue it again.
        if (forcedDelay || (!showImmediate && ui.CurrentUIScreen != null))
        {
            pendingPopups.Add(delegate { PopupSimple(title, message, buttonText, buttonCallback, iconName, showImmediate, false); });
            return;
        }

        SimplePopup popup = MakePopup(simplePopupPrefab) as SimplePopup;
        popup.SetTitle(title);
        popup.SetMessage(message);
        popup.SetButtonText(buttonText);
        // The icon name goes through the sprite cache; a name the icon cache lacks yields a null
        // sprite.
        popup.SetTopLeftIcon(GetTopLeftSprite(iconName));
        popup.SetButtonCallback(buttonCallback);
    }

    public void PopupGreenLantern(string title, string message, string buttonText, SimplePopup.PopupDelegate buttonCallback = null,
    string iconName = "popup_generic", bool showImmediate = true, bool forcedDelay = false)
    {
        // Same deferral rule as PopupSimple, but this reads the cached uiMan instead of fetching
        // the UIManager.
        if (forcedDelay || (!showImmediate && uiMan.CurrentUIScreen != null))
        {
            pendingPopups.Add(delegate { PopupGreenLantern(title, message, buttonText, buttonCallback, iconName, showImmediate, false); });
            return;
        }

        SimplePopup popup = MakePopup(greenLanternPopup) as SimplePopup;
        popup.SetTitle(title);
        popup.SetMessage(message);
        popup.SetButtonText(buttonText);
        popup.SetTopLeftIcon(GetTopLeftSprite(iconName));
        popup.SetButtonCallback(buttonCallback);
    }

    /// <summary>
    /// This overload never defers, and it passes the flash scene through to the gift display.
    /// </summary>
    public void PopupGiftContents(string title, string message, string buttonText, string[] gifts, 
        gtFlashScene flashScene, SimplePopup.PopupDelegate buttonCallback = null)
    {
        GiftContentsPopup popup = MakePopup(giftContentsPrefab) as GiftContentsPopup;
        popup.SetTitle(title);
        popup.SetMessage(message);
        popup.SetButtonText(buttonText);
        popup.SetButtonCallback(buttonCallback);
        popup.SetGiftItems(gifts, flashScene);
    }

    public void PopupGiftContents(string title, string message, string buttonText, PromoReward[] gifts,
        SimplePopup.PopupDelegate buttonCallback = null, GiftContentsPopup.GiftContentsPopupDelegate giftCallback = null)
    {
        // Queued only when there is neither a current location nor a UI screen, such as during
        // loading. The queued closure repeats this check when replayed.
        if (gtLocation.CurrentLocation == null && uiMan.CurrentUIScreen == null)
        {
            pendingPopups.Add(delegate { PopupGiftContents(title, message, buttonText, gifts, buttonCallback, giftCallback); });
            return;
        }

        GiftContentsPopup popup = MakePopup(giftContentsPrefab) as GiftContentsPopup;
        popup.SetTitle(title);
        popup.SetMessage(message);
        popup.SetButtonText(buttonText);
        popup.SetButtonCallback(buttonCallback);
        popup.SetGiftboxButtonCallback(giftCallback);
        popup.SetGiftItems(gifts);
    }

    public void PopupSimpleTimer(string title, string buttonText, string formatText, uint timeLeftInSeconds,
        SimplePopup.PopupDelegate buttonCallback = null)
    {
        SimpleTimerPopup popup = MakePopup(simpleTimerPopupPrefab) as SimpleTimerPopup;
        popup.Setup(title, buttonText, formatText, timeLeftInSeconds, buttonCallback);
    }

    /// <summary>
    /// Returns true only when a popup was created in a location that is not a UI screen. Otherwise
    /// nothing is queued and the level-up popup is not shown.
    /// </summary>
    public bool PopupLevelup(gtPlayerData.PlayerLevelData data, LevelupPopup.LevelupDelegate buttonCallback = null, PlayerData.LevelUpPrePopup prePopupCallback = null)
    {
        if (gtLocation.CurrentLocation != null && !gtLocation.CurrentLocation.Data.isUIScreen)
        {
            LevelupPopup popup = MakePopup(levelupPopupPrefab) as LevelupPopup;
            if (popup != null)
            {
                popup.Init(data, buttonCallback, prePopupCallback, true);
            }
            else
            {
                return false;
            }
            return true;
        }
        else
        {
            gtLogger.LogWarning("Levelup popup not shown because we are in a UI screen");
        }
        return false;
    }

    public void PopupClub(Club club, ClubPopup.ClubDelegate buttonCallback = null)
    {
        // Unlike PopupLevelup, this also checks the location data for null. When the check fails,
        // the popup is dropped without any log.
        if (gtLocation.CurrentLocation != null && gtLocation.CurrentLocation.Data != null && !gtLocation.CurrentLocation.Data.isUIScreen)
        {
            ClubPopup popup = MakePopup(clubPopupPrefab) as ClubPopup;
            popup.Init(club, buttonCallback);
        }
    }

    /// <summary>
    /// Reuses the level-up prefab for a purchase confirmation. Init's final false here, versus true
    /// in PopupLevelup, selects this mode.
    /// </summary>
    public void PopupSpendCurrency(string title, string body, Dictionary<string, int> costs, LevelupPopup.LevelupDelegate onClickBuy = null, LevelupPopup.LevelupDelegate onClickCancel = null)
    {
        LevelupPopup popup = MakePopup(levelupPopupPrefab) as LevelupPopup;
        popup.Init(title, body, costs, onClickBuy, onClickCancel, false);
    }

    public void PopupAlert(string title, string text, string positiveButtonText, string negativeButtonText,
        Alert.AlertDelegate positiveButtonCallback = null, Alert.AlertDelegate negativeButtonCallback = null, 
        string iconName = "popup_generic", string additionalData = "",
        bool showImmediate = true, bool forcedDelay = false)
    {
        UIManager ui = GameManager.Instance.GetGtComponent<UIManager>();
        if (ui == null)
        {
            gtLogger.LogError("PopupManager", "For some reason, the ui manager is null in PopupManager.PopupSimple.");
        }

        // Deferral follows the PopupSimple rule, with forcedDelay reset to false in the queued
        // call.
        if (forcedDelay || (!showImmediate && ui.CurrentUIScreen != null))
        {
            pendingPopups.Add(delegate { PopupAlert(title, text, positiveButtonText, negativeButtonText, positiveButtonCallback, negativeButtonCallback, iconName, additionalData, showImmediate, false); });
            return;
        }

        Alert alert = MakePopup(alertPrefab) as Alert;
        alert.SetTitle(title);
        alert.SetContentString(text);
        // SkipCloseChats is set on every alert created here.
        alert.SkipCloseChats = true;
        alert.SetPositiveButton(positiveButtonText, positiveButtonCallback);
        alert.SetNegativeButton(negativeButtonText, negativeButtonCallback);
        alert.SetTopLeftIcon(GetTopLeftSprite(iconName));
        // additionalData defaults to an empty string and is stored on the alert as is.
        alert.AdditionalData = additionalData;
    }

    public void PopupUnpaidItems(string title, string text, UnpaidItemsPopup.UnpaidItemsDelegate buyNowCallback, UnpaidItemsPopup.UnpaidItemsDelegate removeDoneCallback, 
        UnpaidItemsPopup.UnpaidItemsDelegate keepLookingCallback)
    {
        UnpaidItemsPopup popup = MakePopup(unpaidItemsPrefab) as UnpaidItemsPopup;
        popup.SetTitle(title);
        popup.SetMessage(text);
        popup.OnBuyNowEvent += buyNowCallback;
        popup.OnRemoveDoneEvent += removeDoneCallback;
        popup.OnKeepLookingEvent += keepLookingCallback;
    }

    public void PopupGiftReceived(string title, string text, UnpaidItemsPopup.UnpaidItemsDelegate sendBackCallback, UnpaidItemsPopup.UnpaidItemsDelegate viewContentsCallback,
    UnpaidItemsPopup.UnpaidItemsDelegate okCallback, bool customerServiceGift = false)
    {
        UnpaidItemsPopup popup = MakePopup(giftReceivedPrefab) as UnpaidItemsPopup;
        popup.SetTitle(title);
        popup.SetMessage(text);
        // Customer-service gifts pass false here, which hides the extra buttons.
        popup.SetButtonsVisibility(!customerServiceGift);
        // Gift actions map onto the unpaid-items events: buy now means send back, remove done
        // means view contents, and keep looking means OK.
        popup.OnBuyNowEvent += sendBackCallback;
        popup.OnRemoveDoneEvent += viewContentsCallback;
        popup.OnKeepLookingEvent += okCallback;
    }

    public void PopupSelfie(string title, string popupMessage, string selfiePostMessage, double fameReward, 
        SelfieSharePopup.SharePopupDelegate shareCompleteCallback, SelfieSharePopup.SharePopupDelegate changeSelfieCallback)
    {
        SelfieSharePopup popup = CreateSelfieSharePopup(selfiePrefab, title, popupMessage, selfiePostMessage, shareCompleteCallback, changeSelfieCallback);
        popup.FameReward = fameReward;
        // SetSelfieSource(true) is called only here; project popups built through
        // CreateSelfieSharePopup do not call it.
        popup.SetSelfieSource(true);
    }

    public void PopupProjectComplete(string selfiePostMessage,
       SelfieSharePopup.SharePopupDelegate shareCompleteCallback, SelfieSharePopup.SharePopupDelegate changeSelfieCallback,
       gtProjectManager.ProjectInstance projectInstance, bool shouldOverrideSelfieScene = true, bool overlay = false)
    {
        // With overlay true, the popup shows even over an open UI screen. Otherwise an open screen
        // queues it, with overlay false.
        if (!overlay && GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen != null)
        {
            pendingPopups.Add(delegate
            {
                PopupProjectComplete(selfiePostMessage,
                shareCompleteCallback, changeSelfieCallback,
                projectInstance, shouldOverrideSelfieScene, false);
            });

            return;
        }
        
        // This must run before CreateSelfieSharePopup, because it fills PopupTitle and
        // PopupMessage when they are empty, and those are read a few lines below.
        SetUpProjectPopupComponents(projectInstance);

        ProjectCompletePopup prefab = projectInstance.IsDate ? dateCompletePrefab : projectCompletePrefab;

        ProjectCompletePopup popup = CreateSelfieSharePopup(prefab, projectInstance.PopupTitle, 
            projectInstance.PopupMessage, selfiePostMessage, shareCompleteCallback, changeSelfieCallback) as ProjectCompletePopup;

        popup.SetProjectInstance(projectInstance);
        popup.ShouldOverrideSelfieScene = shouldOverrideSelfieScene;

        // The dating preference update and the analytics event happen only when the popup is
        // created, not when it is queued, so a deferred popup logs once on replay.
        GameManager.Instance.GetGtComponent<Player>().UpdateDatingPreference(projectInstance);

        AnalyticsManager am = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        Dictionary<string, object> data = new Dictionary<string, object>();
        am.AddPlayerData(data);
        am.AddProjectData(data, projectInstance);
        // The event data combines player and project fields, and the player's current level is
        // passed as a separate argument.
        am.LogEvent("Mission Completed", "PROG", "MISSION_COMPLETED", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, data);
    }

    public void PopupProjectCompleteNoPost(gtProjectManager.ProjectInstance projectInstance, SimplePopup.PopupDelegate buttonCallback = null)
    {
        // There is no overlay option here: any open UI screen defers the popup.
        if (GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen != null)
        {
            pendingPopups.Add(delegate
            {
                PopupProjectCompleteNoPost(projectInstance, buttonCallback);
            });

            return;
        }

        SetUpProjectPopupComponents(projectInstance);

        ProjectNoPostPopup popup = MakePopup(projectNoPostPrefab) as ProjectNoPostPopup;
        popup.SetProjectInstance(projectInstance);
        popup.SetTitle(projectInstance.PopupTitle);
        popup.SetMessage(projectInstance.PopupMessage);
        popup.SetButtonCallback(buttonCallback);

        GameManager.Instance.GetGtComponent<Player>().UpdateDatingPreference(projectInstance);

        AnalyticsManager am = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        Dictionary<string, object> data = new Dictionary<string, object>();
        am.AddPlayerData(data);
        am.AddProjectData(data, projectInstance);
        am.LogEvent("Mission Completed", "PROG", "MISSION_COMPLETED", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, data);
    }

    public void PopupGoalComplete(string title, string popupMessage, Dictionary<string, int> rewards, SimplePopup.PopupDelegate buttonCallback = null)
    {
        // Any open UI screen defers the goal popup until it closes.
        if (GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen != null)
        {
            pendingPopups.Add(delegate { PopupGoalComplete(title, popupMessage, rewards, buttonCallback); });
            return;
        }

        GoalCompletePopup popup = MakePopup(goalPopupPrefab) as GoalCompletePopup;

        popup.SetTitle(title);
        popup.SetMessage(popupMessage);
        popup.SetRewards(rewards);
        popup.SetButtonCallback(buttonCallback);
    }

    /// <summary>
    /// Popup for a gig just started
    /// </summary>
    /// <param name="groupId"></param>
    /// <param name="closeCallback"></param>
    public void PopupGigStart(string groupId, GigStartPopup.OnCloseEvent closeCallback)
    {
        GigStartPopup popup = MakePopup(gigStartPopupPrefab) as GigStartPopup;
        popup.GroupId = groupId;
        popup.OnCloseEvents += closeCallback;
    }

    public void PopupKeyboard(string variableName, string inputString = "", string headerString = "")
    {
        KeyboardPopup popup = MakePopup(keyboardPopupPrefab) as KeyboardPopup;
        popup.Init(variableName, inputString, headerString);
    }

    public void PopupMastery(string title, string text, List<TaskCurrency> rewards,
        string masteryId, int level, MasteryPopup.MasteryLevelDelegate onClickCallback)
    {
        UIManager ui = GameManager.Instance.GetGtComponent<UIManager>();

        // Unlike the other methods, this drops the popup instead of queueing it when in a UI scene
        // screen or while any popup is active.
        if ((ui.CurrentUIScreen != null && ui.IsInUISceneScreen()) || Popup.PopupIsActive)
        {
            return;
        }
        
        MasteryPopup popup = MakePopup(masteryPopupPrefab) as MasteryPopup;
        popup.Init(title, text, rewards, masteryId, level, onClickCallback);
    }

    public void PopupFacebookLogin()
    {
        FacebookLoginPopup popup = MakePopup(facebookLoginPrefab) as FacebookLoginPopup;
        // Uses the text and rewards loaded in OnPostLoadInit; before that runs, the title, body
        // and list are null.
        popup.Init(facebookPopupTitle, facebookPopupBody, facebookLoginRewards);
    }

    public void PopupClothesBuy(int cost, bool costIsGems, ClothesBuyConfirmPopup.BuyYesDelegate buyDelegate, ClothesBuyConfirmPopup.NoThanksDelegate noDelegate = null)
    {
        ClothesBuyConfirmPopup confirmPopup = MakePopup(clothesBuyPopupPrefab) as ClothesBuyConfirmPopup;
        confirmPopup.Init(cost, costIsGems, buyDelegate, noDelegate);
    }

    public void PopupNotEnoughCurrency(string currencyName, int amountNeeded, 
        string customText = "", NotEnoughPopup.NoThanksDelegate onClickCallback = null, 
        IAPScreen.IAPClosedDelegate onIAPCloseCallback = null, Action onGetOverride = null)
    {
        VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();

        string title = string.Empty;
        string body = string.Empty;
        string btnText1 = string.Empty;
        string btnText2 = string.Empty;
        IAPScreen.FilterType filter = IAPScreen.FilterType.Cash;

        PromoManager promoMan = GameManager.Instance.GetGtComponent<PromoManager>();

        // Any other currency name leaves the title, body and button texts empty and the store
        // filter on Cash.
        switch (currencyName)
        {
            case "energy":
                title = "You're Too Tired";
                body = "You don't have enough energy to do that. Would you like to get more?";
                btnText1 = "get energy";
                filter = IAPScreen.FilterType.Energy;
                // The second button appears only when free video offers are visible for that
                // currency and the player meets its level requirement.
                if (promoMan.CanSeeFreeVideoOffers("energy") && promoMan.MeetsVideoButtonLevelReq("energy"))
                {
                    btnText2 = "watch video";
                }
                break;
            case "cash":
                title = "Need More Cash";
                body = string.Format("This costs ${0}. Would you like to get more?", amountNeeded);
                btnText1 = "get cash";
                filter = IAPScreen.FilterType.Cash;
                if (promoMan.CanSeeFreeVideoOffers("cash") && promoMan.MeetsVideoButtonLevelReq("cash"))
                {
                    btnText2 = "watch video";
                }
                break;
            case "gems":
                title = "Need More K-Gems";
                body = string.Format("This costs {0} K-Gems. Would you like to get more?", amountNeeded);
                btnText1 = "get K-Gems";
                filter = IAPScreen.FilterType.KGems;
                if (promoMan.CanSeeFreeVideoOffers("gems") && promoMan.MeetsVideoButtonLevelReq("gems"))
                {
                    btnText2 = "watch video";
                }
                break;
        }

        // Records in the VariableTable that the video button for this currency was offered,
        // writing only when the value is not already 1.
        if(!string.IsNullOrEmpty(btnText2) && vt.GetValue("seen_free_video_button_" + currencyName) != 1)
        {
            vt.SetValue("seen_free_video_button_" + currencyName, 1);
        }

        // A non-empty customText replaces the generated body. For cash with amountNeeded 500, the
        // generated body would read "This costs $500. Would you like to get more?"
        body = !string.IsNullOrEmpty(customText) ? customText : body;

        // The delegate captures filter, so the get button opens the store on the tab chosen above
        // unless onGetOverride is given.
        Action onGet = onGetOverride ?? delegate { OpenIAPScreen(filter); };

        NotEnoughPopup popup = MakePopup(notEnoughPrefab) as NotEnoughPopup;
        popup.Init(title, body, currencyName, btnText1, btnText2, onGet, onClickCallback);

        // The static store-closed callback is replaced on every call, including with null when
        // none is passed.
        IAPScreen.IAPClosedCallback = onIAPCloseCallback;
    }

    public void PopupFreeOffers(string currencyName)
    {
        FreeOffersPopup popup = MakePopup(freeOffersPrefab) as FreeOffersPopup;
        popup.SetCurrency(currencyName);
    }

    public void PopupEventReward(GachaDataManager.GiftboxItem clothingItem, GiftboxOpenUI.GiftCollected giftCollectedCallback = null)
    {
        EventRewardPopup popup = MakePopup(eventRewardPopupPrefab) as EventRewardPopup;
        popup.Init(clothingItem, giftCollectedCallback);
    }

    public void PopupSaveGameFound(gtSaveGameInfo[] saveGameInfos, bool deleteSavesOnUseCurrent, 
                                   SaveFoundPopup.SaveFoundButtonCallback OnUseSaved = null, SaveFoundPopup.SaveFoundButtonCallback OnUseCurrent = null,
                                   string socialAcctName = "")
    {
        SaveFoundPopup popup = MakePopup(saveFoundPrefab) as SaveFoundPopup;
        popup.Init(saveGameInfos, OnUseSaved, OnUseCurrent, deleteSavesOnUseCurrent, socialAcctName);
    }

    public SaveFoundPopup PopupSocialLoginForSave(string titleText, string bodyText, string button1Text, string button2Text, 
                                   SaveFoundPopup.SaveFoundButtonCallback OnButton1 = null, SaveFoundPopup.SaveFoundButtonCallback OnButton2 = null)
    {
        SaveFoundPopup popup = MakePopup(saveFoundPrefab) as SaveFoundPopup;
        popup.Init(titleText, bodyText, button1Text, button2Text, OnButton1, OnButton2);
        // Returned so the caller keeps a handle on the popup.
        return popup;
    }

    #region Util

    /// <summary>
    /// Searches the scene for any Popup object, so it needs no instance and also counts popups not
    /// created by this manager.
    /// </summary>
    public static bool IsPopupOpen()
    {
        if (FindObjectOfType(typeof(Popup)) != null)
        {
            return true;
        }

        return false;
    }

    public Sprite GetTopLeftSprite(string spriteName)
    {
        // Only non-null sprites are cached, so a missing name is requested from the icon cache
        // again on every call.
        if (popupTopLeftSprites.ContainsKey(spriteName))
        {
            return popupTopLeftSprites[spriteName];
        }

        Sprite newSprite = iconCache.GetIconFromCache(spriteName);
        if (newSprite != null)
        {
            popupTopLeftSprites.Add(spriteName, newSprite);
        }

        return newSprite;
    }

    /// <summary>
    /// Returns a new clone of the prefab, or null if the prefab field is unassigned.
    /// </summary>
    private Popup MakePopup(Popup popupPrefab)
    {
        if (popupPrefab == null)
        {
            return null;
        }

        return Instantiate(popupPrefab);
    }

    /// <summary>
    /// Shared by PopupSelfie and PopupProjectComplete. Callbacks are added to events, and the popup
    /// is returned so the caller can finish its setup.
    /// </summary>
    private SelfieSharePopup CreateSelfieSharePopup(SelfieSharePopup prefab, string title, string popupMessage, string selfiePostMessage,
        SelfieSharePopup.SharePopupDelegate shareCompleteCallback, SelfieSharePopup.SharePopupDelegate changeSelfieCallback)
    {
        SelfieSharePopup popup = MakePopup(prefab) as SelfieSharePopup;
        popup.SetTitle(title);
        popup.SetPopupMessage(popupMessage);
        popup.SetPostMessage(selfiePostMessage);
        popup.OnShareCompleteEvent += shareCompleteCallback;
        popup.OnChangeSelfieEvent += changeSelfieCallback;
        return popup;
    }

    private void OpenIAPScreen(IAPScreen.FilterType filter)
    {
        GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("IAP", filter, string.Empty);
    }

    private void SetUpProjectPopupComponents(gtProjectManager.ProjectInstance projInstance)
    {
        // what rating did the player get? Gets "less_than_#" or "five_star" for key lookup
        float projectRatio = 0f;
        // Dates compare progress against the date's target; other projects compare it against the
        // role's target.
        if(projInstance.IsDate)
        {
            // For example, Progress 45 against TargetPerformance 60 gives 0.75, which falls below
            // 0.8 and yields "less_than_4".
            projectRatio = (float)projInstance.Progress / projInstance.DateData.TargetPerformance;
        }
        else
        {
            projectRatio = (float)projInstance.Progress / projInstance.ProjectRole.TargetPerformance;
        }
        string rating = string.Empty;
        // Bands are 0.2 wide, and any ratio of 1 or more, including overshoot, is "five_star".
        if (projectRatio < 0.2f)
        {
            rating = "less_than_1";
        }
        else if (projectRatio < 0.4f)
        {
            rating = "less_than_2";
        }
        else if (projectRatio < 0.6f)
        {
            rating = "less_than_3";
        }
        else if (projectRatio < 0.8f)
        {
            rating = "less_than_4";
        }
        else if (projectRatio < 1f)
        {
            rating = "less_than_5";
        }
        else
        {
            rating = "five_star";
        }

        gtListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
        // The definition is cast to ProjectManager.ProjectDefinition to ask MakesPost, which picks
        // between the post and no-post text lists.
        bool makesPost = ((ProjectManager.ProjectDefinition)projInstance.ProjectDefinition).MakesPost();

        string titleKey = makesPost ? "project_complete_header:" : "project_complete_nopost_header:";
        string messageKey = makesPost ? "project_complete_body:" : "project_complete_nopost_body:";
        // Existing text is kept; only an empty title or message is filled, so later calls for the
        // same instance keep the first pick.
        if (string.IsNullOrEmpty(projInstance.PopupTitle))
        {
            // The key is the prefix plus the rating, such as
            // "project_complete_header:less_than_4". It is hashed, and GetRandomItem on that list
            // supplies the title.
            projInstance.PopupTitle = listManager.GetRandomItem(gtHelpers.Hash(titleKey + rating));
        }

        if (string.IsNullOrEmpty(projInstance.PopupMessage))
        {
            projInstance.PopupMessage = listManager.GetRandomItem(gtHelpers.Hash(messageKey + rating));
        }
    }

    #endregion
}
