/*
 * Offers free currency through a rewarded video or an offer wall, for the currency chosen by
 * SetCurrency, and closes after either choice or the back key.
 */
using UnityEngine;
using pellaNo;
using pellaNo.UI;
using pellaNo.GameSystems.Notification;

public class FreeOffersPopup : Popup
{
  [SerializeField] gtUIText titleText;
  [SerializeField] gtUIText bodyText;
  [SerializeField] GameObject videoOfferButton;

  private string currency;

  public void SetTitle(string text)
  {
    titleText.SetText(text);
  }

  public void SetBody(string text)
  {
    bodyText.SetText(text);
  }

  public void SetCurrency(string text)
  {
    // Only "gems", "cash" and "energy" replace the texts and set the currency; any other value
    // leaves both texts and the stored currency as they were.
    if(text == "gems") {
      titleText.SetText("GET FREE K-GEMS!");
      bodyText.SetText("Get free k-gems by watching a short video or by completing other free offers (These offers do not remove ads).");
      currency = "gems";
    }
    else if(text == "cash") {
      titleText.SetText("GET FREE CASH!");
      bodyText.SetText("Get free cash by watching a short video or by completing other free offers (These offers do not remove ads).");
      currency = "cash";
    }
    else if(text == "energy") {
      titleText.SetText("GET FREE ENERGY!");
      bodyText.SetText("Get free energy by watching a short video or by completing other free offers (These offers do not remove ads).");
      currency = "energy";
    }

    // The video button shows only when a currency has been set and the promo manager allows video
    // offers for it; a fresh popup given "coins" keeps currency null, so the button is hidden.
    if(videoOfferButton != null)
      videoOfferButton.SetActive(!string.IsNullOrEmpty(currency) && GameManager.Instance.GetGtComponent<PromoManager>().CanSeeFreeVideoOffers(currency));
  }

  public void OnNoThanksClicked()
  {
    OnCloseButton();
  }

  public override void AndroidClose()
  {
    OnNoThanksClicked();
  }

  public void OnVideoOfferClicked()
  {
    // The stored currency is passed as SetCurrency left it, which may still be null if no name
    // matched.
    GameManager.Instance.GetGtComponent<AdManager>().ShowRewardedAd(currency);
    OnCloseButton();
  }

  public void OnOtherOffersClicked()
  {
    GameManager.Instance.GetGtComponent<AdManager>().LaunchOfferWall(currency);
    OnCloseButton();
  }
}
