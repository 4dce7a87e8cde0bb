/*
 * Confirms buying a clothing item. Init shows the price and either the cash or the gems icon, and
 * keeps one callback per button. Each button closes the popup before its callback runs, and the
 * Android back key counts as "no thanks".
 */
using UnityEngine;
using pellaNo.UI;

/// <summary>
/// Asks the player to confirm buying a clothing item for its cash or K-Gems price.
/// </summary>
public class ClothesBuyConfirmPopup : Popup
{
    public delegate void BuyYesDelegate();
    public delegate void NoThanksDelegate();

    [SerializeField] private gtUIText costText = null;
    [SerializeField] private GameObject cashIcon = null;
    [SerializeField] private GameObject gemsIcon = null;

    private BuyYesDelegate buyCallback;
    private NoThanksDelegate noCallback;

    /// <summary>
    /// Either delegate may be null; that button then only closes the popup.
    /// </summary>
    public void Init(int cost, bool costIsGems, BuyYesDelegate buyDelegate, NoThanksDelegate noDelegate)
    {
        buyCallback = buyDelegate;
        noCallback = noDelegate;

        if (costText != null)
        {
            costText.SetText(gtHelpers.FormatNumber(cost));
        }
        if (cashIcon != null)
        {
            // Exactly one icon shows: gems when costIsGems, cash otherwise.
            cashIcon.SetActive(!costIsGems);
        }
        if (gemsIcon != null)
        {
            gemsIcon.SetActive(costIsGems);
        }
    }

    public void HandleBuyButtonPressed()
    {
        // A press before the popup is fully open is ignored, so a double tap cannot buy twice.
        if (!IsOpened())
        {
            return;
        }

        OnCloseButton();

        if (buyCallback != null)
        {
            buyCallback();
        }
    }

    public void HandleNoThanksButtonPressed()
    {
        if (!IsOpened())
        {
            return;
        }

        OnCloseButton();

        if (noCallback != null)
        {
            noCallback();
        }
    }

    public override void AndroidClose()
    {
        HandleNoThanksButtonPressed();
    }
}
