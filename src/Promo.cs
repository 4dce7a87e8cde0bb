using UnityEngine;
using System.Collections.Generic;
using pellaNo;

/// <summary>
/// A single promo or event from the Promo Config feed
/// </summary>
public class Promo
{
    /// <summary>
    /// May be null. Reward giving and saving below are skipped when it is.
    /// </summary>
    private PromoManager promoManager;

    private string promoID = string.Empty;
    private PromoTypes promoType = PromoTypes.Undefined;
    private PromoEventTypes promoEventType = PromoEventTypes.Undefined;
    private uint startTime;
    private uint endTime;
    private uint openDelay = 0;
    private string titleText;
    private int levelReq;
    private int priority;
    private string headerImage = string.Empty;
    private string promoText = string.Empty;
    private Color overlayColour = Color.white;
    private List<PromoReward> rewards = new List<PromoReward>();
    private float discountAmount = 0;
    private string purchaseCurrencyType = string.Empty;
    private int totalEventProgress = 0;
    private int currentEventProgress;
    private string eventButtonText = string.Empty;
    private string eventCurrencyIcon = string.Empty;
    private string eventGiftboxIcon = string.Empty;
    private string avatarReplaceImage = string.Empty;
    private string femaleAnimation = string.Empty;
    private string maleAnimation = string.Empty;
    private string externalLink = string.Empty;
    private string externalLinkDisplay = string.Empty;
    private uint gracePeriod = 0;
    private string featuredId = string.Empty;
    private string offerCost = string.Empty;
    /// <summary>
    /// The default of 2 is passed on as is; this class does not interpret it.
    /// </summary>
    private int showToGender = 2;
    private string checkVar = string.Empty;
    /// <summary>
    /// The defaults, -1 and 999, are checked elsewhere.
    /// </summary>
    private int checkVarMin = -1;
    private int checkVarMax = 999;
    private uint offerLength = 0;
    private int playerLevelMax = 0;
    private int playerMadePurchase = 0;
    private int[] displayedCurrencies;
    private string previousOffer = string.Empty;
    private string popupHeaderText = string.Empty;
    private string popupBodyText = string.Empty;
    private string specialIconName = string.Empty;

    /// <summary>
    /// Representation of a single promo
    /// </summary>
    /// <param name="promoID">The ID of the promo to be created</param>
    public Promo(string promoID, PromoManager promoManager)
    {
        this.promoID = promoID;
        this.promoManager = promoManager;
    }

    /// <summary>
    /// Gets the unique identifier for this promo
    /// </summary>
    /// <value>The promo I.</value>
    public string PromoID { get { return promoID; } }

    /// <summary>
    /// Gets the type of the promo.
    /// </summary>
    /// <value>The type of the promo.</value>
    public PromoTypes PromoType { get { return promoType; } }

    /// <summary>
    /// Gets the type of the promo event.
    /// </summary>
    /// <value>The type of the promo event.</value>
    public PromoEventTypes PromoEventType { get { return promoEventType; } }

    /// <summary>
    /// Gets or sets the time (in UNIX format) when the promo begins
    /// </summary>
    /// <value>The start time, in UNIX format</value>
    public uint StartTime { get { return startTime; } set { startTime = value; } }

    /// <summary>
    /// Gets or sets the time (in UNIX format) when the promo ends
    /// </summary>
    /// <value>Gets the end time, in UNIX format</value>
    public uint EndTime
    {
        // For offers this returns offerLength instead of an absolute end time. The setter writes
        // both fields, so the two differ only if offerLength is changed elsewhere.
        get
        {
            if (PromoType == PromoTypes.Offer)
            {
                return offerLength;
            }
            else
            {
                return endTime;
            }
        }
        set { endTime = value; offerLength = value; }
    }

    /// <summary>
    /// Gets or sets the open delay. This is the time between the current time, and when the promo should start.
    /// Used this to start promos after a specific time, but have loaded the information before hand, for example.
    /// </summary>
    /// <value>The open delay.</value>
    public uint OpenDelay { get { return openDelay; } set { openDelay = value; } }

    /// <summary>
    /// Gets or sets the title text.
    /// </summary>
    /// <value>The title text that is displayed on the menu and headers.</value>
    public string TitleText { get { return titleText; } set { titleText = value; } }

    /// <summary>
    /// Gets or sets the level required to view this promo.
    /// </summary>
    /// <value>The level req.</value>
    public int LevelReq { get { return levelReq; } set { levelReq = value; } }

    /// <summary>
    /// Gets or sets the maximum player level required to view this promo.
    /// </summary>
    public int LevelReqMax { get { return playerLevelMax; } set { playerLevelMax = value; } }

    /// <summary>
    /// Gets or sets the priority of this Promo.
    /// </summary>
    /// <value>The priority.</value>
    public int Priority { get { return priority; } set { priority = value; } }

    /// <summary>
    /// Gets or sets the header image. This is usually displayed in the banner at the top of the screen
    /// </summary>
    /// <value>The header image.</value>
    public string HeaderImage { get { return headerImage; } set { headerImage = value; } }

    /// <summary>
    /// Gets or sets the promo text. This is the text that is dislayed throughout the promo windows.
    /// </summary>
    public string PromoText { get { return promoText; } set { promoText = value; } }

    /// <summary>
    /// Gets the overlay colour. This colour sets the tint to all the graphical elements that show up in the promo's window
    /// </summary>
    /// <value>The overlay colour.</value>
    public Color OverlayColour { get { return overlayColour; } }

    public List<PromoReward> Rewards { get { return rewards; } }

    public float DiscountAmount { get { return discountAmount; } set { discountAmount = value; } }

    public string EventButtonText { get { return eventButtonText; } set { eventButtonText = value; } }

    public string EventCurrencyIcon { get { return eventCurrencyIcon; } set { eventCurrencyIcon = value; } }

    /// <summary>
    /// Gets or sets the type of the purchase currency.
    /// </summary>
    public string PurchaseCurrencyType { get { return purchaseCurrencyType; } set { purchaseCurrencyType = value; } }

    /// <summary>
    /// Gets or sets the total amount of event progress available for this event's rewards
    /// </summary>
    /// <value>The total event progress.</value>
    public int TotalEventProgress { get { return totalEventProgress; } set { totalEventProgress = value; } }

    /// <summary>
    /// Gets the current event progress from the promo's save data.
    /// </summary>
    public int CurrentEventProgress { get { return currentEventProgress; } }

    /// <summary>
    /// Gets or sets the event giftbox icon string.
    /// </summary>
    public string EventGiftBoxIcon { get { return eventGiftboxIcon; } set { eventGiftboxIcon = value; } }

    /// <summary>
    /// Gets or sets the avatar replace image.
    /// </summary>
    public string AvatarReplaceImage { get { return avatarReplaceImage; } set { avatarReplaceImage = value; } }

    /// <summary>
    /// Gets or sets the cost of the promo.
    /// </summary>
    public string Cost { get { return offerCost; } set { offerCost = value; } }

    /// <summary>
    /// Gets or sets the player purchase status which shows if a player has made a purchase or not and changes the promo's visibility.
    /// Values: 0 = No one can see, 1 = Purchasing players only, 2 = Non-purchasing players only, 3 = Everyone
    /// </summary>
    public int PlayerPurchaseStatus { get { return playerMadePurchase; } set { playerMadePurchase = value; } }

    /// <summary>
    /// Gets or sets the previous offer id to allow players to reference a previously purchased offer.
    /// </summary>
    public string PreviousOffer { get { return previousOffer; } set { previousOffer = value; } }

    /// <summary>
    /// Gets or sets the female animation.
    /// </summary>
    /// <value>The female animation.</value>
    public string FemaleAnimation { get { return femaleAnimation; } set { femaleAnimation = value; } }

    /// <summary>
    /// Gets or sets the male animation.
    /// </summary>
    /// <value>The male animation.</value>
    public string MaleAnimation { get { return maleAnimation; } set { maleAnimation = value; } }

    /// <summary>
    /// Gets or sets the displayed currencies. An array of ints referring to the PromoRewardTypes currency IDs.
    /// </summary>
    public int[] DisplayedCurrencies { get { return displayedCurrencies; } set { displayedCurrencies = value; } }

    /// <summary>
    /// Gets or sets the external link.
    /// </summary>
    /// <value>The external link.</value>
    public string ExternalLink { get { return externalLink; } set { externalLink = value; } }

    /// <summary>
    /// Gets or sets the external link display name.
    /// </summary>
    /// <value>The external link display.</value>
    public string ExternalLinkDisplay { get { return externalLinkDisplay; } set { externalLinkDisplay = value; } }

    /// <summary>
    /// Gets or sets the grace period that the promo window is visible after a featured promo ends.
    /// </summary>
    /// <value>The grace period.</value>
    public uint GracePeriod { get { return gracePeriod; } set { gracePeriod = value; } }

    /// <summary>
    /// Gets the promo window is visible after a featured promo ends.
    /// </summary>
    /// <value>The grace period.</value>
    public bool IsInGracePeriod
    {
        get
        {
            // The window runs from EndTime to EndTime + GracePeriod. For example, with EndTime
            // 1000 and GracePeriod 3600, it lasts until 4600. The uint sum wraps if it overflows.
            return gtTime.IsNowBetween(EndTime, EndTime + GracePeriod);
        }
    }

    /// <summary>
    /// Gets or sets the featured id for a featured banner.
    /// </summary>
    /// <value>The featured identifier.</value>
    public string FeaturedId { get { return featuredId; } set { featuredId = value; } }

    /// <summary>
    /// Gets or sets what gender the promo is shown to.
    /// </summary>
    public int ShowToGender { get { return showToGender; } set { showToGender = value; } }

    /// <summary>
    /// Gets or sets the variable name to check against.
    /// </summary>
    public string CheckVar { get { return checkVar; } set { checkVar = value; } }

    /// <summary>
    /// Gets or sets the minimum variable value to check against.
    /// </summary>
    public int CheckVarMin { get { return checkVarMin; } set { checkVarMin = value; } }

    /// <summary>
    /// Gets or sets the maximum variable value to check against.
    /// </summary>
    public int CheckVarMax { get { return checkVarMax; } set { checkVarMax = value; } }

    /// <summary>
    /// Gets or sets the header text when clicking a promo.
    /// </summary>
    /// <value>The popup header text.</value>
    public string PopupHeaderText { get { return popupHeaderText; } set { popupHeaderText = value; } }

    /// <summary>
    /// Gets or sets the body text when clicking a promo.
    /// </summary>
    /// <value>The popup body text.</value>
    public string PopupBodyText { get { return popupBodyText; } set { popupBodyText = value; } }

    /// <summary>
    /// Gets or sets the name of the special icon.
    /// </summary>
    /// <value>The name of the special icon.</value>
    public string SpecialIconName { get { return specialIconName; } set { specialIconName = value; } }

    /// <summary>
    /// Gets a value indicating if this promo has fulfilled all of its rewards
    /// </summary>
    /// <value><c>true</c> if promo progress is complete; otherwise, <c>false</c>.</value>
    public bool PromoComplete
    {
        get
        {
            // These types have no completion state, so they never report complete.
            if (promoType == PromoTypes.Undefined || promoType == PromoTypes.Giftbox || promoType == PromoTypes.Featured) //No type processed yet or type doesn't really complete
            {
                return false;
            }

            if (promoType == PromoTypes.Clothing)
            {
                // -1 is the marker GiveAllRewards writes for a clothing promo whose rewards were
                // given.
                return currentEventProgress == -1;
            }

            if (promoType == PromoTypes.EventPromo)
            {
                // TotalEventProgress is the highest reward Cost unless it is set directly.
                return currentEventProgress >= totalEventProgress;
            }

            return false;
        }
    }
    
    /// <summary>
    /// Gets the giftbox identifier if contained within the rewards
    /// </summary>
    /// <value>The giftbox identifier string</value>
    public string GiftboxId
    {
        get
        {
            // Only Giftbox promos return an id, and only the first giftbox reward's. Otherwise the
            // result is empty.
            if (promoType == PromoTypes.Giftbox)
            {
                foreach (PromoReward reward in rewards)
                {
                    if (reward.RewardType == PromoRewardTypes.Giftbox)
                    {
                        return reward.StringValue1;
                    }
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Parses the given string into a PromoType enum and sets the PromoType with it
    /// </summary>
    /// <param name="promoTypeString">The string to parse into the enum</param>
    public void SetPromoType(string promoTypeString)
    {
        switch (promoTypeString)
        {
            case "event":
                promoType = PromoTypes.EventPromo;
                break;
            case "clothing":
                promoType = PromoTypes.Clothing;
                break;
            case "giftbox":
                promoType = PromoTypes.Giftbox;
                break;
            case "general":
                promoType = PromoTypes.General;
                break;
            case "offer":
                promoType = PromoTypes.Offer;
                break;
            case "featured":
                promoType = PromoTypes.Featured;
                break;
            case "crossover":
                promoType = PromoTypes.Crossover;
                break;
            case "community":
                promoType = PromoTypes.Community;
                break;
            default:
                // The message omits offer, featured and community, which are also accepted. An
                // unknown string leaves the type unchanged.
                gtLogger.LogError("manager", "Invalid Promo Type: " + promoTypeString + " Supported types are: event, clothing, giftbox, general, crossover");
                break;
        }
    }

    /// <summary>
    /// Sets the type of the event this promo will handle.
    /// </summary>
    /// <param name="promoTypeString">String representation of the type of event it is. Refer to the .promo file parser for specific implementation.</param>
    public void SetPromoEventType(string promoTypeString)
    {
        switch (promoTypeString)
        {
            case "project":
                promoEventType = PromoEventTypes.Project;
                break;
            case "date":
                promoEventType = PromoEventTypes.Date;
                break;
            case "house":
                promoEventType = PromoEventTypes.HouseParty;
                break;
            case "collaborative":
                promoEventType = PromoEventTypes.CollaborativeProject;
                break;
            case "any":
                promoEventType = PromoEventTypes.Any;
                break;
            case "tier_spender":
                promoEventType = PromoEventTypes.TierSpender;
                break;
            case "iap":
                promoEventType = PromoEventTypes.IAP;
                break;
            default:
                gtLogger.LogError("manager", "Invalid Promo Event Type: " + promoTypeString + " Supported types are: project, date, house, collaborative, any");
                break;
        }
    }

    /// <summary>
    /// Updates the promo from save data
    /// </summary>
    /// <param name="progress">Level of progress on the promo</param>
    public void UpdateFromSaveData(int progress)
    {
        // The value is taken as is, with no clamping to TotalEventProgress, and -1 is kept.
        currentEventProgress = progress;
    }

    /// <summary>
    /// Sets the overlay colour based on the hex string. No effect if string is null or empty.
    /// </summary>
    /// <param name="hexColour">Hex colour.</param>
    public void SetOverlayColour(string hexColour)
    {
        if (!string.IsNullOrEmpty(hexColour))
        {
            overlayColour = gtHelpers.Colour_FromHexString(hexColour);
        }
    }

    /// <summary>
    /// Keeps rewards sorted by ascending Cost. An equal cost is inserted after the existing
    /// entries, so insertion order holds among ties. The progress maths below relies on this order.
    /// </summary>
    public void AddReward(PromoReward reward)
    {
        if (reward.RewardType != PromoRewardTypes.Undefined)
        {
            bool added = false;
            for (int i = 0; i < rewards.Count; i++)
            {
                if (reward.Cost < rewards[i].Cost)
                {
                    rewards.Insert(i, reward);
                    added = true;
                    break;
                }
            }
            if (!added)
            {
                rewards.Add(reward);
            }
            // The total only grows. Costs of 10, 30 and 20 give a total of 30.
            if (reward.Cost > totalEventProgress)
            {
                totalEventProgress = reward.Cost;
            }
        }
        else
        {
            gtLogger.LogWarning("manager", "Adding undefined reward to promo: " + promoID);
        }
    }
    /// <summary>
    /// Adds progress, clamped to the total, and grants every reward whose Cost is newly reached. It
    /// shows one popup for all of them, may queue a progress pop-in, and then saves.
    /// </summary>
    public void AwardEventProgress(int amount, bool forceShowNotification = false)
    {
        if (IsInGracePeriod)
        {
            gtLogger.LogWarning("promos", "Attempting to reward progress on a promo that is complete and in it's grace period. Aborting.");
            return;
        }

        // The start event is logged only on the first positive award from zero progress.
        // TierSpender events skip analytics.
        if(currentEventProgress == 0 && amount > 0 && PromoEventType != PromoEventTypes.TierSpender)
        {
            Player player = GameManager.Instance.GetGtComponent<Player>();
            AnalyticsManager am = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            if (player != null && player.Data != null && am != null)
            {
                Dictionary<string, object> custom = new Dictionary<string, object>();
                // Whole hours, truncated. For example, a span of 5400 s gives 1.
                int durationInHours = (int)((endTime - startTime) / 60u / 60u);

                am.AddPlayerData(custom);
                am.LogEvent(promoID, "PROG", "EVENT_START", promoID, player.Data.CurrentLevel, durationInHours, custom);
            }
        }

        //Check the rewards gained before the amount is awarded
        List<PromoReward> initialEarned = GetEarnedRewards();

        // A negative amount can lower progress. Rewards already granted are not taken back.
        currentEventProgress += amount;
        if (currentEventProgress > totalEventProgress)
        {
            currentEventProgress = totalEventProgress; //Don't award more event progress than exists for the event
        }

        //Check what rewards were gained after the addition
        List<PromoReward> newEarned = GetEarnedRewards();
        List<PromoReward> rewardsAwarded = new List<PromoReward>();
        bool giftboxReward = false;

        // The 1-based tier number among the earned rewards in cost order, logged as the tier
        // achieved.
        int usableRewardIndex = 0;
        foreach (PromoReward treasure in newEarned)
        {
            ++usableRewardIndex;
            if (!initialEarned.Contains(treasure)) //Only attempt to give rewards which weren't previously completed
            {
                if (PromoEventType != PromoEventTypes.TierSpender)
                {
                    Player player = GameManager.Instance.GetGtComponent<Player>();
                    AnalyticsManager am = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                    if (player != null && player.Data != null && am != null)
                    {
                        Dictionary<string, object> custom = new Dictionary<string, object>();
                        am.AddPlayerData(custom);
                        am.LogEvent(promoID, "PROG", "EVENT_TIER_ACHIEVED", promoID, player.Data.CurrentLevel, usableRewardIndex, custom);
                    }
                }

                //Attempt to give the reward, only show the popup if successful
                bool rewardGiven = false;
                if (promoManager != null)
                {
                    rewardGiven = promoManager.GivePromoReward(treasure, true, PromoType, CurrentEventProgress, PromoID);
                }
                if (rewardGiven) 
                {
                    rewardsAwarded.Add(treasure);
                }

                // This is set even when granting failed, but the popup only runs if some reward
                // was granted.
                if (treasure.RewardType == PromoRewardTypes.Giftbox)
                {
                    giftboxReward = true;
                }
            }
        }

        if (rewardsAwarded.Count > 0)
        {
            PopupManager pm = GameManager.Instance.GetGtComponent<PopupManager>();
            if (pm)
            {
                string message = "Tap \"Collect\" to collect your reward!";
                if (!string.IsNullOrEmpty(popupBodyText))
                {
                    message = popupBodyText;
                }
                else if (rewardsAwarded.Count > 1)
                {
                    message = "Tap \"Collect\" to collect your rewards!";
                }

                string header = "Event Reward!";
                if (!string.IsNullOrEmpty(popupHeaderText))
                {
                    header = popupHeaderText;
                }

                //If one is a giftbox, give the NotificationTray the function to open a giftbox
                if (giftboxReward && promoManager != null)
                {
                    pm.PopupGiftContents(header, message, "Collect", 
                        rewardsAwarded.ToArray(), null, promoManager.OpenGiftboxes);
                }
                else
                {
                    pm.PopupGiftContents(header, message, "Collect",
                        rewardsAwarded.ToArray(), null, null);
                }
            }
        }

        //Send EventHappend to NotificationTray

        PromoReward nextReward = null;
        // After the loop this holds the progress already made inside the next reward's segment,
        // and totalCost holds that segment's size, not the whole event.
        float lastRewardCost = 0;
        float totalCost = 0;
        foreach (PromoReward reward in rewards)
        {
            float curOffset;
            float costOffset;
            GetProgressForReward(reward, out curOffset, out costOffset);
            totalCost += costOffset;
            if (curOffset > lastRewardCost)
            {
                lastRewardCost = curOffset;
            }
            // Stops at the first unearned reward. When every reward is earned, no pop-in is shown.
            if (nextReward == null && !newEarned.Contains(reward))
            {
                nextReward = reward;
                break;
            }
        }

        if (nextReward != null)
        {
            float initialOffsetCost;
            float initialCost;
            // Progress before this award, so that the change can be measured. After clamping,
            // currentEventProgress - amount can differ from the true earlier value.
            float initialCalc = GetProgressForReward(nextReward, currentEventProgress - amount);
            float calc = GetProgressForReward(nextReward, out initialOffsetCost, out initialCost);
            //Inject the item if the percentage clearly changed (past a 10% step)
            //Also show the popIn once a new reward has been unlocked, or when forced
            if ((int)(calc / 0.1f) > (int)(initialCalc / 0.1f) || (rewardsAwarded.Count > 0 && calc > 0.1f) || forceShowNotification)
            {
                NotificationTray tray = GameManager.Instance.GetGtComponent<NotificationTray>();
                if (tray != null)
                {
                    EventPopIn newIn = tray.QueueItem("EventProgress").GetComponent<EventPopIn>();
                    if (newIn != null)
                    {
                        newIn.Init("Current Reward Progress", lastRewardCost, totalCost, nextReward,
                            EventCurrencyIcon, OpenPromoWindow);
                    }
                }
            }
        }

        if (promoManager != null)
        {
            promoManager.UpdateSavedPromo(this);
        }
    }

    /// <summary>
    /// Fraction from 0 to 1 through the segment between the previous reward's Cost and this one's.
    /// Passing -1 uses the current progress. For costs 10 and 30 with progress 20, the second
    /// reward gives (20-10)/(30-10) = 0.5. A reward not in the list gives 0.
    /// </summary>
    public float GetProgressForReward(PromoReward reward, int progress = -1)
    {
        int lastCost = 0;
        if (rewards.Contains(reward))
        {
            if (progress == -1)
            {
                progress = currentEventProgress;
            }
            foreach (PromoReward testReward in rewards)
            {
                if (testReward != reward)
                {
                    // This simply sets lastCost to the previous reward's Cost.
                    lastCost += (testReward.Cost - lastCost);
                }
                else
                {
                    // With two rewards of equal cost the divisor is zero. The float result is then
                    // infinite or NaN, and Clamp01 decides the result.
                    float calc = (float)(progress - lastCost) / (float)(testReward.Cost - lastCost);
                    return Mathf.Clamp01(calc);
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Same as above, but also outputs the offset into the segment and the segment length. For
    /// costs 10 and 30 with progress 20, the outputs are 10 and 20.
    /// </summary>
    public float GetProgressForReward(PromoReward reward, out float currentOffset, out float costOffset, int progress = -1)
    {
        int lastCost = 0;
        if (rewards.Contains(reward))
        {
            if (progress == -1)
            {
                progress = currentEventProgress;
            }
            foreach (PromoReward testReward in rewards)
            {
                if (testReward != reward)
                {
                    lastCost += (testReward.Cost - lastCost);
                }
                else
                {
                    currentOffset = (progress - lastCost);
                    costOffset = (testReward.Cost - lastCost);
                    return Mathf.Clamp01(currentOffset / costOffset);
                }
            }
        }
        currentOffset = 0;
        costOffset = 0;
        return 0;
    }

    /// <summary>
    /// Instantly awards ALL rewards. Used currently for instant-cash-in style promos (Like Tokyo).
    /// Will check all giftbox IDs and open them all as a string array, will not drop around friendbulbs beyond the first encountered
    /// </summary>
    /// <returns>The all rewards.</returns>
    /// <param name="dropCurrency">If set to <c>true</c> the currency will be awarded in the lootpinata</param>
    public bool GiveAllRewards(bool dropCurrency)
    {
        // Nothing is granted during the grace window after EndTime.
        if (IsInGracePeriod)
        {
            gtLogger.LogWarning("promos", "Attempting to reward items for a promo that is complete and in it's grace period. Aborting.");
            return false;
        }

        if (promoType == PromoTypes.EventPromo)
        {
            gtLogger.LogWarning("game", "giving all rewards on an event promo. This should only be used for purchase-type promos.");
        }
        else if (promoType == PromoTypes.Clothing)
        {
            // For clothing type promos, set their event progress to -1 as that's how we know they're done
            currentEventProgress = -1;
            // This uses the PromoManager from GameManager, not the promoManager field.
            GameManager.Instance.GetGtComponent<PromoManager>().UpdateSavedPromo(this);
        }

        List<string> giftBoxes = new List<string>();
        foreach (PromoReward reward in rewards)
        {
            if (reward != null)
            {
                // Granted regardless of the threshold. Any reward already earned through progress
                // is granted again.
                if (promoManager != null)
                {
                    promoManager.GivePromoReward(reward, dropCurrency, PromoType, CurrentEventProgress, PromoID);
                }
                if (reward.RewardType == PromoRewardTypes.Giftbox)
                {
                    giftBoxes.Add(reward.StringValue1);
                }
            }
        }

        if (giftBoxes.Count > 0 && promoManager != null)
        {
            promoManager.OpenGiftboxes(null, giftBoxes.ToArray());
        }

        return giftBoxes.Count > 0;
    }
    /// <summary>
    /// Opens the promo window for this promo when clicking on the event popIn ui only
    /// </summary>
    private void OpenPromoWindow()
    {
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        uiManager.OpenScreen("Promos", this.promoID, string.Empty);
    }

    /// <summary>
    /// Returns the rewards whose Cost is at or below the current progress. Because rewards are kept
    /// sorted, this is always a prefix of the list.
    /// </summary>
    private List<PromoReward> GetEarnedRewards()
    {
        List<PromoReward> earnedRewards = new List<PromoReward>();

        foreach (PromoReward reward in rewards)
        {
            if (reward != null)
            {
                if (currentEventProgress >= reward.Cost)
                {
                    earnedRewards.Add(reward);
                }
            }
        }

        return earnedRewards;
    }
}
