/*
 * Fills and handles one event-progress notification. Init sets the text, a progress count and bar,
 * and a reward image taken from the icon cache. OnClick forwards to an optional callback, and
 * CloseNotification asks the tray to remove this popin.
 */
using UnityEngine;

public class EventPopIn : MonoBehaviour
{
    [SerializeField]
    private pellaNo.UI.gtImage rewardImage = null;

    [SerializeField]
    private pellaNo.UI.gtImage progressBar = null;

    [SerializeField]
    private pellaNo.UI.gtUIText progressText = null;

    [SerializeField]
    private pellaNo.UI.gtUIText eventText = null;

    [SerializeField]
    private CurrencyIcon[] currencyIcons = null;

    [SerializeField]
    private Sprite giftboxPlaceholder = null;

    private EventNotificationClick onClick;

    public string EventText
    {
        get { return eventText.text; }
    }

    public void Init(string achievementText, float current, float target, PromoReward reward, string eventCurrencyIcon, EventNotificationClick onClick = null)
    {
        eventText.text = achievementText;
        // The label truncates both counts to whole numbers, while the bar uses the exact ratio:
        // current 3.7 of target 10 reads "3/10" and fills 0.37.
        progressText.text = ((int)current).ToString() + "/" + ((int)target).ToString();
        progressBar.fillAmount = (float)current / target;
        this.onClick = onClick;

        var cache = GameManager.Instance.GetGtComponent<CustIconCache>();

        // One cached sprite, looked up by eventCurrencyIcon, serves every reward type. When it is
        // null, the image keeps its existing sprite.
        Sprite cachedSprite = cache.GetIconFromCache(eventCurrencyIcon);

        if (reward != null) {
            if (reward.RewardType == PromoRewardTypes.Clothing) {
                var playerScript = GameManager.Instance.GetGtComponent<Player>();

                if (cachedSprite != null) {
                    rewardImage.sprite = cachedSprite;
                    rewardImage.sprite2x = cachedSprite;
                } else {
                    gtLogger.LogWarning("game", "Trying to set clothing icon to null! Using default image. " + eventCurrencyIcon);
                }

            } else if (reward.RewardType == PromoRewardTypes.Currency) {
                // Retrieve the currency iconImageCache
                if (cachedSprite != null) {
                    rewardImage.sprite = cachedSprite;
                    rewardImage.sprite2x = cachedSprite;
                }

            } else if (reward.RewardType == PromoRewardTypes.Generic) {
                // Generic rewards first fall back to the giftbox placeholder, and a cached sprite
                // then overrides it.
                if (giftboxPlaceholder) {
                    rewardImage.sprite = giftboxPlaceholder;
                    rewardImage.sprite2x = giftboxPlaceholder;
                }

                if (cachedSprite != null) {
                    rewardImage.sprite = cachedSprite;
                    rewardImage.sprite2x = cachedSprite;
                }
            } else if (reward.RewardType == PromoRewardTypes.Sticker) {
                if (cachedSprite != null) {
                    rewardImage.sprite = cachedSprite;
                    rewardImage.sprite2x = cachedSprite;
                }
            }
            // Runs for any non-null reward, including types that matched no branch. With a null
            // reward the image is neither changed nor resized.
            rewardImage.SetNativeSize();
        }
    }

    public void OnClick()
    {
        if (onClick != null) {
            onClick();
        }
    }

    public void CloseNotification()
    {
        // Items sit in the tray under EventProgress. The predicate removes only the entry whose
        // object is this one.
        GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems("EventProgress", (GameObject eventPopin) => { return eventPopin == gameObject; });
    }

    public delegate void EventNotificationClick();
}
