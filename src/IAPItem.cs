/*
 * Fills one store tile from an IAPProduct and reports taps on it. Initialize stores the product,
 * can spawn a flash-scene animation under the attach point, and picks a value sticker. It then
 * chooses a tint colour, currency icon and cost string by product type, and writes the same amount
 * and cost strings into every label. Which labels are visible decides whether the cost appears as
 * a store price or as a gem cost. OnIAPItemClicked raises OnItemClicked so the owning screen can
 * act on the tap.
 */
using UnityEngine;
using pellaNo;
using pellaNo.UI;
using pellaNo.Objects;
using pellaNo.Rendering;
using IxnefenLocalization;
using pellaNo.Manager;
using pellaNo.UserProfile;
using pellaNo.IAP;
using P31;
using pellaNo.UserStats;
using pellaNo.UserUpdates;
using pellaNo.UserContent;
using pellaNo.Networking;

public class IAPItem : MonoBehaviour {

  [SerializeField]
  private gtImage backgroundImage = null;

  [SerializeField]
  private gtImage titleBackground = null;

  [SerializeField]
  private gtImage buttonOnBg = null;

  [SerializeField]
  private gtImage buttonOffBg = null;

  [SerializeField]
  private gtUIText AmountText = null;

  [SerializeField]
  private gtUIText CostTextOn = null;

  [SerializeField]
  private gtUIText CostTextOff = null;

  [SerializeField]
  private GameObject GemsOn = null;

  [SerializeField]
  private GameObject GemsOff = null;

  [SerializeField]
  private gtUIText GemsCostTextOn = null;

  [SerializeField]
  private gtUIText GemsCostTextOff = null;

  [SerializeField]
  private gtFlashScene IapFlashScenePrefab = null;

  [SerializeField]
  private RectTransform IapAttach = null;

  [SerializeField]
  private gtImage MoreValueImage = null;

  [SerializeField]
  private gtUIText MoreValueText = null;

  [SerializeField]
  private Color cashColour = Color.white;

  [SerializeField]
  private Color energyColour = Color.white;

  [SerializeField]
  private Color gemsColour = Color.white;

  [SerializeField]
  private Color dropletsColour = Color.white;

  [SerializeField]
  private gtImage CurrencyImage = null;

  /// <summary>
  /// Instance created from IapFlashScenePrefab in Initialize; its Animator plays the product's
  /// IconAnim state in each product-type case.
  /// </summary>
  private gtFlashScene iapFlashScene = null;

  /// <summary>
  /// Set by Initialize and read by click handlers to learn which product was tapped.
  /// </summary>
  public IAPProduct Product { get; private set; }

  public delegate void ItemDelegate(IAPItem item);
  /// <summary>
  /// Raised with this tile by OnIAPItemClicked; it stays null until someone subscribes.
  /// </summary>
  public event ItemDelegate OnItemClicked;

  /// <summary>
  /// Each call instantiates another flash scene, so it is meant to run once after the tile is
  /// created.
  /// </summary>
  public void Initialize(IAPProduct product, IAPManager iapMan, int animIndex) {
    this.Product = product;
    string cost = null;
    bool setupFree = product.SetUp == IAPProduct.SetUpType.Free;
    // Free setups show "Get Free" in place of the amount, and later "OK" in place of a price for
    // Cash, K-Gems and Energy.
    string amount = setupFree ? "Get Free" : product.Amount.ToString();

    Animator animator = null;

    // The animator stays null when there is no flash prefab, so every animator.Play below is
    // skipped.
    if (IapFlashScenePrefab) {
      iapFlashScene = GameObject.Instantiate(IapFlashScenePrefab) as gtFlashScene;
      animator = iapFlashScene.GetComponent<Animator>();

      // Scale and position are reset after parenting so the animation sits at the attach point at
      // unit size.
      if (IapAttach) {
        iapFlashScene.transform.SetParent(IapAttach);
        iapFlashScene.transform.localScale = Vector3.one;
        iapFlashScene.transform.localPosition = Vector3.zero;
      }
    }

    // Get the icon cache
    CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

    // Sticker rules run only when both references exist; otherwise an error is logged and the
    // prefab's sticker state is kept.
    if (MoreValueText == null || MoreValueImage == null) {
      gtLogger.LogError("iap", "The IAPItem prefab is missing a reference to MoreValueText or MoreValueObject. Please attach them in the inspector.");
    } else {
      // A positive MoreValue is a percentage shown as text, e.g. 25 gives "25%". Values -1 and -2
      // pick fixed stickers with the text hidden. Droplets products with any other value get their
      // own sticker, and anything else hides the sticker.
      if (product.MoreValue > 0) {
        MoreValueText.SetText(product.MoreValue.ToString() + "%");
        MoreValueImage.gameObject.SetActive(true);

        // Each sprite swap is skipped when the cache or the named icon is missing, leaving the
        // prefab's sprite in place.
        if (iconCache != null) {
          Sprite discountSprite = iconCache.GetIconFromCache("iap_discount_sticker");
          if (discountSprite != null) {
            MoreValueImage.sprite = discountSprite;
            MoreValueImage.sprite2x = discountSprite;
          }
        }
      } else if (product.MoreValue == -1) {
        MoreValueText.gameObject.SetActive(false);

        if (iconCache != null) {
          Sprite bestValueSprite = iconCache.GetIconFromCache("iap_best_value_sticker");
          if (bestValueSprite != null) {
            MoreValueImage.sprite = bestValueSprite;
            MoreValueImage.sprite2x = bestValueSprite;
          }
        }
      } else if (product.MoreValue == -2) {
        MoreValueText.gameObject.SetActive(false);

        if (iconCache != null) {
          Sprite mostPopularSprite = iconCache.GetIconFromCache("iap_most_popular_sticker");
          if (mostPopularSprite != null) {
            MoreValueImage.sprite = mostPopularSprite;
            MoreValueImage.sprite2x = mostPopularSprite;
          }
        }
      } else if (product.Product == IAPProduct.ProductType.Droplets) {
        MoreValueText.gameObject.SetActive(false);

        if (iconCache != null) {
          Sprite dropletsSticker = iconCache.GetIconFromCache("selfie_wwf_3");

          if (dropletsSticker != null) {
            MoreValueImage.sprite = dropletsSticker;
            MoreValueImage.sprite2x = dropletsSticker;
          }
        }
      } else {
        MoreValueImage.gameObject.SetActive(false);
      }
    }

    // Each product type sets the tint of the four backgrounds, the currency icon and the cost
    // string; a type without a case leaves cost null.
    switch (product.Product) {
      case IAPProduct.ProductType.Cash:
        backgroundImage.color = cashColour;
        titleBackground.color = cashColour;
        buttonOnBg.color = cashColour;
        buttonOffBg.color = cashColour;
        // Real-money products show the localised store price from IAPManager unless the setup is
        // free.
        cost = setupFree ? "OK" : iapMan.GetFormattedPrice(product);

        if (iconCache != null) {
          Sprite cashSprite = iconCache.GetIconFromCache("cash_icon");

          if (cashSprite != null) {
            CurrencyImage.sprite = cashSprite;
            CurrencyImage.sprite2x = cashSprite;
            CurrencyImage.SetNativeSize();
          }
        }

        CostTextOn.gameObject.SetActive(true);
        CostTextOff.gameObject.SetActive(true);

        GemsOn.SetActive(false);
        GemsOff.SetActive(false);
        if (animator) {
          animator.Play(product.IconAnim);
        }
        break;
      case IAPProduct.ProductType.KGems:
        backgroundImage.color = gemsColour;
        titleBackground.color = gemsColour;
        buttonOnBg.color = gemsColour;
        buttonOffBg.color = gemsColour;
        cost = setupFree ? "OK" : iapMan.GetFormattedPrice(product);

        if (iconCache != null) {
          Sprite gemsSprite = iconCache.GetIconFromCache("k_icon");

          if (gemsSprite != null) {
            CurrencyImage.sprite = gemsSprite;
            CurrencyImage.sprite2x = gemsSprite;
            CurrencyImage.SetNativeSize();
          }
        }

        CostTextOn.gameObject.SetActive(true);
        CostTextOff.gameObject.SetActive(true);

        GemsOn.SetActive(false);
        GemsOff.SetActive(false);
        if (animator) {
          animator.Play(product.IconAnim);
        }
        break;
      case IAPProduct.ProductType.Energy:
        backgroundImage.color = energyColour;
        titleBackground.color = energyColour;
        buttonOnBg.color = energyColour;
        buttonOffBg.color = energyColour;
        // Energy is bought with gems, so its cost is the raw Cost number, e.g. a Cost of 50 shows
        // "50" in the gem labels.
        cost = setupFree ? "OK" : product.Cost.ToString();

        if (iconCache != null) {
          Sprite energySprite = iconCache.GetIconFromCache("energy_icon");

          if (energySprite != null) {
            CurrencyImage.sprite = energySprite;
            CurrencyImage.sprite2x = energySprite;
            CurrencyImage.SetNativeSize();
          }
        }

        // When not free, the gem-cost widgets are shown and the plain cost texts hidden; a free
        // setup reverses this so "OK" appears as plain text.
        CostTextOn.gameObject.SetActive(setupFree);
        CostTextOff.gameObject.SetActive(setupFree);

        GemsOn.SetActive(!setupFree);
        GemsOff.SetActive(!setupFree);
        if (animator) {
          animator.Play(product.IconAnim);
        }
        break;
      case IAPProduct.ProductType.Droplets:
        backgroundImage.color = dropletsColour;
        titleBackground.color = dropletsColour;
        buttonOnBg.color = dropletsColour;
        buttonOffBg.color = dropletsColour;
        // Droplets always use the store price; there is no free-setup branch here.
        cost = iapMan.GetFormattedPrice(product);
        
        if (iconCache != null) {
          Sprite dropletSprite = iconCache.GetIconFromCache("green_lantern_drop_small");

          if (dropletSprite != null) {
            CurrencyImage.sprite = dropletSprite;
            CurrencyImage.sprite2x = dropletSprite;
            CurrencyImage.SetNativeSize();
          }
        }

        CostTextOn.gameObject.SetActive(true);
        CostTextOff.gameObject.SetActive(true);

        GemsOn.SetActive(false);
        GemsOff.SetActive(false);
        if (animator) {
          animator.Play(product.IconAnim);
        }
        break;
    }

    // All four cost labels get the same string; only the ones enabled above are visible.
    AmountText.SetText(amount);
    CostTextOn.SetText(cost);
    CostTextOff.SetText(cost);
    GemsCostTextOn.SetText(cost);
    GemsCostTextOff.SetText(cost);
  }

  /// <summary>
  /// Public entry point for a click on the tile; it forwards the tap to subscribers such as
  /// IAPScreen.
  /// </summary>
  public void OnIAPItemClicked() {
    if (this.OnItemClicked != null) {
      this.OnItemClicked(this);
    }
  }
}
