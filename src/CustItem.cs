/*
 * Renders one clothing tile on the customization screen and turns taps into select, buy or remove
 * actions. Setup stores the item, its customization, the player and the screen callback. RefreshUI
 * then rebuilds every visible part: selection ring, remove button, level lock, price plate and
 * colours, callout, header and event icons. Purchases pass through a confirmation popup whose
 * confirm calls OnBuyConfirm. The waitForPopup flag blocks further buy attempts until a popup
 * callback or a successful purchase clears it. The screen callback gets a flag that is true only
 * for removal.
 */
using UnityEngine;
using pellaNo.Rendering;
using pellaNo.Objects;
using pellaNo.UI;

public class CustItem : MonoBehaviour 
{
    public CanvasGroup IconGroup;
    public GameObject BuyButton;
    public GameObject SelectedCircle;
    public GameObject XButton;
    public gtImage CostPlate;
    public gtUIText CostText;
    public gtImage CashGtImage;
    public GameObject CashIcon;
    public gtImage GemsGtImage;
    public GameObject GemsIcon;
    public GameObject LockIcon;
    public Sprite DiamondStar1x;
    public Sprite DiamondStar2x;
    public GameObject Callout;
    public GameObject starsContainer;
    public System.Collections.Generic.List<pellaNo.UI.gtImage> stars;
    public Sprite starSprite;
    public Sprite starSprite2x;
    public Sprite diamondSprite;
    public Sprite diamondSprite2x;
    public gtImage eventIcon;

    /// <summary>
    /// Opacity applied to the icon group when the item is above the player's level.
    /// </summary>
    private const float lockedAlpha = .666666f;

    CustScreen.ItemSelectedCallback callback;
    pellaNo.Rendering.Customization customization;
    StoreItem custInfo;
    bool selected;
    bool removable;
    CustomizationHandler customizationHandler;
    Player player;

    CustIconCache iconCache;
    /// <summary>
    /// Set once a buy popup has been shown. While it is true, OnBuyButtonClicked returns at once,
    /// so repeated taps cannot open stacked popups.
    /// </summary>
    bool waitForPopup;

    [SerializeField]
    private Color softCostCol;
    [SerializeField]
    private Color hardCostCol;
    [SerializeField]
    private Color textCol;
    [SerializeField]
    private Color textSelectedCol;
    [SerializeField]
    private gtImage headerIcon;
    [SerializeField]
    private GameObject headerGroup;

    public Customization Customization { get { return customization; } }
    public StoreItem CustInfo { get { return custInfo; } }
    public bool Selected { get { return selected; } }

    public void Setup(Customization customization, StoreItem custInfo, bool removable, CustomizationHandler customizationHander, Player player, CustScreen.ItemSelectedCallback callback)
    {
        this.customization = customization;
        this.custInfo = custInfo;
        this.callback = callback;
        this.removable = removable;
        this.customizationHandler = customizationHander;
        this.player = player;

        RefreshUI();
    }

    public void OnClicked()
    {
        // When CurrentLevelData is null, no level check applies and the item counts as not
        // excluded.
        bool isExcluded = player.Data.CurrentLevelData != null && custInfo.Level > player.Data.CurrentLevelData.Level;
        bool isPurchaseable = !player.CustomizationHandler.IsItemUnlocked(customization.name);

        // A first tap selects the item through the callback. A second tap on a selected tile buys
        // it if it is still locked and within level, or removes it when it is removable.
        if (selected && !removable && !isExcluded && isPurchaseable)
        {
            //buy item
            OnBuyButtonClicked();
        }
        else if (selected && removable)
        {
            //remove item
            OnRemoveButtonClicked();
        }
        else
        {
            //new item
            callback.Invoke(customization, custInfo, false, this);
        }
    }

    public void OnBuyButtonClicked()
    {
        if (waitForPopup)
            return;

        if (player.CanPurchaseItem(custInfo))
        {
            // Cash takes priority over a gem cost when both are set, matching the tile.
            if (custInfo.HardCost != 0 && custInfo.SoftCost <= 0)
            {
                GameManager.Instance.GetGtComponent<PopupManager>().PopupClothesBuy(custInfo.HardCost, true, OnBuyConfirm, ResetWaitForPopup);
            }
            else
            {
                GameManager.Instance.GetGtComponent<PopupManager>().PopupClothesBuy(custInfo.SoftCost, false, OnBuyConfirm, ResetWaitForPopup);
            }
        }
        else if (custInfo.SoftCost > 0)
        {
            PopupManager.Instance.PopupNotEnoughCurrency("cash", custInfo.SoftCost, onClickCallback: ResetWaitForPopup, onIAPCloseCallback: ResetWaitForPopup);
        }
        else
        {
            PopupManager.Instance.PopupNotEnoughCurrency("gems", custInfo.HardCost, onClickCallback: ResetWaitForPopup, onIAPCloseCallback: ResetWaitForPopup);
        }

        // Set after whichever popup above was opened. Each popup is handed ResetWaitForPopup,
        // which clears the flag again.
        waitForPopup = true;
    }

    public void OnBuyConfirm()
    {
        // Only after PurchaseItem succeeds is the item reported to the screen, the tile redrawn
        // and the feedback played.
        if (player.PurchaseItem(custInfo, customizationHandler))
        {
            callback.Invoke(customization, custInfo, false, this);
            RefreshUI();
            var audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
            var analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            // Sounds, analytics and the first-gem flag all sit inside this null check, so they are
            // skipped when no AudioManager is found.
            if (audioManager != null)
            {
                // An item with both costs set plays both sounds and logs both currency sinks.
                if (custInfo.SoftCost > 0)
                {
                    audioManager.PlaySoundById("purchase_with_cash");
                    analytics.LogCurrencySink(custInfo.SoftCost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.SC_SINK, custInfo.Name, custInfo.CategoryId);
                }

                if (custInfo.HardCost > 0)
                {
                    audioManager.PlaySoundById("purchase_with_gems");
                    analytics.LogCurrencySink(custInfo.HardCost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, custInfo.Name, custInfo.CategoryId);
                    var vartable = GameManager.Instance.GetGtComponent<VariableTable>();
                    if (vartable)
                    {
                        vartable.SetValue("first_clothing_gem_purchase", 1);
                    }
                }
            }

            ResetWaitForPopup();
        }
    }

    public void ResetWaitForPopup()
    {
        waitForPopup = false;
    }

    public void OnRemoveButtonClicked()
    {
        bool isShowingRemove = selected && removable;

        if (isShowingRemove)
        {
            callback.Invoke(customization, custInfo, true, this);
        }
    }

    public void SetSelected(bool selected)
    {
        this.selected = selected;

        var uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        // Selecting an item whose callout is visible switches the callout off before the redraw,
        // so RefreshUI then hides it.
        if (uiManager.IsCalloutVisible(custInfo.Name) && selected)
        {
            uiManager.EnableCalloutVisibility(custInfo.Name, false);
        }

        RefreshUI();
    }

    void RefreshUI()
    {
        bool needsPurchase = !customizationHandler.IsItemUnlocked(customization.name);
        bool isExcludedByLevel = false;
        // Level exclusion is only checked for items that still need buying, so an owned item above
        // the player's level shows no lock.
        if (needsPurchase)
        {
            isExcludedByLevel = player.Data.CurrentLevelData != null && custInfo.Level > player.Data.CurrentLevelData.Level;
        }

        XButton.SetActive(selected && removable);
        SelectedCircle.SetActive(selected);
        BuyButton.SetActive(!isExcludedByLevel && needsPurchase && selected);
        // The plate object stays visible for unbought or level-excluded items, but its background
        // image is drawn only while the tile is selected.
        CostPlate.gameObject.SetActive(isExcludedByLevel || needsPurchase);
        CostPlate.enabled = selected;
        LockIcon.SetActive(isExcludedByLevel);
        CashIcon.SetActive(!isExcludedByLevel && needsPurchase && custInfo.SoftCost > 0);
        GemsIcon.SetActive(!isExcludedByLevel && needsPurchase && custInfo.HardCost > 0);
        Callout.SetActive( GameManager.Instance.GetGtComponent<UIManager>().IsCalloutVisible(custInfo.Name));
        IconGroup.alpha = isExcludedByLevel ? lockedAlpha : 1f;

        // Fetched here because AssignEventIcon and AssignHeaderIcon below read it.
        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        //special icon or header icon
        if (headerGroup != null)
        {
            // Header parts are hidden first and shown again only if AssignHeaderIcon finds the
            // sprite, so a redrawn tile does not keep an earlier header.
            headerGroup.SetActive(false);
        }

        if (headerIcon != null)
        {
            headerIcon.gameObject.SetActive(false);
        }

        CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        // Featured items always use the selected text colour for the price text and the currency
        // icons.
        if (engine != null && engine.StoreItemIsFeatured(custInfo))
        {
            CostText.color = textSelectedCol;
            CashGtImage.color = textSelectedCol;
            GemsGtImage.color = textSelectedCol;
        }
        else
        {
            CostText.color = selected ? textSelectedCol : textCol;
            CashGtImage.color = selected ? textSelectedCol : textCol;
            GemsGtImage.color = selected ? textSelectedCol : textCol;
        }

        if (!string.IsNullOrEmpty(custInfo.HeaderIcon))
        {
            AssignHeaderIcon(custInfo.HeaderIcon);
        }


        int softCost = 0;
        int hardCost = 0;
        GiftingEngine giftingEngine = GameManager.Instance.GetGtComponent<GiftingEngine>();
        // While gifting is active, the displayed price switches to the gift costs when the
        // customized character is the player, and to the NPC costs otherwise.
        if (giftingEngine.IsActive)
        {
            if( giftingEngine.CustCharType == CharType.player)
            {
                softCost = custInfo.GiftSoftCost;
                hardCost = custInfo.GiftHardCost;
            }
            else
            {
                softCost = custInfo.NpcSoftCost;
                hardCost = custInfo.NpcHardCost;
            }
            
        }
        else
        {
            softCost = custInfo.SoftCost;
            hardCost = custInfo.HardCost;
        }

        // Price text follows this precedence: level text, then cash, then gems. For example, a
        // locked item with softCost 0 and hardCost 50 gets the hard cost plate colour and the text
        // "50". When no branch matches, the text is left unchanged.
        if (isExcludedByLevel)
        {
            CostText.SetText("lv" + custInfo.Level);
        }
        else if (needsPurchase && softCost > 0)
        {
            CostPlate.color = softCostCol;
            CostText.SetText(softCost.ToString());
        }
        else if (needsPurchase && hardCost > 0)
        {
            CostPlate.color = hardCostCol;
            CostText.SetText(hardCost.ToString());
        }

        // The event icon starts hidden. An uncollected giftbox reward shows the giftbox icon name
        // with "_drop" appended; otherwise the item's special icon is shown, if it has one.
        eventIcon.gameObject.SetActive(false);
        //event special icon
        var gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
        var giftboxItem = gachaManager.GetGiftboxItem(custInfo.Name);
        if( giftboxItem != null)
        {
            var progress = gachaManager.CurrentGiftboxProgress[giftboxItem.GiftboxId];
            if (!progress.ItemIsCollected[giftboxItem.ItemId])
            {
                AssignEventIcon(gachaManager.Data.Giftboxes[giftboxItem.GiftboxId].GiftboxIcon + "_drop");
            }
            else if(!string.IsNullOrEmpty(custInfo.SpecialIcon))
            {
                AssignEventIcon(custInfo.SpecialIcon);
            }
        }
        else if(!string.IsNullOrEmpty(custInfo.SpecialIcon))
        {
            AssignEventIcon(custInfo.SpecialIcon);
        }
    }

    void AssignEventIcon(string iconName)
    {
        Sprite icon = iconCache.GetIconFromCache(iconName);
        // Nothing changes when the sprite is not in the cache, so the icon stays hidden from
        // RefreshUI.
        if (eventIcon != null && icon != null)
        {
            eventIcon.sprite = icon;
            // The same sprite also fills the 2x slot.
            eventIcon.sprite2x = eventIcon.sprite;
            eventIcon.gameObject.SetActive(true);
        }
    }

    void AssignHeaderIcon(string iconName)
    {
        Sprite icon = iconCache.GetIconFromCache(iconName);
        if (headerIcon != null && icon != null)
        {
            headerIcon.gameObject.SetActive(true);
            headerIcon.sprite = icon;
            headerIcon.sprite2x = headerIcon.sprite;
        }

        // The header group is turned on only when a sprite was found.
        if (headerGroup != null && icon != null)
        {
            headerGroup.SetActive(true);
        }
    }
}
