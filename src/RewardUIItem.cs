using UnityEngine;
using pellaNo.UI;

/// <summary>
/// One reward in a list or popup: the reward's icon and its amount text.
/// </summary>
public class RewardUIItem : MonoBehaviour
{
    [SerializeField] private gtImage icon = null;
    [SerializeField] private gtUIText amountText = null;

    private string rewardText = string.Empty;

    /// <summary>The amount text shown beside the icon ("+10").</summary>
    public string RewardText
    {
        get { return rewardText; }
        set
        {
            rewardText = value;
            if (amountText != null)
            {
                amountText.SetText(value);
            }
        }
    }

    /// <summary>
    /// Shows the icon of the named reward ("cash", "gems", "xp", "energy", an item...);
    /// largeIcon false picks the small icon used in lists.
    /// </summary>
    public void SetRewardIcon(string rewardName, bool largeIcon = true)
    {
        if (icon == null)
        {
            return;
        }

        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        Sprite sprite = largeIcon ? null : iconCache.GetIconFromCache(rewardName + "_small");
        icon.sprite = sprite ?? iconCache.GetIconFromCache(rewardName);
    }

    /// <summary>
    /// A reward item made in code (popups without an item prefab): an icon and an amount text.
    /// </summary>
    public static RewardUIItem Create(string rewardName, Transform container)
    {
        GameObject itemObject = new GameObject(rewardName, typeof(RectTransform));
        itemObject.transform.SetParent(container, false);
        RewardUIItem item = itemObject.AddComponent<RewardUIItem>();
        item.icon = new GameObject("icon", typeof(RectTransform)).AddComponent<gtImage>();
        item.icon.transform.SetParent(itemObject.transform, false);
        item.amountText = gtUIText.CreateUIText("amount");
        item.amountText.transform.SetParent(itemObject.transform, false);
        return item;
    }
}
