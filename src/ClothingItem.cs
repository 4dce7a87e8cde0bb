/*
 * Sets up the icon for a promo reward item. Init picks the reward's item string by player sex and
 * passes it to a CustItemIcon on the same object, if there is one. When a promo, an event icon and
 * a non-empty string are all present, Init looks up the store item's special icon in the icon
 * cache and shows it on the event icon. The two setters assign sprites directly without any
 * lookup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using pellaNo.UI;

public class ClothingItem : MonoBehaviour
{
    private Player player;

    [SerializeField] protected gtImage iconSprite;
    [SerializeField] protected gtImage eventIcon; 

    public virtual void Init(PromoReward reward, Promo promo)
    {
        var promoManager = GameManager.Instance.GetGtComponent<PromoManager>();        
        player = GameManager.Instance.GetGtComponent<Player>();
	    string data; 
                       
		// Girls use StringValue2 and every other sex uses StringValue4, so both fields must name
		// the same item for their sex.
		if (player.Sex == Player.SexType.girl)
		{
			data = reward.StringValue2;
		}
		else
		{
			data = reward.StringValue4;
		}

        // Set global icon data.
        CustItemIcon cii = gameObject.GetComponent<CustItemIcon>();
        if (cii != null)
        {
            GachaManager.SetGiftboxIcon(cii, data);
        }

        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		if (promoManager && eventIcon && promo != null && !String.IsNullOrEmpty(data))
		{
            StoreItem storeItem = GameManager.Instance.GetGtComponent<CustomizationEngine>().GetStoreItem(player.Sex, data);
            // A null store item skips the nested check. The event icon then stays as the prefab
            // left it.
            if(storeItem != null)
		    if(!String.IsNullOrEmpty(storeItem.SpecialIcon))
		    {
                Sprite sprite = iconCache.GetIconFromCache(storeItem.SpecialIcon);
		        if (sprite != null)
		        {
		            // Only the slot for the current asset scale gets the cached sprite. The icon
		            // is activated only when the cache returns a sprite.
		            if (gtScreen.Use2xAssets())
		            {
		                eventIcon.sprite2x = sprite;
		            }
		            else
		            {
		                eventIcon.sprite = sprite;
		            }
		     	    eventIcon.gameObject.SetActive(true);
		        }
		     }
		}
    }

    /// <summary>
    /// Filling both slots makes the sprite show at either asset scale. SetNativeSize then resizes
    /// the image to the sprite.
    /// </summary>
    public void SetIconSprite(Sprite sprite)
    {
        iconSprite.sprite = sprite;
        iconSprite.sprite2x = sprite;
        iconSprite.SetNativeSize();
    }

    public void SetEventIconSprite(Sprite sprite)
    {
        eventIcon.sprite = sprite;
        eventIcon.sprite2x = sprite;
        eventIcon.gameObject.SetActive(true);
    }
}
