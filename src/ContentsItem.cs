using UnityEngine;
using pellaNo.UI;

/// <summary>
/// General-purpose UI element for representing items in various lists, like gift/reward lists and drop previews.
/// Mostly is an extended version of ClothingItem.
/// </summary>
public class ContentsItem : ClothingItem
{

    // Members ----------------------------------------------------------------

    // The check mark box image.
    [SerializeField] private gtImage completeCheck;

    // The outer checkbox.
    [SerializeField] private gtImage completeBackground;

    // Object for the stylized "x78" element.
    [SerializeField] private GameObject amountParent;

    // Text counter for the amount of an item.
    [SerializeField] private gtUIText amountText;
    
    // Manual setting of the sticker image.
    [SerializeField] private gtImage amountSticker;
    
    // Object for the "Sticker" element.
    [SerializeField] private GameObject amountStickerParent;

    // The number box parent object.
    [SerializeField] private GameObject numberParent;

    // The number box text reference.
    [SerializeField] private gtUIText numberText;

    // A placeholder icon to use or giftboxes that don't have an associated icon.
    [SerializeField] private Sprite giftboxPlaceholder;

    [SerializeField] private CurrencyIcon[] currencyIcons;

    [SerializeField] private Sprite gachaDiamond;
    [SerializeField] private Sprite gachaDiamond2x;


    // Overrides --------------------------------------------------------------

    /// <summary>
    /// Initializes an ContentsItem with a PromoReward.
    /// </summary>
    public override void Init(PromoReward reward, Promo promo)
    {
        // Populate icon.
        if (reward.RewardType == PromoRewardTypes.Clothing)
        {

            base.Init(reward, promo);

        }
        else if (reward.RewardType == PromoRewardTypes.Currency)
        {

            switch(reward.StringValue1)
            {
                case "cash":
                    iconSprite.sprite         = currencyIcons[0].currencyIcon;
                    iconSprite.sprite2x       = currencyIcons[0].currencyIcon2x;
                    break;
                case "gems":
                    iconSprite.sprite         = currencyIcons[1].currencyIcon;
                    iconSprite.sprite2x       = currencyIcons[1].currencyIcon2x;
                    break;
                case "energy":
                    iconSprite.sprite         = currencyIcons[2].currencyIcon;
                    iconSprite.sprite2x       = currencyIcons[2].currencyIcon2x;
                    break;
                case "project":
                    iconSprite.sprite         = currencyIcons[3].currencyIcon;
                    iconSprite.sprite2x       = currencyIcons[3].currencyIcon2x;
                    // The currency icon array is indexed by position, so its inspector order must
                    // match these cases: cash, gems, energy, project, xp, date.
                    break;
                case "xp":
                    iconSprite.sprite         = currencyIcons[4].currencyIcon;
                    iconSprite.sprite2x       = currencyIcons[4].currencyIcon2x;
                    break;
                case "date":
                    iconSprite.sprite         = currencyIcons[5].currencyIcon;
                    iconSprite.sprite2x       = currencyIcons[5].currencyIcon2x;
                    break;
                // An unknown currency id leaves whatever icon was already on the sprite, so a
                // reused cell can show a stale icon.
                default:
                    gtLogger.LogWarning("game", "Invalid currency identifier: " + reward.StringValue1);
                    break;
            }

        }
        else if (reward.RewardType == PromoRewardTypes.Giftbox)
        {

            // The placeholder stays in use when the gacha manager is missing, the giftbox id is
            // unknown or its icon key is blank.
            Sprite giftboxIcon      = giftboxPlaceholder;

            GachaManager gachaManager    = GameManager.Instance.GetGtComponent<GachaManager>();

            if (gachaManager && gachaManager.Data.Giftboxes.ContainsKey(reward.StringValue1))
            {

                string iconKey          = gachaManager.Data.Giftboxes[reward.StringValue1].GiftboxIcon;

                if (!string.IsNullOrEmpty(iconKey))
                {
                    // Giftbox icons are looked up under the icon key with "_drop" appended, for
                    // example "box_a" becomes "box_a_drop".
                    giftboxIcon         = GameManager.Instance.GetGtComponent<CustIconCache>()
                                                             .GetIconFromCache(iconKey + "_drop");
                }
                else
                {
                    gtLogger.LogError("Gacha", 
                        string.Format("Blank giftbox icon string for {0}", gachaManager.Data.Giftboxes[reward.StringValue1].UniqueId));
                }

            }
            else if (gachaManager != null)
            {

                gtLogger.LogError("Gacha", 
                    string.Format("No giftbox found with id: {0}", reward.StringValue1));

            }

            // A cache miss returns null here, and the previous icon is then kept rather than
            // cleared.
            if (giftboxIcon != null)
            {

                // The same sprite fills both resolution slots because the cache returns a single
                // sprite.
                iconSprite.sprite   = giftboxIcon;
                iconSprite.sprite2x = giftboxIcon;

            }

        }
        else if (reward.RewardType == PromoRewardTypes.Sticker)
        {

            // The "StringValue1" contains the name of the icon (same as clothing).
            Sprite stickerSprite = GameManager.Instance.GetGtComponent<CustIconCache>()
                                                      .GetIconFromCache(reward.StringValue1);
            if (stickerSprite != null)
            {

                iconSprite.sprite   = stickerSprite;
                iconSprite.sprite2x = stickerSprite;

            }

        }

        // Populate amount.
        if (reward.Amount > 1)
        {

            // Amounts of 0 or 1 hide the counter, so only amounts such as 78 show as "x78".
            amountParent.gameObject.SetActive(true);
            amountText.text = "x"
                                + reward.Amount;

        }
        else
        {

            amountParent.gameObject.SetActive(false);

        }
        
        // Display sticker amount (similar to amount text, but with a different bg image).
        amountStickerParent.gameObject.SetActive(false);

        // A null promo skips the position number and check mark entirely, and neither is switched
        // off here, so their earlier state remains.
        if (promo != null)
        {
            // Show the rewards number.
            if (promo.PromoType == PromoTypes.EventPromo ||
                promo.PromoType == PromoTypes.Community)
            {
                // Positions are 1-based, so the third reward shows "3"; a reward missing from the
                // list gets no number.
                if (promo.Rewards.Contains(reward))
                {
                    numberParent.SetActive(true);
                    numberText.text = (promo.Rewards.IndexOf(reward) + 1).ToString();
                }

                // Show check mark if complete.
                float progress = promo.GetProgressForReward(reward);
                completeCheck.gameObject.SetActive(false);
                completeBackground.gameObject.SetActive(false);
                if (progress >= 1.0f)
                {
                    var promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
                    if (promoManager != null)
                    {
                        // The alternate check sprite is used for community promos, or for any
                        // event promo while a community promo is active.
                        if (promo.PromoType == PromoTypes.Community || promoManager.GetActivePromo(PromoTypes.Community) != null)
                        {
                            var custIconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
                            if (custIconCache != null)
                            {
                                var completeCheckSprite = custIconCache.GetIconFromCache("check_giftbox_wwf");
                                if (completeCheckSprite != null)
                                {
                                    completeCheck.sprite = completeCheckSprite;
                                    completeCheck.sprite2x = completeCheckSprite;
                                }
                            }
                        }
                    }
                    // The check turns on even if the alternate sprite lookup failed, using the
                    // default sprite.
                    completeCheck.gameObject.SetActive(true);
                    completeBackground.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Sets the amount text, using it instead of a reward amount.
    /// </summary>
    public void SetAmountText(string text)
    {
        // This overrides the text set from the reward amount and forces the counter visible
        // whatever the amount is.
        amountText.text = text;
        amountParent.gameObject.SetActive(true);
        amountStickerParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the amount display: amount text or sticker icon.
    /// </summary>
    public void HideAmount()
    {
        amountParent.gameObject.SetActive(false);
        amountStickerParent.gameObject.SetActive(false);
    }

}
