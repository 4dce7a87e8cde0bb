using UnityEngine;
using pellaNo.Manager;

/// <summary>
/// One tier or item of a promo. Cost is the progress threshold at which it is earned.
/// </summary>
public class PromoReward
{
    private PromoRewardTypes rewardType = PromoRewardTypes.Undefined;
    private int amount = 0;
    private int cost = 0;
    private string stringValue1 = string.Empty;
    private string stringValue2 = string.Empty;
    private string stringValue3 = string.Empty;
    private string stringValue4 = string.Empty;
    private string stringValue5 = string.Empty;

    /// <summary>
    /// Gets or sets the type of the reward.
    /// </summary>
    /// <value>The type of the reward.</value>
    public PromoRewardTypes RewardType { get { return rewardType; } set { rewardType = value; } }

    /// <summary>
    /// Gets or sets the amount of the reward granted.
    /// </summary>
    /// <value>The amount of the reward granted.</value>
    public int Amount { get { return amount; } set { amount = value; } }

    /// <summary>
    /// Gets or sets the cost in progress required to earn this reward.
    /// </summary>
    /// <value>The cost of this reward.</value>
    public int Cost { get { return cost; } set { cost = value; } }

    /// <summary>
    /// Gets or sets the string value 1 of the reward.
    /// </summary>
    /// <value>The string value 1.</value>
    public string StringValue1 { get { return stringValue1; } set { stringValue1 = value; } }

    /// <summary>
    /// Gets or sets the string value 2 of the reward.
    /// </summary>
    /// <value>The string value 2.</value>
    public string StringValue2 { get { return stringValue2; } set { stringValue2 = value; } }

    /// <summary>
    /// Gets or sets the string value 3 of the reward.
    /// </summary>
    /// <value>The string value 3.</value>
    public string StringValue3 { get { return stringValue3; } set { stringValue3 = value; } }

    /// <summary>
    /// Gets or sets the string value 4 of the reward.
    /// </summary>
    /// <value>The string value 4.</value>
    public string StringValue4 { get { return stringValue4; } set { stringValue4 = value; } }

    /// <summary>
    /// Gets or sets the string value 5 of the reward.
    /// </summary>
    /// <value>The string value 5.</value>
    public string StringValue5 { get { return stringValue5; } set { stringValue5 = value; } }

    /// <summary>
    /// An unknown string is logged and leaves the previous type unchanged, so it stays Undefined on
    /// a new reward. Promo.AddReward skips any reward whose type is Undefined.
    /// </summary>
    public void SetRewardType(string rewardTypeString)
    {
        switch (rewardTypeString)
        {
            case "currency":
                rewardType = PromoRewardTypes.Currency;
                break;
            case "clothing":
                rewardType = PromoRewardTypes.Clothing;
                break;
            case "giftbox":
                rewardType = PromoRewardTypes.Giftbox;
                break;
            case "sticker":
                rewardType = PromoRewardTypes.Sticker;
                break;
            default:
                // The message lists only three types, but "sticker" is also accepted.
                gtLogger.LogError("manager", "Invalid Promo Reward Type: " + rewardTypeString + " Supported types are: currency, clothing, giftbox");
                break;
        }
    }
}
