using UnityEngine;
using UnityEngine.UI;
using pellaNo.UI;
using System;
using System.Collections.Generic;

/**
 * A GiftboxUI handles displaying one of the separate gift bundles available
 * for purchase.
 */
public class GiftboxUI : MonoBehaviour {
    // Serialized data and UI elements:
    [SerializeField] private GiftItemUI giftContentsPrefab;
    [SerializeField] private Transform giftItemContainer;
    [SerializeField] private GameObject buyButton;  // Reference to button GameObject
    [SerializeField] private GameObject selectCircle;
    [SerializeField] private GameObject pointer;    // Pointer for IAP when Promos are sold
    [SerializeField] private GameObject greyPlate;
    [SerializeField] private gtUIText buttonText;
    [SerializeField] private gtUIText buttonText2;
    [SerializeField] private gtUIText costText;
    [SerializeField] private gtUIText costText2;
    [SerializeField] private GameObject gemsGroup;
    [SerializeField] private GameObject gemsGroup2;
    [SerializeField] private gtImage giftboxTopImage;
    [SerializeField] private gtImage giftboxBotImage;
    [SerializeField] private gtImage stickerImage;
    [SerializeField] private gtImage nextItemImage;     // The next image in sequence to be shown
    [SerializeField] private gtUIText progressText;
    [SerializeField] private gtImage progressBar;
    [SerializeField] private gtUIText nextText;
    [SerializeField] private Sprite checkImage;
    [SerializeField] private Sprite checkImage2x;
    [SerializeField] private GameObject notificationBounce;
    [SerializeField] private RectTransform backingRect;
    [SerializeField] private gtImage backingImage;
    [SerializeField] private gtUIText timerText;
    [SerializeField] private GameObject timerParent;

    // Private object references:
    private List<GiftItemUI> giftItems = new List<GiftItemUI>();
    private GachaManager gachaManager;
    private gtObjectPooler giftContentsPool;

    // Regular Datafields:
    private string giftboxId;
    private GachaScreen.GiftboxSelectedDelegate callback;
    private int listIndex;
    private bool isOnPromo;

    // Cached data:
    private CustIconCache iconCache;
    private PlacedCharacter placedCharacter;

    private void Awake()
    {
        giftContentsPool = new gtObjectPooler(5, giftContentsPrefab.gameObject, true, true, false);
    }

    // UI init -----------------------------------------------------------------
    public void Init(string giftboxId, GachaManager gachaManager, GachaScreen.GiftboxSelectedDelegate callback, int listIndex, PlacedCharacter placedCharacter)
    {
        // Init may be called again on a reused instance, so the fields are overwritten and the
        // previous item views are hidden before the new ones are built.
        this.giftboxId = giftboxId;
        this.gachaManager = gachaManager;
        this.callback = callback;
        this.listIndex = listIndex;
        this.placedCharacter = placedCharacter;

        // Hidden items stay in the pool for reuse; clearing the list keeps CreateItems from adding
        // to a stale set.
        if (giftItems != null) {
            foreach (GiftItemUI i in giftItems) {
                i.gameObject.SetActive(false);
            }
            giftItems.Clear();
        }

        // Cache data
        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        // Set the sticker image
        if (iconCache != null) {
            // The sticker icon comes from the giftbox item chosen by GetStickerId; a missing
            // giftbox or item key throws here rather than leaving the sticker blank.
            Sprite giftboxIcon = iconCache.GetIconFromCache(gachaManager.Data.Giftboxes[giftboxId].GiftboxItems[gachaManager.GetStickerId(giftboxId)].ItemIcon);
            if (giftboxIcon != null) {
                this.stickerImage.sprite = giftboxIcon;
            }

            // Get the next item in the sequence, and set the UI to display it
            GachaDataManager.GiftboxItem nextItem = gachaManager.GetNextItem(giftboxId);

            // Without a next item, the icon, progress bar and progress text keep whatever they
            // showed before.
            if (nextItem != null) {
                // Set the item's icon to be shown
                CustItemIcon nextIcon = GetComponent<CustItemIcon>();
                if (nextIcon != null) {
                    // Sex is passed as null, so the preview icon is picked by item id and icon
                    // only.
                    GachaManager.SetGiftboxIcon(nextIcon, nextItem.ItemId, nextItem.ItemIcon, null); // ignore sex since we don't preview it
                }

                // Set the progress bar and text with current progress
                GachaManager.GiftboxProgress progress = gachaManager.CurrentGiftboxProgress[giftboxId];
                if (progress != null) {
                    int currentProgress = progress.Progress;
                    progressText.SetText(string.Format("{0}/{1}", currentProgress, nextItem.Threshold));
                    // Both values are cast to float, so 3 of 4 gives 0.75 instead of integer
                    // division giving 0. A threshold of zero gives infinity or NaN.
                    progressBar.fillAmount = (float)currentProgress / (float)nextItem.Threshold;
                }
            }

            // Get the giftbox icon and set it
            string im = gachaManager.Data.Giftboxes[giftboxId].GiftboxIcon;
            // Top and bottom sprites share the giftbox icon name with "_top" and "_bottom"
            // suffixes; a sprite missing from the cache keeps the prefab's image.
            Sprite newIcon = iconCache.GetIconFromCache(im + "_top");
            if (newIcon != null) {
                giftboxTopImage.sprite = newIcon;
            }
            newIcon = iconCache.GetIconFromCache(im + "_bottom");
            if (newIcon != null) {
                giftboxBotImage.sprite = newIcon;
            }
        }

        // Setup backing image color
        if (backingImage != null) {
            backingImage.color = gtHelpers.Colour_FromHexString(gachaManager.Data.Giftboxes[giftboxId].BackingColor);
        }

        // Setup timer text
        if (timerText != null && gachaManager.Gifter != null) {
            // The remaining seconds are cast to uint, so a negative value wraps to a very large
            // number, fails the check below and hides the timer.
            uint gemSeconds = (uint)gachaManager.Gifter.GetSecondsRemaining(giftboxId);
            // The daily timer length is in hours. For example, 24 hours times 3600 gives 86400
            // seconds, and the multiplication is done as long.
            long timerLength = gachaManager.Data.Giftboxes[giftboxId].DailyTimerLength * (long)gachaManager.Gifter.SecondsInHour;
            // The countdown shows only when the time left fits inside one daily timer length;
            // otherwise the whole timer is hidden.
            if (gemSeconds <= timerLength) {
                string countdown = gtHelpers.SecondsAsDurationString(gemSeconds, false);
                timerText.text = countdown;
                timerParent.SetActive(true);
            } else {
                timerParent.SetActive(false);
            }
        }
    }

    /**
     * If the giftbox was marked as complete in the Player's data, then we need
     *  to display its contents directly here as they may not be in force via
     *  pending Items.
     */
    public void InitComplete(List<GachaDataManager.GiftboxItem> giftboxItems, int highest)
    {
        // Setup visual elements:
        greyPlate.SetActive(true);

        // Complete but still pending means bought and not yet opened, so the button becomes "open"
        // with no gem cost.
        if (gachaManager.PendingGiftboxes.ContainsKey(giftboxId)) {
            // Update button text
            buttonText.SetText("open");
            buttonText2.SetText("open");
            gemsGroup.SetActive(false);
            gemsGroup2.SetActive(false);
            notificationBounce.SetActive(true);
        } else {
            // Completed and nothing pending, so no need for purchase button
            buyButton.SetActive(false);
        }

        nextText.SetText("done");
        progressBar.fillAmount = 1f;
        // Both placeholders use the same argument, so the text reads as full progress, for example
        // "7/7".
        progressText.SetText(string.Format("{0}/{0}", highest));

        // Swap to show a check image instead of the current reward.
        if (gtScreen.Use2xAssets()) {
            nextItemImage.sprite = checkImage2x;
        } else {
            nextItemImage.sprite = checkImage;
        }

        // List contents:
        CreateItems(giftboxItems);
    }

    /**
     * If the giftbox was purchased, but the internal Giftbox progress wasn't
     *  completed, we wouldn't have a complete ItemId to look up. We need instead
     *  to flag the giftbox as complete.
     */
    public void InitProgressComplete(int cost, List<GachaDataManager.GiftboxItem> giftboxItems, int highest)
    {
        // Setup visual elements:
        greyPlate.SetActive(false);

        // The cost is shown even while pending; the gems groups are hidden below in that case.
        costText.text = cost.ToString();
        costText2.text = cost.ToString();

        if (gachaManager.PendingGiftboxes.ContainsKey(giftboxId)) {
            // Update button text
            buttonText.SetText("open");
            buttonText2.SetText("open");
            gemsGroup.SetActive(false);
            gemsGroup2.SetActive(false);
            notificationBounce.SetActive(true);
        } else {
            buttonText.SetText("buy");
            buttonText2.SetText("buy");
            gemsGroup.SetActive(true);
            gemsGroup2.SetActive(true);
            notificationBounce.SetActive(false);
        }

        nextText.SetText("done");
        progressBar.fillAmount = 1f;
        progressText.SetText(string.Format("{0}/{0}", highest));

        // Swap to show a check image instead of the current reward.
        if (gtScreen.Use2xAssets()) {
            nextItemImage.sprite = checkImage2x;
        } else {
            nextItemImage.sprite = checkImage;
        }

        // List contents:
        CreateItems(giftboxItems);
    }

    /**
     * Initialize as an incomplete Giftbox, allowing for purchase/open.
     */
    public void InitIncomplete(int cost, List<GachaDataManager.GiftboxItem> giftboxItems)
    {
        costText.text = cost.ToString();
        costText2.text = cost.ToString();
        greyPlate.SetActive(false);

        // List contents:
        CreateItems(giftboxItems);

        // This is the same open/buy switch as in InitProgressComplete, run after the item views
        // are built.
        if (gachaManager.PendingGiftboxes.ContainsKey(giftboxId)) {
            buttonText.SetText("open");
            buttonText2.SetText("open");
            gemsGroup.SetActive(false);
            gemsGroup2.SetActive(false);
            notificationBounce.SetActive(true);
        } else {
            buttonText.SetText("buy");
            buttonText2.SetText("buy");
            gemsGroup.SetActive(true);
            gemsGroup2.SetActive(true);
            notificationBounce.SetActive(false);
        }
    }

    /**
     * Specific Giftboxes manage the composition of their contents.
     *  See also: CreateItems(), which is ALL the Items that could be in a box.
     */
    public void AddItemsFromGiftbox(GachaDataManager.Giftbox giftbox)
    {
        Player plyr = GameManager.Instance.GetGtComponent<Player>();
        GachaManager mgr = GameManager.Instance.GetGtComponent<GachaManager>();
        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        List<Sprite> iconsInUse = new List<Sprite>();
        List<GachaDataManager.GiftboxItem> itemsToAdd = new List<GachaDataManager.GiftboxItem>();

        // Filter items out based on the Giftbox configuration:
        foreach (GachaDataManager.GiftboxItem giftItem in giftbox.GiftboxItems.Values) {
            // && binds tighter than ||, so this keeps clothes matching the player's sex plus every
            // sticker, whatever its sex.
            if (giftItem.ItemType == GachaDataManager.ItemType.Clothing &&
                giftItem.Sex == plyr.Sex ||
                giftItem.ItemType == GachaDataManager.ItemType.Sticker) {
                // Default Behaviour: if the type matches, we add.
                // Hack: we check for duplicate stickers and skip.
                if (itemsToAdd.Count <= 0 || giftItem.ItemType != GachaDataManager.ItemType.Sticker ||
                    itemsToAdd.Find(delegate(GachaDataManager.GiftboxItem obj) {
                        return obj.ItemType == GachaDataManager.ItemType.Sticker &&
                            obj.ItemIcon == giftItem.ItemIcon;
                })==null) {
                    itemsToAdd.Add(giftItem);
                }
            }
        }

        int highest;
        // Progress completion and giftbox completion are checked separately: the completed giftbox
        // state wins, then full progress, then the incomplete layout.
        bool complete = mgr.IsGiftboxProgressComplete(giftboxId, out highest);

        // Create as appropriate:
        if (mgr.IsGiftboxComplete(giftbox.UniqueId)) {
            InitComplete(itemsToAdd, highest);
        }
        else if (complete) {
            InitProgressComplete(giftbox.OpenCost, itemsToAdd, highest);
        }
        else {
            InitIncomplete(giftbox.OpenCost, itemsToAdd);
        }
    }

    // Button Clicks / Responses ============================================

    public void OnClicked()
    {
        // Promo copies ignore clicks, so selection only ever happens from the regular list.
        if (isOnPromo) {
            // Disable click if this item is on Promo bar
            return;
        }

        selectCircle.SetActive(true);
        pointer.SetActive(true);
        // The circle and pointer are passed on so the screen can deselect them when another box is
        // chosen.
        this.callback(giftboxId, listIndex, selectCircle, pointer);
    }

    public void OnOpenButton()
    {
        GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(giftboxId));
    }

    public void OnBuyButton()
    {
        // If already purchased we can skip directly to the giftbox opener:
        if (gachaManager.PendingGiftboxes.ContainsKey(giftboxId)) {
            OnOpenButton();
            return;
        }

        int cost = gachaManager.Data.Giftboxes[giftboxId].OpenCost;
        // When the player lacks gems, the currency popup is shown and this screen is reopened when
        // the IAP screen closes; nothing is spent here.
        if (!GameManager.Instance.CheckCost("gems", cost)) {
            PopupManager popupMgr = GameManager.Instance.GetGtComponent<PopupManager>();
            IAPScreen.IAPClosedDelegate callBack = delegate {
                GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Gacha", null);
            };
            popupMgr.PopupNotEnoughCurrency("gems", cost, string.Empty, null, callBack, null);
        }
        else if (cost > 0) {
            GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Are you sure?",
                string.Format("This costs {0} K-Gems. Touch the OK button to use them.", cost),
                "OK", "Cancel", delegate(Alert popup) {
                    // Gems are spent and the box unlocked only inside the OK callback; Cancel
                    // changes nothing.
                    GameManager.Instance.GetGtComponent<AnalyticsManager>().LogGiftboxPurchaseEvent(giftboxId, cost);
                    GameManager.Instance.SpendCost("gems", cost);
                    gachaManager.UnlockGiftbox(giftboxId, 1);
                    OnOpenButton();
                }, null, "popup_generic");
        }
        else {
            // A zero-cost box skips the confirmation and unlocks at once.
            gachaManager.UnlockGiftbox(giftboxId, 1);
            OnOpenButton();
        }
    }

    public GameObject SetSelectedCircle(bool selected)
    {
        selectCircle.SetActive(selected);
        return selectCircle;
    }

    public GameObject SetSelectedPointer(bool selected)
    {
        pointer.SetActive(selected);
        return pointer;
    }

    public float GetExtraHeightForComplete()
    {
        // This is the height the buy button takes, including layout spacing, used to size entries
        // where the button is hidden.
        return buyButton.GetComponent<RectTransform>().rect.height + GetComponent<VerticalLayoutGroup>().spacing;
    }

    public void AdjustForPromoUse()
    {
        isOnPromo = true;
        buyButton.SetActive(false);

        // Zero offsets stretch the backing to fill its parent once the buy button is gone.
        backingRect.offsetMin = Vector2.zero;
        backingRect.offsetMax = Vector2.zero;
    }

    // Internal Helpers -----------------------------------------------------

    /**
     * Generate Item UI for the contents of this gift box.
     *  If called from a state that does not return each Item as collected, it
     *  will show an unbroken list of all the Items.
     */
    private void CreateItems(List<GachaDataManager.GiftboxItem> giftboxItems)
    {
        Sprite giftboxCurrencyIcon = null;
        if (iconCache != null) {
            // The currency icon is the sticker item's icon name with "_currency", fetched once and
            // shared by every item view.
            giftboxCurrencyIcon = iconCache.GetIconFromCache(gachaManager.Data.Giftboxes[giftboxId].GiftboxItems[gachaManager.GetStickerId(giftboxId)].ItemIcon+"_currency");
        }
        for (int i = 0; i < giftboxItems.Count; i++) {
            GiftItemUI giftItem = giftContentsPool.GetPooledObject().GetComponent<GiftItemUI>();
            if (giftItem != null) {
                giftItem.DisplayGift(giftboxItems[i], giftboxCurrencyIcon, 
                    gachaManager.CurrentGiftboxProgress[giftboxItems[i].GiftboxId].ItemIsCollected[giftboxItems[i].ItemId]);
                giftItem.gameObject.SetActive(true);
                // The parent is set after activation, and the scale is reset to one in case
                // reparenting altered it.
                giftItem.transform.SetParent(giftItemContainer);
                giftItem.transform.localScale = Vector3.one;
                giftItems.Add(giftItem);
            }
        }
    }
}
