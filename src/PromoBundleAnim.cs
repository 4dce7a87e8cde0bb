using System;
using UnityEngine;

/// <summary>
/// The animated art of a promotion bundle on the promo screen.
/// </summary>
public class PromoBundleAnim : MonoBehaviour
{
    [SerializeField] private Animator animator;

    /// <summary>The art of each currency the bundle can show, by currency id (index).</summary>
    [SerializeField] private GameObject[] currencies;

    /// <summary>
    /// Plays the named animation, showing the promotion's currencies (PromoRewardTypes currency ids).
    /// </summary>
    public void Initialize(string animName, int[] displayedCurrencies)
    {
        for ( int i = 0; i < currencies.Length; i++ )
        {
            if ( currencies[ i ] != null )
            {
                currencies[ i ].SetActive( displayedCurrencies != null && Array.IndexOf( displayedCurrencies, i ) >= 0 );
            }
        }

        gtLogger.Log( "Promos", "Bundle animation {0}, currencies {1}", animName, displayedCurrencies != null ? string.Join( ";", displayedCurrencies ) : string.Empty );
        animator.Play( animName );
    }
}
