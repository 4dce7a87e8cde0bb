/*
 * Draws one customization option in a list: icon, a price or level badge, lock icon, selected
 * indicator, buy button and callout. SetUp fills all of these from the option and the player's
 * level; SetSelected then reflects whether the option is equipped and owned. Clicks go through
 * IsLocked, which shows a popup and blocks the selection and buy callbacks while the player's
 * level is below the requirement. Subclasses replace SetIcon to load icons another way.
 */
using pellaNo.UI;
using UnityEngine;
using UnityEngine.UI;

public class SelfieCustOptionCell : MonoBehaviour
{
    public delegate void CellDelegate(SelfieCustOptionCell cell);

    private const string IconResourcesDirectoryFormat = "Selfie/OptionAssets{0}/";

    [SerializeField] protected RawImage iconImage;
    [SerializeField] private AspectRatioFitter aspectRatioFitter;
    [SerializeField] private gtImage unlockReqContainer;
    [SerializeField] private GameObject softCurrencyIcon;
    [SerializeField] private GameObject hardCurrencyIcon;
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private Text unlockReqText;
    [SerializeField] private GameObject selectedIndicator;
    [SerializeField] private GameObject buyButton;
    [SerializeField] private GameObject callout;

    /// <summary>
    /// Hex colour strings converted by gtConvert when the badge is drawn.
    /// </summary>
    private readonly string LowLevelTextCol = "838ca5";

    private readonly string SoftCostCol = "eab96d";
    private readonly string HardCostCol = "e82867";

    public ISelfieCustData CustOption { get; private set; }
    /// <summary>
    /// Reads the indicator's active state, so after SetSelected sticker and chat options report
    /// false.
    /// </summary>
    public bool IsSelected {
        get { return selectedIndicator.activeSelf; }
    }

    private CellDelegate onCellSelected;
    private CellDelegate onBuySelected;

    private Player player;
    private PopupManager popupManager;

    
    public virtual void SetUp(ISelfieCustData custOption, CellDelegate onCellSelected, CellDelegate onBuySelected) {
        CustOption = custOption;
        this.onCellSelected = onCellSelected;
        this.onBuySelected = onBuySelected;

        player = GameManager.Instance.GetGtComponent<Player>();
        popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

        // A level lock takes priority over price: it hides both currency icons and shows the
        // required level.
        bool isLevelLocked = custOption.LevelRequirement > player.Data.CurrentLevel;
        bool hasSoftCost = custOption.SoftCost > 0;
        bool hasHardCost = custOption.HardCost > 0;

        unlockReqContainer.gameObject.SetActive(GameManager.Instance.GetGtComponent<SelfieCustDataSource>().IsOptionLocked(custOption));
        softCurrencyIcon.SetActive(hasSoftCost && !isLevelLocked);
        hardCurrencyIcon.SetActive(hasHardCost && !isLevelLocked);
        lockIcon.SetActive(isLevelLocked);
        string unlockReqVal = "Locked";

        unlockReqText.color = Color.white;
        // For options with no cost only the badge background image is disabled; its text still
        // shows.
        unlockReqContainer.enabled = hasSoftCost || hasHardCost;

        // Requirement 10 at player level 7 gives the text Lv10; otherwise soft cost wins when both
        // are set, so soft 200 with hard 5 shows 200.
        if (isLevelLocked) {
            unlockReqVal = "Lv" + custOption.LevelRequirement;
            unlockReqText.color = pellaNo.Utilities.gtConvert.ConvertStringToColor(LowLevelTextCol);
        } else if (hasSoftCost) {
            unlockReqVal = custOption.SoftCost.ToString();
            unlockReqContainer.Colour = pellaNo.Utilities.gtConvert.ConvertStringToColor(SoftCostCol);
        } else if (hasHardCost) {
            unlockReqVal = custOption.HardCost.ToString();
            unlockReqContainer.Colour = pellaNo.Utilities.gtConvert.ConvertStringToColor(HardCostCol);
        }
        unlockReqText.text = unlockReqVal;

        // Virtual call: a subclass must have prepared its own state before calling base.SetUp.
        SetIcon(custOption);
        // The buy button stays hidden until SetSelected decides on it.
        buyButton.SetActive(false);

        bool shouldShowCallout = GameManager.Instance.GetGtComponent<UIManager>().IsCalloutVisible(CustOption.Id);
        callout.SetActive(shouldShowCallout);
    }

    public void SetSelected(bool isSelected, bool isPurchased) {
        // Sticker and chat options never show the selected indicator, but can still show the buy
        // button.
        if (CustOption.OptionType == SelfieCustDataSource.CustType.Sticker ||
            CustOption.OptionType == SelfieCustDataSource.CustType.Chat)
        {
            selectedIndicator.SetActive(false);
        }
        else
        {
            selectedIndicator.SetActive(isSelected);
        }
        buyButton.SetActive(isSelected && !isPurchased);
        // The price goes once the option is bought (SetUp runs again only for another option).
        unlockReqContainer.gameObject.SetActive(GameManager.Instance.GetGtComponent<SelfieCustDataSource>().IsOptionLocked(CustOption));

        UIManager uiMan = GameManager.Instance.GetGtComponent<UIManager>();
        // The callout is switched off permanently the first time the option is selected.
        if (uiMan.IsCalloutVisible(CustOption.Id) && isSelected)
        {
            uiMan.EnableCalloutVisibility(CustOption.Id, false);
            callout.SetActive(false);
        }
    }

    public void HandleButtonClicked() {
        if (!IsLocked() && onCellSelected != null) {
            onCellSelected.Invoke(this);
        }
    }

    public void HandleBuyButtonClicked() {
        if (!IsLocked() && onBuySelected != null) {
            onBuySelected.Invoke(this);
        }
    }

    protected virtual void SetIcon(ISelfieCustData data) {
        string iconId = data.GetIconIdentifier();
        CustIconCache custIconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        // The _icon variant is tried first, then the plain identifier; on a miss the texture
        // already on iconImage stays.
        Sprite icon = custIconCache.GetIconFromCache(iconId + "_icon");

        if (icon == null) {
            icon = custIconCache.GetIconFromCache(iconId);
        }

        if (icon != null) {
            iconImage.texture = icon.texture;
            // A 256x128 texture gives an aspect ratio of 2.0.
            aspectRatioFitter.aspectRatio = (float) icon.texture.width / icon.texture.height;
        } else {
            gtLogger.LogError("Selfie", "You are missing Icons for selfie customization {0}", iconId);
        }
    }

    /// <summary>
    /// Uses the player cached in SetUp, and shows a popup each time it finds the option locked.
    /// </summary>
    private bool IsLocked() {
        bool isLocked = false;
        if (CustOption.LevelRequirement > player.Data.CurrentLevel) {
            popupManager.PopupSimple("ITEM LOCKED", string.Format("This item is not accessible until you reach at least level {0}.", CustOption.LevelRequirement), "ok", null, "popup_lock", true, false);
            isLocked = true;
        }
        return isLocked;
    }
}
