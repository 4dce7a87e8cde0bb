/*
 * Shows a single collected gift item. Init builds one contents entry with the item's icon, an
 * optional event icon and its quantity, and collecting or the back key runs the caller's callback
 * before closing.
 */
using UnityEngine;
using pellaNo.UI;
using pellaNo.Manager;

public class EventRewardPopup : Popup
{
  [SerializeField] private ContentsItem contentsItemPrefab;
  [SerializeField] private Transform contentsContainer;

  private string clothingItemId;
  private GiftboxOpenUI.GiftCollected giftCollectedCallback;
  
  public void Init (GachaDataManager.GiftboxItem clothingItem, GiftboxOpenUI.GiftCollected giftCollectedCallback = null)
  {
    clothingItemId = clothingItem.ItemId;
    this.giftCollectedCallback = giftCollectedCallback;
    
    ContentsItem contentsItem = null;
    CustIconCache cache = GameManager.Instance.GetGtComponent<CustIconCache>();
    // The entry is built only when the icon cache, prefab and container all exist; otherwise no
    // entry is made and the quantity step below does nothing.
    if (cache != null && contentsItemPrefab != null && contentsContainer != null) {
      contentsItem = Instantiate (contentsItemPrefab);
      contentsItem.transform.SetParent (contentsContainer);
      contentsItem.transform.localScale = Vector3.one;
      
      if(contentsItem != null) {
        CustItemIcon icon = contentsItem.GetComponent<CustItemIcon>();
        if (icon != null) {
          GachaManager.SetGiftboxIcon(icon, clothingItem.ItemId, clothingItem.ItemIcon);
        }
      }
      
      CustomizationEngine custEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
      if(custEngine != null) {
        // The store item is looked up for the player's sex; an event icon is shown only when the
        // item has a SpecialIcon that is already in the cache.
        StoreItem item = custEngine.GetStoreItem(GameManager.Instance.GetGtComponent<Player> ().Sex, clothingItemId);
        if(item != null && !string.IsNullOrEmpty(item.SpecialIcon)) {
          Sprite eventIcon = cache.GetIconFromCache(item.SpecialIcon);
          if(eventIcon != null) {
            contentsItem.SetEventIconSprite(eventIcon);
          }
        }
      }
    }
    
    if (contentsItem != null)
    {
      // A quantity of 3 shows "x3"; a quantity of 1 or less hides the amount label.
      if (clothingItem.Quantity >= 2) {
        contentsItem.SetAmountText(string.Format("x{0}", clothingItem.Quantity));
      }
      else {
        contentsItem.HideAmount();
      }
    }
  }
  
  public override void AndroidClose ()
  {
    OnCollectClicked();
  }
  public void OnCollectClicked()
  {
    // The optional callback runs before OnCloseButton.
    if (giftCollectedCallback != null)
      giftCollectedCallback();

    OnCloseButton();
  }
}
