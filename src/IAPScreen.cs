/*
 * Drives the in-app purchase screen: a row of filter tabs, a scrolling list of IAPItem tiles and
 * the purchase flow they start. Opening calls SetFilter directly, while tab presses go through
 * SetFilter(int), which records the filter and plays the close animation. When that animation
 * finishes, the list is rebuilt with force. Real-money clicks set isPurchasingIAP until
 * HandleOnIAPStatusChanged clears it; meanwhile filter changes and clicks are ignored and closing
 * is cancelled. Closing leaves purchase mode, shows an ad and fires the one-shot closed callback.
 */
using UnityEngine;
using pellaNo.UI;
using System;
using System.Collections.Generic;
using pellaNo.IAP;
using UnityEngine.UI;

// Main UI for the in-app purchases menu
public class IAPScreen : UICanvasScreen {

  public delegate void IAPClosedDelegate();

  /// <summary>
  /// Static and one-shot: Shutdown(bool) invokes it and then clears it, so callers must set it
  /// again before each opening.
  /// </summary>
  public static IAPClosedDelegate IAPClosedCallback = null;

  /// <summary>
  /// Inspector entry for an optional tab; HandleUIOpenEvent matches FilterName against
  /// IAPManager.SpecialIAPTabs to skin the tab or hide FilterObject.
  /// </summary>
  [Serializable]
  public class SpecialFilter
  {
    public string FilterName;

    public GameObject FilterObject;

    public gtImage FilterNormal;

    public gtImage FilterSelected;

    public gtImage FilterPressed;

    public gtUIText FilterText;
  }

  /// <summary>
  /// Both curves are looked up by id in Awake from listAnimationCurves.
  /// </summary>
  private TweenerAnimationCurve openListAnimation;

  private TweenerAnimationCurve closeListAnimation;

  [SerializeField]
  private GameObject listAnimationCurves = null;

  [SerializeField]
  private IAPItem iapItemPrefab = null;

  [SerializeField]
  private GameObject iapItemContainer = null;

  [SerializeField]
  private pellaNo.UI.gtToggle[] filterToggles = null;

  [SerializeField]
  private ScrollRect scrollRect = null;

	[SerializeField] 
	private gtUIText adRemoveText = null;

  [SerializeField]
  private List<SpecialFilter> specialFilters = new List<SpecialFilter>();

  [SerializeField]
  private gtImage specialIcon = null;

  public enum FilterType {
    KGems,
    Cash,
    Energy,
    Droplets,
    GiftBoxes,
    Promos
  }

  /// <summary>
  /// Null until the first filter is set; SetFilter(int) writes it before the close animation ends
  /// so SetFilterAfterClose can read it.
  /// </summary>
  private FilterType? currentFilter = null;

  private IAPManager iapMan;

  /// <summary>
  /// True from the start of a real-money purchase until the IAPManager status callback arrives.
  /// </summary>
  private bool isPurchasingIAP = false;

  /// <summary>
  /// Wires the close curve to rebuild the list when it finishes and puts IAPManager into purchase
  /// mode, which Shutdown undoes. It also sets the bottom HUD button to Done with OnBackButton and
  /// preloads three video ads.
  /// </summary>
  protected override void Awake() {
    base.Awake();

    openListAnimation = TweenerAnimationCurve.FindTweenerAnimationCurveById("list_open", listAnimationCurves);

    closeListAnimation = TweenerAnimationCurve.FindTweenerAnimationCurveById("list_close", listAnimationCurves);
    closeListAnimation.onFinished = this.SetFilterAfterClose;

    this.iapMan = GameManager.Instance.GetGtComponent<IAPManager>();
    if (this.iapMan != null) {
      this.iapMan.EnterIAPPurchaseMode(true);
    }

    BottomHUD.BottomHubButtonPressed onBackPressed = this.OnBackButton;
    BottomHUD.UpdateOkButton(true, "Done", 0, 0, 0, null, onBackPressed);

    if (AAds_Wrapper.Instance != null) {
      AAds_Wrapper.Instance.PreloadVideoAd("Cash");
      AAds_Wrapper.Instance.PreloadVideoAd("K-Gems");
      AAds_Wrapper.Instance.PreloadVideoAd("Energy");
    }
  }

  /// <summary>
  /// Hides any active object named button_restore each time the screen is enabled.
  /// </summary>
  protected void OnEnable() {
    GameObject button_restore = GameObject.Find("button_restore");
    if (button_restore != null) {
      button_restore.SetActive(false);
    }
  }

  /// <summary>
  /// Rebuilds the list for a filter: it clears old tiles, records promo flags, shows or hides the
  /// ad-removal text and special icon, then instantiates one tile per product. It returns early
  /// while a purchase is pending, or when the filter is already current unless force is set.
  /// </summary>
  public void SetFilter(FilterType filter, bool playOpenAnimation = true, bool force = false) {
    if (this.isPurchasingIAP || (!force && this.currentFilter.HasValue && this.currentFilter.Value == filter)) {
      return;
    }

    // Scrolls back to the top so the new list starts at its first item.
    this.scrollRect.verticalNormalizedPosition = 1;

    this.currentFilter = filter;
    this.UpdateFilterToggles((int)filter);

    // Unity's Destroy takes effect at the end of the frame, so childCount does not shrink while
    // this loop runs.
    for (int i = 0; i < this.iapItemContainer.transform.childCount; i++) {
      Destroy(this.iapItemContainer.transform.GetChild(i).gameObject);
    }

    PromoManager promoMan = GameManager.Instance.GetGtComponent<PromoManager>();
    VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();

    // Filters without a case here, GiftBoxes and Promos, fall back to Cash products.
    IAPProduct.ProductType productType = IAPProduct.ProductType.Cash;
    switch (filter) {
      case FilterType.Cash:
        // Opening the Cash or K-Gems tab sets a flag variable when the promo manager allows free
        // offers for that currency.
        if (promoMan.CanSeeFreeOtherOffers("cash")) {
          varTable.SetValue("opened_cash_iap", 1);
        }

        productType = IAPProduct.ProductType.Cash;
        break;
      case FilterType.KGems:
        if (promoMan.CanSeeFreeOtherOffers("gems")) {
          varTable.SetValue("opened_gems_iap", 1);
        }

        productType = IAPProduct.ProductType.KGems;
        break;
      case FilterType.Energy:
        productType = IAPProduct.ProductType.Energy;
        break;
      case FilterType.Droplets:
        productType = IAPProduct.ProductType.Droplets;
        break;
    }
		
		if (filter == FilterType.Energy) {
			this.adRemoveText.gameObject.SetActive (false);
		} else {
			this.adRemoveText.gameObject.SetActive (true);
		}

    if (filter == FilterType.Droplets && this.specialIcon != null) {
      specialIcon.gameObject.SetActive(true);
    } else {
      specialIcon.gameObject.SetActive(false);
    }

    List<IAPProduct> products = iapMan.GetIAPProducts(productType);
    // productID keys the seen-free-offers variable and the promo check; only Cash, Energy and
    // K-Gems get a key here.
    string productID = String.Empty;
    switch (productType)
    {
    case IAPProduct.ProductType.Cash:
      productID = "cash";
      break;
    case IAPProduct.ProductType.Energy:
      productID = "energy";
      break;
    case IAPProduct.ProductType.KGems:
      productID = "gems";
      break;
    }

    // A stored value of 1 means a free offer for this currency has been listed before.
    bool seenFreeOffer = varTable.GetValue("seen_free_offers_button_" + productID) == 1;

    for (int i = 0; i < products.Count; i++) {
      // A free offer is skipped if it was never seen and the promo manager disallows it. The first
      // time one is listed, the seen flag is stored, so later rebuilds list it without the promo
      // check.
      if (products[i].SetUp == IAPProduct.SetUpType.Free) {
        if (!seenFreeOffer && !promoMan.CanSeeFreeOtherOffers(productID)) {
          continue;
        }
        if (!seenFreeOffer && products[i].SetUp == IAPProduct.SetUpType.Free)
        {
          varTable.SetValue("seen_free_offers_button_" + productID, 1);
        }
      }

      IAPItem item = GameObject.Instantiate(this.iapItemPrefab).GetComponent<IAPItem>();
      // Each tile is parented after Initialize, its scale is reset to one, and its clicks are
      // routed to HandleOnItemClicked.
      item.Initialize(products[i], iapMan, i + 1);
      item.transform.SetParent(this.iapItemContainer.transform);
      item.transform.localScale = Vector2.one;
      item.OnItemClicked += this.HandleOnItemClicked;
    }

    // Opening the screen passes false, so the first list appears without the open animation.
    if (playOpenAnimation) {
      this.openListAnimation.Play();
    }
  }

  /// <summary>
  /// Tab entry point: it stores the new filter and plays the close animation. SetFilterAfterClose
  /// then rebuilds with force, which is needed because currentFilter already equals the new value.
  /// </summary>
  public void SetFilter(int filter) {
    if (this.isPurchasingIAP || (this.currentFilter.HasValue && (int)this.currentFilter.Value == filter)) {
      return;
    }

    this.currentFilter = (FilterType)filter;
    this.closeListAnimation.Play();
  }

  public override string ScreenName {
    get {
      return "IAP";
    }
  }

  protected override void HandleUIOpenEvent(object data) {
    // The open event data must be a boxed int holding a FilterType value.
    this.SetFilter((FilterType)((int)data), false, false);
    Player player = GameManager.Instance.GetGtComponent<Player>();
    CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

    // A special tab is skinned only if IAPManager defines it and the player's level has reached
    // its LevelLock; otherwise its object is hidden.
    foreach (SpecialFilter filter in specialFilters)
    {
      if (iapMan.SpecialIAPTabs.ContainsKey(filter.FilterName))
      {
        IAPManager.SpecialIAPTab tab = iapMan.SpecialIAPTabs[filter.FilterName];

        if (player.Data.CurrentLevel >= tab.LevelLock)
        {
          Sprite iconSprite = iconCache.GetIconFromCache(tab.IconImageName);

          if (iconSprite != null)
          {
            filter.FilterNormal.sprite = iconSprite;
          }

          // Selected and pressed states use the same icon name with "_down" appended, e.g. icon
          // "x" looks up "x_down".
          string name = "_down";
          iconSprite = null;
          iconSprite = iconCache.GetIconFromCache(tab.IconImageName + name);

          if (iconSprite != null)
          {
            filter.FilterSelected.sprite = iconSprite;
            filter.FilterPressed.sprite = iconSprite;
          }

          filter.FilterText.text = tab.IconText;

          if (!string.IsNullOrEmpty(tab.SpecialIconName))
          {
            iconSprite = iconCache.GetIconFromCache(tab.SpecialIconName);

            if (iconSprite != null && this.specialIcon != null)
            {
              specialIcon.sprite = iconSprite;
              specialIcon.sprite2x = iconSprite;
              specialIcon.SetNativeSize();
            }
          }
        }
        else
        {
          filter.FilterObject.SetActive(false);
        }
      }
      else
      {
        filter.FilterObject.SetActive(false);
      }
    }

    AdManager adMan = GameManager.Instance.GetGtComponent<AdManager>();
    // Requests an ad for the iap placement; Shutdown() shows it when the screen closes.
    adMan.FetchMoPubAd("iap");
  }

  /// <summary>
  /// While a purchase is pending, the close is cancelled. Otherwise the screen waits for its close
  /// only when the opening screen is MostFollowed.
  /// </summary>
  protected override void HandleUICloseEvent(string openingScreen = "")
  {
    if (this.isPurchasingIAP)
    {
      CancelShutdown();
      return;
    }

    bool waitForClose = !string.IsNullOrEmpty(openingScreen) && openingScreen == "MostFollowed";
    Shutdown(waitForClose);
  }

  public override void OnBackButton() {
    BottomHUD.UpdateOkButton(false);

    // Start the closing animation
    Shutdown();
  }

  public override void AndroidClose()
  {
    this.OnBackButton();
  }

  /// <summary>
  /// After the base shutdown, fires IAPClosedCallback at most once and clears it.
  /// </summary>
  protected override void Shutdown(bool waitForClose)
  {
    base.Shutdown(waitForClose);

    if (IAPClosedCallback != null)
    {
      IAPClosedCallback();
      IAPClosedCallback = null;
    }
  }

  /// <summary>
  /// Leaves the IAP purchase mode entered in Awake and shows the ad fetched on open.
  /// </summary>
  protected override void Shutdown() {
    base.Shutdown();

    if (this.iapMan != null) {
      this.iapMan.EnterIAPPurchaseMode(false);
    }

    GameManager.Instance.GetGtComponent<AdManager>().ShowMoPubAd();
  }

  /// <summary>
  /// Attaches the status listener before starting; BeginPurchase gets null because no single
  /// product is bought. This path does not set isPurchasingIAP.
  /// </summary>
  public void OnRestorePurchasesButton() {
    this.iapMan.OnIAPStatusChanged += this.HandleOnIAPStatusChanged;
    this.iapMan.BeginPurchase(null);
    this.iapMan.RestorePurchases();
  }

  private void HandleOnItemClicked(IAPItem item) {
    if (this.isPurchasingIAP) {
      return;
    }

    PopupManager popup = GameManager.Instance.GetGtComponent<PopupManager>();

    // This check comes before every branch, so gem-priced Energy and free offers also need
    // payments enabled.
    if (!this.iapMan.CanMakePayments()) {
      popup.PopupSimple("Purchase", "Unable to make purchases at this time. Please try again.", "ok");
      return;
    }

    // Free tiles open the free-offers popup keyed by currency, with gems as the default for any
    // type other than Cash and Energy.
    if (item.Product.SetUp == IAPProduct.SetUpType.Free) {
      string filter = "gems";
      if (item.Product.Product == IAPProduct.ProductType.Cash) {
        filter = "cash";
      }
      else if (item.Product.Product == IAPProduct.ProductType.Energy)
      {
        filter = "energy";
      }

      popup.PopupFreeOffers(filter);
    } else {
      Player player = GameManager.Instance.GetGtComponent<Player>();

      if (item.Product.Product == IAPProduct.ProductType.Energy) {
        // Energy costs gems. If the balance is short, the popup offers to switch to the K-Gems
        // tab, forcing the rebuild.
        if (player.Data.GetValue("gems") < (int)item.Product.Cost) {
          popup.PopupNotEnoughCurrency("gems", (int)item.Product.Cost, string.Empty, null, null, delegate() {
            this.SetFilter(FilterType.KGems, true, true);
          });
        } else {
          string msg = string.Format("Would you like to spend {0} K-Gems for {1} Energy?", (int)item.Product.Cost, item.Product.Amount);
          popup.PopupAlert("Purchase", msg, "yes", "no", delegate(Alert popup2) {
            // Energy is redeemed only when the player confirms; isPurchasingIAP is not involved in
            // this path.
            item.Product.Redeem(player);
          });
        }
        return;
      }

      // The flag is set and the listener attached before BeginPurchase, so a status reported
      // during that call is still handled.
      this.isPurchasingIAP = true;
      this.iapMan.OnIAPStatusChanged += this.HandleOnIAPStatusChanged;

      this.iapMan.BeginPurchase(item.Product);

      Dictionary<string, object> playerData = new Dictionary<string, object>();
      AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
      // The analytics id is the text after the last dot of ProductId, e.g. "a.b.pack1" gives
      // "pack1"; an id with no dot is used whole.
      string iapId = item.Product.ProductId.Substring(item.Product.ProductId.LastIndexOf(".") + 1);
      analyticsManager.AddPlayerData(playerData);
      analyticsManager.LogEvent(iapId,
                                "IAP",
                                "IAP_ADD_CURRENCY_CLICKED",
                                null,
                                GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel,
                                0,
                                playerData);
    }
  }

  /// <summary>
  /// Ends a pending purchase: it clears the flag, detaches itself and calls EndPurchase. Only
  /// Failed and RestoreSuccess show a popup.
  /// </summary>
  private void HandleOnIAPStatusChanged(Status status, IAPProduct relatedProduct) {
    this.isPurchasingIAP = false;

    PopupManager popup = GameManager.Instance.GetGtComponent<PopupManager>();

    this.iapMan.OnIAPStatusChanged -= this.HandleOnIAPStatusChanged;
    this.iapMan.EndPurchase();

    if (status == Status.Failed) {
      popup.PopupSimple("Purchase", "Unable to complete your transaction. Please try again later.", "ok");
    } else if (status == Status.RestoreSuccess) {
      popup.PopupSimple("Purchase", "Your purchases were successfully restored.", "ok");
    }
  }

  /// <summary>
  /// Close-animation finish handler; it relies on currentFilter having been set by SetFilter(int).
  /// </summary>
  private void SetFilterAfterClose(TweenerAnimationCurve tweener) {
    this.SetFilter(this.currentFilter.Value, true, true);
  }

  /// <summary>
  /// Turns on only the toggle whose index equals the filter's enum value, so toggle order must
  /// match FilterType.
  /// </summary>
  private void UpdateFilterToggles(int toggleIndex) {
    for (int i = 0; i < this.filterToggles.Length; i++) {
      this.filterToggles[i].isOn = i == toggleIndex;
    }
  }
}
