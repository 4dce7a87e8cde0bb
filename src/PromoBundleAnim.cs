using System;
using UnityEngine;

/// <summary>
/// The animated art of a promotion bundle on the promo screen.
/// </summary>
public class PromoBundleAnim : MonoBehaviour
{
    /// <summary>
    /// Plays the named animation, showing the promotion's currencies (PromoRewardTypes currency ids).
    /// </summary>
    public void Initialize(string animName, int[] displayedCurrencies)
    {
        throw new NotImplementedException();
    }
}
