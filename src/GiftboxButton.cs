/*
 * Drives the gift box button on the bottom bar, whose icon, countdown timer and numeric callout
 * are refreshed every frame from promo and event state. Start caches the scene sprites as defaults
 * and subscribes to the promo manager's event changes, and SetupForNewEvent swaps in a cached
 * event icon when an event changes. Update then chooses among the event icon, the default promo
 * icon and the plain gift box icon, sets the timer from the event or the first sorted promo, and
 * refreshes the callout. A press opens the promo screen, a gift select screen for an event box
 * whose promo is no longer live, or the gacha screen.
 */
using System.Collections.Generic;
using pellaNo;
using pellaNo.UI;
using UnityEngine;

/// <summary>
/// Gifbox button. Will show a promo icon if an event is active.
/// </summary>
public class GiftboxButton : BottomHUDButton
{
    /// <summary>
    /// Both are looked up once in Start. Until then IsCalloutVisible returns false because
    /// promoManager is unset, and Update skips its promo handling.
    /// </summary>
    private PromoManager promoManager;
    private GachaManager gachaManager;

    [SerializeField]
    private Sprite promoSprite;
    [SerializeField]
    private Sprite promoSprite2x;

    /// <summary>
    /// The sprites the icon had in the scene, restored whenever no promo or event applies.
    /// </summary>
    private Sprite giftboxSprite;
    private Sprite giftboxSprite2x;

    [SerializeField]
    private gtImage timerBox;
    [SerializeField]
    private gtUIText timerText;
    [SerializeField]
    private gtUIText calloutText;
    [SerializeField]
    private int calloutFontSize1To9 = 30;
    [SerializeField]
    private int calloutFontSize10Plus = 25;

    private CustIconCache iconCache;

    /// <summary>
    /// The inspector promo sprites. SetupForNewEvent falls back to these after it has overwritten
    /// promoSprite and promoSprite2x with an event icon.
    /// </summary>
    private Sprite defaultPromoSprite;
    private Sprite defaultPromoSprite2x;

    /// <see cref="MonoBehaviour"/>
    protected void Start()
    {
        promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();

        // Cache off default sprites.
        giftboxSprite = this.icon.sprite;
        giftboxSprite2x = this.icon.sprite2x;

        defaultPromoSprite = promoSprite;
        defaultPromoSprite2x = promoSprite2x;

        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        // An event that is already current at startup is applied directly, before the subscription
        // for later changes.
        if (promoManager)
        {
            if (promoManager.CurrentEvent != null)
            {
                SetupForNewEvent(promoManager.CurrentEvent);
            }
            promoManager.OnCurrentEventChanged += SetupForNewEvent;
        }

        //Add OpenGiftboxOrPromo as a callback for ButtonPress
        this.OnButtonPressed = this.OpenGiftboxOrPromo;
    }

    /// <see cref="MonoBehaviour"/>
    protected void OnDestroy()
    {
        // Unsubscribing stops the promo manager from calling SetupForNewEvent on a destroyed
        // button.
        if (promoManager)
        {
            promoManager.OnCurrentEventChanged -= SetupForNewEvent;
        }
    }

    /// <summary>
    /// Only chooses promoSprite and promoSprite2x; Update is what copies them onto the icon. A null
    /// event leaves both sprites as they are.
    /// </summary>
    protected void SetupForNewEvent(PromoManager.PromoEvent currentEvent)
    {
        // Events in their grace period keep the current promo sprites unchanged; one with no icon
        // or the "default" icon shows the default promo sprites.
        if (currentEvent != null 
            && !currentEvent.IsInGracePeriod 
            && !string.IsNullOrEmpty(currentEvent.EventIcon) 
            && currentEvent.EventIcon != "default")
        {
            Sprite newSprite = null;
            // On 2x screens the key with "_2x" appended is tried first. If that is not cached, the
            // plain key is tried.
            if (gtScreen.Use2xAssets())
            {
                newSprite = iconCache.GetIconFromCache(currentEvent.EventIcon + "_2x");
            }
            if (newSprite == null)
            {
                newSprite = iconCache.GetIconFromCache(currentEvent.EventIcon);
            }
            if (newSprite != null)
            {
                // The single sprite found fills both the normal and the 2x slot, so a plain-key
                // fallback is also used on 2x screens.
                this.promoSprite = newSprite;
                this.promoSprite2x = newSprite;
            }
            else
            {
                // Neither key is cached, so the inspector promo sprites come back and a previous
                // event's icon is not kept.
                promoSprite = defaultPromoSprite;
                promoSprite2x = defaultPromoSprite2x;
            }
        }
        else if (currentEvent != null && !currentEvent.IsInGracePeriod)
        {
            promoSprite = defaultPromoSprite;
            promoSprite2x = defaultPromoSprite2x;
        }
    }

    /// <see cref="MonoBehaviour"/>
    protected override void Update()
    {
        // Base Update runs first, so a button that unlocks this frame passes the isLocked check
        // below in the same frame.
        base.Update();

        // Nothing below runs while the button is locked, or before Start has found the promo
        // manager.
        if (this.promoManager && isLocked == false)
        {
            Player thePlayer = GameManager.Instance.GetGtComponent<Player>();

            // The promo branch is taken when a promo is active, or when an event outside its grace
            // period exists for a player who is not a full cheater. Otherwise the plain gift box
            // branch runs.
            if (promoManager.HasActivePromo() ||
                (promoManager.CurrentEvent != null && thePlayer != null && !thePlayer.IsFullCheater && promoManager.CurrentEvent.IsInGracePeriod == false))
            {
                if (thePlayer != null)
                {
                    // Event sprites are used whenever an event exists for a non-cheater. This
                    // includes an event in its grace period, when the outer test passed only
                    // because a promo is active.
                    if (promoManager.CurrentEvent != null && thePlayer.IsFullCheater == false)
                    {
                        // Use downloaded promo icon if possible
                        if (gtScreen.Use2xAssets() == true && (promoSprite2x != null && icon.sprite != promoSprite2x))
                        {
                            // Sprites are reassigned only when they differ, so SetNativeSize runs
                            // on a change rather than every frame.
                            icon.sprite = promoSprite2x;
                            icon.sprite2x = promoSprite2x;
                            icon.SetNativeSize();
                        }
                        else if (gtScreen.Use2xAssets() == false && (promoSprite != null && icon.sprite != promoSprite))
                        {
                            icon.sprite = promoSprite;
                            icon.sprite2x = promoSprite2x;
                            icon.SetNativeSize();
                        }
                    }
                    // Use the default promo icon if player is a full cheater (or event is nil!)
                    else if ((thePlayer.IsFullCheater && promoManager.HasActivePromo()) || promoManager.HasActiveOffer())
                    {
                        // Reached when there is no event or the player is a full cheater. The
                        // default promo sprite is shown for a cheater with an active promo, or for
                        // anyone with an active offer.
                        if (gtScreen.Use2xAssets() == true && icon.sprite != defaultPromoSprite2x)
                        {
                            icon.sprite = defaultPromoSprite2x;
                            icon.sprite2x = defaultPromoSprite2x;
                            icon.SetNativeSize();
                        }
                        else if (gtScreen.Use2xAssets() == false && icon.sprite != defaultPromoSprite)
                        {
                            icon.sprite = defaultPromoSprite;
                            icon.sprite2x = defaultPromoSprite2x;
                            icon.SetNativeSize();
                        }
                        
                        // The icon is turned on again here because the gift box branch below hides
                        // it for a full cheater.
                        icon.gameObject.SetActive(true);
                    }
                }

                // The timer uses the event's end time for a non-cheater whose event is not in
                // grace and has not ended. Otherwise it uses the first entry of
                // GetSortedActivePromos, and with neither it stays 0. For example, an end time of
                // 1000 with the time now at 940 gives 60 seconds.
                uint timeRemaining = 0;
                if (!timerBox.gameObject.activeSelf)
                {
                    timerBox.gameObject.SetActive(true);
                }

                if (thePlayer != null && 
                    !thePlayer.IsFullCheater && 
                    promoManager.CurrentEvent != null && 
                    !promoManager.CurrentEvent.IsInGracePeriod && 
                    promoManager.CurrentEvent.EndTime > gtTime.SecondsSince1970())
                {
                    // The EndTime check above keeps this unsigned subtraction from wrapping below
                    // zero.
                    timeRemaining = promoManager.CurrentEvent.EndTime - gtTime.SecondsSince1970();
                }
                else
                {
                    List<Promo> promos = promoManager.GetSortedActivePromos();
                    if (promos.Count > 0 && promoManager.GetSortedActivePromos()[0].EndTime > gtTime.SecondsSince1970())
                    {
                        timeRemaining = promoManager.GetSortedActivePromos()[0].EndTime - gtTime.SecondsSince1970();
                    }
                }

                this.timerText.text = gtHelpers.SecondsAsDurationString(timeRemaining);
                // A remaining time of zero hides the timer box again, right after it was turned on
                // above.
                if (timeRemaining == 0 && timerBox != null)
                {
                    timerBox.gameObject.SetActive(false);
                }
            }
            else
            {
                // Player is not a cheater and GACHA is not Killswitched
                if (thePlayer != null && !thePlayer.IsFullCheater && !KillSwitchManager.IsKilled("gacha"))
                {
                    // If we have no icon, re-enable it
                    if (icon != null && !icon.gameObject.activeSelf)
                    {
                        this.icon.gameObject.SetActive(true);
                    }

                    // Restores the gift box sprites cached in Start, matched to the current asset
                    // scale.
                    if (gtScreen.Use2xAssets() == true && icon.sprite != giftboxSprite2x)
                    {
                        icon.sprite = giftboxSprite2x;
                        icon.sprite2x = giftboxSprite2x;
                        icon.SetNativeSize();
                    }
                    else if (gtScreen.Use2xAssets() == false && icon.sprite != giftboxSprite)
                    {
                        icon.sprite = giftboxSprite;
                        icon.sprite2x = giftboxSprite2x;
                        icon.SetNativeSize();
                    }
                }
                // Player just became a cheater, so stop showing the gift icon
                else if (icon != null && icon.gameObject.activeSelf)
                {
                    // Reached when there is no player, the player is a full cheater, or gacha is
                    // kill-switched.
                    this.icon.gameObject.SetActive(false);
                }

                // No promo or event applies here, so the countdown is hidden.
                if (timerBox.gameObject.activeSelf)
                {
                    timerBox.gameObject.SetActive(false);
                }
            }

            // Handle callout
            if (this.IsCalloutVisible())
            {
                // The callout is recomputed every frame from live promo and pending gift box
                // counts, not from a saved flag.
                this.ShowCallout();
            }
            else
            {
                this.HideCallout();
            }
        }
    }

    /// <summary>
    /// If there's a promo, open the promo. Otherwise, open the gift box.
    /// </summary>
    private void OpenGiftboxOrPromo()
    {
        PromoManager promoMgr = GameManager.Instance.GetGtComponent<PromoManager>();
        // An active promo takes priority over any gift box and opens the promo screen.
        if (promoMgr && promoMgr.HasActivePromo())
        {
            GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Promos", null);
        }
        else
        {
            // This was a bandaid! Killswitching gacha will disable the event one as well.

            // Stop opening the next gift box. Use same flow as the gacha screen.
            Player thePlayer = GameManager.Instance.GetGtComponent<Player>();
            // When there is no player, the player is a full cheater, or gacha is kill-switched,
            // this press opens no screen at all.
            if (thePlayer != null && !thePlayer.IsFullCheater && !KillSwitchManager.IsKilled("gacha"))
            {
                UIManager ui = GameManager.Instance.GetGtComponent<UIManager>();
                if (promoMgr != null)
                {
                    // Check if we have events. If that is the case, open the signup if the player has enough boxes.
                    foreach (string boxId in gachaManager.PendingGiftboxes.Keys)
                    {
                        // The first pending box that is an event box, with no active promo naming
                        // it, opens the gift select screen for that box and ends the method.
                        bool isEventBox = false;
                        bool isLive = false;
                        // Pending ids not found in the gacha data are skipped.
                        if (gachaManager.Data.Giftboxes.ContainsKey(boxId))
                        {
                            isEventBox = gachaManager.Data.Giftboxes[boxId].IsEventBox;
                            if (isEventBox)
                            {
                                // Check for live event if we have this type of box in the player's inventory.
                                foreach (Promo availablePromos in promoMgr.ActivePromos.Values)
                                {
                                    if (availablePromos.GiftboxId == boxId)
                                    {
                                        isLive = true;
                                        break;
                                    }
                                }
                            }

                            // Event boxes whose promo is still active fall through to the normal
                            // gacha screen.
                            if (isEventBox && !isLive)
                            {
                                ui.OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(boxId, null));
                                return;
                            }
                        }
                    }
                }

                // Go to gacha screen instead! 
                GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Gacha", null);
            }
        }
    }

    protected override void SetLockedState(bool isLocked)
    {
        base.SetLockedState(isLocked);
        
        // The timer box is hidden while locked and shown on unlock. Update hides it again when no
        // timer applies.
        if (this.timerBox && this.timerBox.gameObject)
        {
            this.timerBox.gameObject.SetActive(!isLocked);
        }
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

        // Unlike the base version, this override saves no visibility flag. The shown number is
        // pending gift boxes plus active promos.
        Player thePlayer = GameManager.Instance.GetGtComponent<Player>();

        int cPendingBoxes = 0;
        // Pending boxes count only for a non-cheating player while gacha is not kill-switched. For
        // anyone else, only promos count.
        if (thePlayer != null && !thePlayer.IsFullCheater && !KillSwitchManager.IsKilled("gacha"))
        {
            foreach (int numBoxes in gachaManager.PendingGiftboxes.Values)
            {
                cPendingBoxes += numBoxes;
            }
        }
        // For example, 2 active promos and pending box counts of 3 and 6 give 11, shown in full
        // with the smaller font for counts above 9.
        int totalPromosAndGifts = promoManager.NumActivePromos() + cPendingBoxes;

        if (totalPromosAndGifts > 0)
        {
            if (this.calloutText)
            {
                if (totalPromosAndGifts > 9)
                {
                    this.calloutText.fontSize = calloutFontSize10Plus;
                }
                else
                {
                    this.calloutText.fontSize = calloutFontSize1To9;
                }

                this.calloutText.SetText(totalPromosAndGifts.ToString());
            }
            // A locked button keeps the callout hidden, but its text is still updated.
            if (!this.callout.activeSelf && !isLocked)
            {
                this.callout.SetActive(true);
            }
        }
        else if(this.callout.activeSelf)
        {
            // With nothing to count, the callout hides even though ShowCallout was called.
            this.callout.SetActive(false);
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

        // The base HideCallout also clears the saved flag; this override only turns the object
        // off.
        if (this.callout.activeSelf)
        {
            this.callout.SetActive(false);
        }
    }

    /// <see cref="BottomHUDButton"/>
    public override bool IsCalloutVisible()
    {
        // False until Start has found the promo manager, so calls that come before Start, such as
        // from BottomHUD's Awake, see no callout.
        if (!promoManager)
        {
            return false;
        }
        // True with any active promo or any pending gift box id, even for a player whose boxes
        // ShowCallout would not count.
        return promoManager.HasActivePromo() || gachaManager.PendingGiftboxes.Count > 0;
    }
}
