/*
 * Lists a gift's contents, either from customization ids resolved through a flash scene or from
 * promo rewards, and on close reports the clothing ids among those rewards. The button and the
 * back key both close the popup. They then call the inherited popup callback and the giftbox
 * callback set by SetGiftboxButtonCallback.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;
using pellaNo.Rendering;

public class GiftContentsPopup : SimplePopup
{
  public delegate void GiftContentsPopupDelegate(GiftContentsPopup popup, string[] giftboxes);
  [SerializeField] private EventRewardUIItem eventRewardPrefab;
  [SerializeField] private Transform eventRewardContainer;
  [SerializeField] private ContentsItem contentsItemPrefab;

  private PromoReward[] rewards;

  private GiftContentsPopupDelegate giftContentsCallback;

  public void SetGiftItems (string[] items, gtFlashScene flashScene)
  {
    CustIconCache cache = GameManager.Instance.GetGtComponent<CustIconCache >();
    foreach (string item in items)
    {
      //flash call to determine sprite item
      Customization cust = flashScene.GetSceneData().GetCustomization(item);
      // Items whose customization icon is not in the cache are skipped, so fewer entries than ids
      // may appear.
      Sprite eventIcon = cache.GetIconFromCache(cust.icon);
      if (eventIcon != null)
      {
        var eventGiftClothing = Instantiate<EventRewardUIItem>(eventRewardPrefab);
        eventGiftClothing.transform.SetParent(eventRewardContainer);
        eventGiftClothing.SetImage(eventIcon);
      }
    }
  }
  
  public void SetGiftItems (PromoReward[] rewards)
  {
    // Kept so that HandleButtonClicked can collect the clothing ids later; the flash-scene
    // overload does not set it.
    this.rewards = rewards;
    foreach (PromoReward reward in rewards)
    {
      // The prefab is cloned as a game object, and its ClothingItem component is initialised with
      // the reward.
      ClothingItem contentsItem = Instantiate<GameObject>(contentsItemPrefab.gameObject).GetComponent<ClothingItem>();
      contentsItem.transform.SetParent(eventRewardContainer.transform);
      contentsItem.Init(reward, null);
    }
  }

  public override void HandleButtonPressed()
  {
    HandleButtonClicked(buttonCallback, giftContentsCallback);
  }

  public override void AndroidClose() {
    HandleButtonPressed ();
  }

  public void SetGiftboxButtonCallback(GiftContentsPopupDelegate onClickCallback)
  {
    giftContentsCallback = onClickCallback;
  }
  
  private void HandleButtonClicked(PopupDelegate callback, GiftContentsPopupDelegate giftCallback)
  {
    if (!IsOpened()) return;

    OnCloseButton ();
    
    if (callback != null)
      callback(this);

    if (giftCallback != null)
    {
      // Only clothing rewards contribute their StringValue1: rewards Clothing "a", gems and
      // Clothing "b" yield ["a", "b"]; with no stored rewards, the callback gets an empty array.
      System.Collections.Generic.List<string> giftItems = new System.Collections.Generic.List<string> ();
      if (rewards != null)
      {
        System.Array.ForEach(rewards, delegate(PromoReward reward){
          if (reward.RewardType == PromoRewardTypes.Clothing)
            giftItems.Add(reward.StringValue1);
        });
      }
      giftCallback(this, giftItems.ToArray());
    }
  }
}
