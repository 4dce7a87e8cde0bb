/*
 * Popup telling the player they lack a currency. It offers a "get more" button and, optionally, a
 * free button that shows a rewarded ad. Init must run before any click: it fills the texts and
 * stores the Get callback and an optional no-thanks callback. It also picks icons and button tints
 * by currency name and asks the ad wrapper to preload a video for that currency. Close, Android
 * back and Watch Video all go through the overridden OnCloseButton, which fires the no-thanks
 * callback. Get goes straight to the base close instead.
 */
using UnityEngine;
using pellaNo.UI;

public class NotEnoughPopup : Popup
{
    public delegate void NoThanksDelegate();

    [SerializeField] private gtUIText titleText;
    [SerializeField] private gtUIText bodyText;

    // Tap areas
    [SerializeField] private gtImage currencyButtonBaseOn;
    /// <summary>
    /// On and Off variants of each button base get the same tint in Init.
    /// </summary>
    [SerializeField] private gtImage currencyButtonBaseOff;
    [SerializeField] private gtImage freeButtonBaseOn;
    [SerializeField] private gtImage freeButtonBaseOff;

    //Get more button
    [SerializeField] private gtUIText getMoreOnText;
    [SerializeField] private gtImage getMoreOnIconImage;
    [SerializeField] private gtUIText getMoreOffText;
    [SerializeField] private gtImage getMoreOffIconImage;

    //Watch Ad button
    [SerializeField] private GameObject getMoreFreeBtn;
    [SerializeField] private gtUIText getMoreFreeOnText;
    [SerializeField] private gtImage getMoreFreeOnIconImage;
    [SerializeField] private GameObject getMoreFreeOnPlusOne;
    [SerializeField] private gtUIText getMoreFreeOffText;
    [SerializeField] private gtImage getMoreFreeOffIconImage;
    [SerializeField] private GameObject getMoreFreeOffPlusOne;

    [SerializeField] private gtImage topLeftSprite;
    /// <summary>
    /// Energy, cash and gems sprites at normal and 2x scale. Init picks among them by currency name
    /// and Use2xAssets.
    /// </summary>
    [SerializeField] private Sprite enerySprite;
    [SerializeField] private Sprite enerySprite2x;
    [SerializeField] private Sprite eneryTopLeft;
    [SerializeField] private Sprite eneryTopLeft2x;
    [SerializeField] private Sprite cashSprite;
    [SerializeField] private Sprite cashSprite2x;
    [SerializeField] private Sprite cashTopLeft;
    [SerializeField] private Sprite cashTopLeft2x;
    [SerializeField] private Sprite gemsSprite;
    [SerializeField] private Sprite gemsSprite2x;
    [SerializeField] private Sprite gemsTopLeft;
    [SerializeField] private Sprite gemsTopLeft2x;


    /// <summary>
    /// Set at the end of Init. When it is null, closing notifies nobody.
    /// </summary>
    private NoThanksDelegate noThanksCallback;
    private System.Action callback;

    /// <summary>
    /// Kept from Init so the rewarded ad can be requested for this currency.
    /// </summary>
    private string currency;

    public void OnGetClicked()
    {
        // Calling base.OnCloseButton bypasses the override, so a Get click never fires the
        // no-thanks callback. The callback stored by Init is invoked with no null check.
        callback();
        base.OnCloseButton();
    }

    public void OnWatchVideoClicked()
    {
        AdManager ads = GameManager.Instance.GetGtComponent<AdManager>();
        // After the ad request, the overridden close runs, so the no-thanks callback also fires
        // when a video is chosen.
        ads.ShowRewardedAd(currency);
        OnCloseButton();
    }

    public override void OnCloseButton()
    {
        // Init's callback parameter is optional, so this can be null.
        if (noThanksCallback != null)
        {
            noThanksCallback();
        }
        base.OnCloseButton();
    }

    /// <summary>
    /// The Android back key acts like the close button and fires the no-thanks callback.
    /// </summary>
    public override void AndroidClose()
    {
        OnCloseButton();
    }

    /// <summary>
    /// The currencyName value is matched exactly against "energy", "cash" and "gems". The same name
    /// is used as the ad key for showing and preloading.
    /// </summary>
    public void Init(string title, string body, string currencyName, string moreText, string moreFreeText, System.Action callback , NoThanksDelegate onClickCallback = null)
    {
        titleText.SetText(title);
        bodyText.SetText(body);
        this.callback = callback;

        getMoreOnText.SetText(moreText);
        getMoreOffText.SetText(moreText);

        getMoreFreeOnText.SetText(moreFreeText);
        getMoreFreeOffText.SetText(moreFreeText);

        // The free button shows only for non-empty text. The plus-one markers show for any
        // non-null text, so an empty string hides the button but leaves the markers active.
        getMoreFreeBtn.SetActive(!string.IsNullOrEmpty(moreFreeText));
        getMoreFreeOnPlusOne.SetActive(moreFreeText != null);
        getMoreFreeOffPlusOne.SetActive(moreFreeText != null);
        
        currency = currencyName;

        // Any other name leaves icons and tints as the prefab set them. The name is still stored,
        // and a preload is still requested.
        switch (currencyName)
        {
            case "energy":
                Sprite energy = gtScreen.Use2xAssets() ? enerySprite2x : enerySprite;
                topLeftSprite.sprite = gtScreen.Use2xAssets() ? eneryTopLeft : eneryTopLeft2x;
                getMoreOnIconImage.sprite = energy;
                getMoreOffIconImage.sprite = energy;
                getMoreFreeOnIconImage.sprite = energy;
                getMoreFreeOffIconImage.sprite = energy;
                // Each currency tints all four button bases with one RGBA hex colour.
                currencyButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                currencyButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                freeButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                freeButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                break;
            case "cash":
                Sprite cash = gtScreen.Use2xAssets() ? cashSprite2x : cashSprite;
                topLeftSprite.sprite = gtScreen.Use2xAssets() ? cashTopLeft : cashTopLeft2x;
                getMoreOnIconImage.sprite = cash;
                getMoreOffIconImage.sprite = cash;
                getMoreFreeOnIconImage.sprite = cash;
                getMoreFreeOffIconImage.sprite = cash;
                currencyButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                currencyButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                freeButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                freeButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                break;
            case "gems":
                Sprite gems = gtScreen.Use2xAssets() ? gemsSprite2x : gemsSprite;
                topLeftSprite.sprite = gtScreen.Use2xAssets() ? gemsTopLeft : gemsTopLeft2x;
                getMoreOnIconImage.sprite = gems;
                getMoreOffIconImage.sprite = gems;
                getMoreFreeOnIconImage.sprite = gems;
                getMoreFreeOffIconImage.sprite = gems;
                currencyButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                currencyButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                freeButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                freeButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                break;
        }

        // The wrapper instance may be absent, in which case no preload happens. A preload is
        // requested only when none is ready yet for this currency.
        if(AAds_Wrapper.Instance != null)  
        if(!AAds_Wrapper.Instance.IsVideoAdPreloaded(currencyName))
        {
            AAds_Wrapper.Instance.PreloadVideoAd(currencyName);
        }

        // Resizing runs after any sprite swap so each icon matches its new sprite.
        getMoreOnIconImage.SetNativeSize();
        getMoreOffIconImage.SetNativeSize();
        getMoreFreeOnIconImage.SetNativeSize();
        getMoreFreeOffIconImage.SetNativeSize();

        noThanksCallback = onClickCallback;
    }
}
