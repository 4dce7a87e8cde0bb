/*
 * Fills one achievement row from a mastery definition: it shows the name and description, draws
 * the level progress as a bar and a percentage, and lists rewards using items from an object pool
 * created in Awake. Awake must run before SetAchievementItem, because the reward loop draws from
 * that pool. Each call first hides every existing child of the rewards container, then activates
 * one pooled item per reward of the given level. The mastery icon and the callout are updated from
 * the arguments, but the icon is replaced only when a sprite is supplied.
 */
using pellaNo.UI;
using UnityEngine;

public class AchievementItemUI : MonoBehaviour
{
    #region Members
    private MasteryManager.MasteryDef masteryDef;
    private gtObjectPooler rewardObjectPool;
    [SerializeField]
    private GameObject callout;
    #endregion Members

    #region UI Elements
    public Vector2 BasePlateSize;
    public float RewardContainerHeight;
    public gtUIText AchievementName;
    public gtImage ProgressBarFill;
    public gtUIText ProgressText;
    public gtUIText AchievementDescription;
    public GameObject RewardsContainer;
    public QuestRewardUI RewardPrefab;
    public RewardUIItem RewardItemPrefab;
    public gtImage MasteryIcon;
    #endregion UI Elements

    public void Awake()
    {
        // One pool of reward items is shared by every call to SetAchievementItem.
        rewardObjectPool = new gtObjectPooler(1, RewardItemPrefab.gameObject, true, true, false);
    }

    public void SetAchievementItem(MasteryManager.MasteryDef def, string masteryId, int masteryPoints,
                                    bool atMaxLevel, MasteryManager.MasteryLevel levDesc,
                                    Sprite masterySprite, bool calloutActive)
    {
        
        // Hides rows left over from an earlier call, so only this call's rewards stay visible.
        for (int i = 0; i < RewardsContainer.transform.childCount; i++)
        {
            RewardsContainer.transform.GetChild(i).gameObject.SetActive(false);
        }

        AchievementName.SetText(def.name);

        // The percentage comes from the mastery manager for masteryId, not from the masteryPoints
        // argument.
        float progPercent = GameManager.Instance.GetGtComponent<MasteryManager>().GetLevelPercent(masteryId);

        ProgressBarFill.fillAmount = progPercent;
        // The value is truncated rather than rounded, so 0.456 gives 45 and then "45%".
        ProgressText.SetText(((int)(progPercent * 100.0f)).ToString() + "%");
        AchievementDescription.SetText(levDesc.description);
        // At the maximum level no reward rows are added, which leaves the container empty after
        // the hiding loop above.
        if (!atMaxLevel)
        {
            for (int i = 0; i < levDesc.rewards.Count; i++)
            {
                GameObject itemObj = this.rewardObjectPool.GetPooledObject();
                RewardUIItem rewardItemUi = itemObj.GetComponent<RewardUIItem>();
                if (rewardItemUi != null)
                {
                    rewardItemUi.SetRewardIcon(levDesc.rewards[i].Name, false);
                    rewardItemUi.RewardText = string.Format("+{0}", levDesc.rewards[i].Amount);
                }
                itemObj.SetActive(true);
                // Each item is parented under the container and its scale is reset to one, so it
                // matches the container's scale.
                itemObj.transform.SetParent(RewardsContainer.transform);
                itemObj.transform.localScale = Vector3.one;

            }
        }

        // A null sprite keeps whatever icon the row already shows.
        if (masterySprite != null)
        {
            MasteryIcon.sprite = masterySprite;
        }

        callout.SetActive(calloutActive);
    }
}
