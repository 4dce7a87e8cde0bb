/*
 * Sets up a reward's icon based on its reward type, and responds when the reward is triggered. In
 * Awake, a "promoEvent" reward takes the active event promo's currency icon from the icon cache,
 * tries a "_2x" variant first on 2x-asset screens, and destroys itself when no event promo is
 * active. Initialize swaps in a giftbox's "_drop" icon when ExtraData names a known giftbox. When
 * triggered, the reward reports its type, value and extra data to the reward manager, spawns a
 * text halo showing "+value" at the icon, and starts the top HUD's energy ticker animation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;



// Holds and handles a reward.

public class RewardObject : pellaNo.Rendering.gtRewardObject
{
    /// <summary>
    /// The 1x and 2x sprites and the color are handed to the text halo spawned in OnTriggered.
    /// </summary>
    public Sprite textHaloIcon;
    public Sprite textHaloIcon2x;
    public Color textHaloColor;

    public override void Awake()
    {
        base.Awake();

        PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        if (promoManager && RewardType == "promoEvent" && iconImage)
        {
            Promo evePromo = promoManager.GetActiveEventPromo();
            if (evePromo == null)
            {
                // Without an active event promo no currency icon can be looked up, so the object
                // is destroyed and the return skips the rest of Awake.
                Destroy(gameObject);
                return;
            }

            Sprite currencyIcon = null;
            if (gtScreen.Use2xAssets())
            {
                currencyIcon = iconCache.GetIconFromCache(evePromo.EventCurrencyIcon + "_2x");
            }

            // If its not a 2x device or we didnt find a 2x asset (we're missing it for hwd), use 1x icon
            if (currencyIcon == null)
            {
                currencyIcon = iconCache.GetIconFromCache(evePromo.EventCurrencyIcon);
            }

            if (currencyIcon != null)
            {
                iconImage.sprite = currencyIcon;
                iconImage.SetNativeSize();
            }
            else
            {
                gtLogger.LogWarning("game", "No event currency icon found: " + evePromo.EventCurrencyIcon);
            }
        }
    }

    public override void Initialize(int amount, string rewardType, RewardTriggered triggerCallback, string extraData)
    {
        base.Initialize(amount, rewardType, triggerCallback, extraData);
		if(RewardType == "giftbox")
		{
            GachaManager gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
            CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
            // The ContainsKey check keeps the indexer below from throwing for an unknown ExtraData
            // key. A missing cache, manager or data keeps the base icon.
            if(iconCache != null && gachaManager != null && gachaManager.Data != null && gachaManager.Data.Giftboxes.ContainsKey(ExtraData))
            {
                GachaDataManager.Giftbox gb = gachaManager.Data.Giftboxes[ExtraData];
                if(gb != null)
                {
                    // For an icon named star, the lookup key is "star_drop". A cache miss keeps
                    // the current sprite.
                    Sprite giftboxSprite = iconCache.GetIconFromCache(gb.GiftboxIcon + "_drop");
                    if (giftboxSprite != null)
                    {
                        iconImage.sprite = giftboxSprite;
                        iconImage.SetNativeSize();
                    }
                }
            }
		}
    }

    protected override void OnTriggered()
    {
        base.OnTriggered();

        RewardManager rewardManager = GameManager.Instance.GetGtComponent<RewardManager>();
        rewardManager.OnTriggered(RewardType, Value, ExtraData);

        TextHalo halo = Instantiate(rewardManager.textHaloPrefab);
        // A Value of 5 is shown as "+5", starting from the icon's world position.
        halo.Initialize(iconImage.transform.position, "+" + Value.ToString(), textHaloColor, textHaloIcon, textHaloIcon2x);

        GameManager.Instance.GetGtComponent<UIManager>().GetUIObjectComponent<TopHUD>().TriggerEnergyTickerAnimation();
	}
}
