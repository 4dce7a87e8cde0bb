/*
 * Shows the player's active promotions one at a time, using the head of a sorted promo list as the
 * current promo. HandleUIOpenEvent fetches the managers, builds the list and calls
 * SetupPromoWindow. SetupPromoWindow hides every optional widget and then hands off to one Set*
 * method per promo type; each of these fills the view and binds the bottom HUD button to an
 * action. Purchase, gift, crossover and close actions all end in CloseCurrentPromo. It drops the
 * head of the list and shows the next promo, or leaves for the gacha screen or shuts down when no
 * further promo remains. costToPurchase is the shared price: the Set* methods write it,
 * PurchasePromoRewards reads it, and CleanUpPromoWindow resets it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using pellaNo;

using pellaNo.IAP;
using pellaNo.UI;
using pellaNo.Web;
using pellaNo.Manager;

public class PromoScreen : UICanvasScreen
{
    [SerializeField] private gtUIText timerText;

    [SerializeField] private gtUIText titleText;
    [SerializeField] private GameObject titleTextBackground;
    [SerializeField] private gtUIText headerText;
    [SerializeField] private GameObject headerBackground;
    [SerializeField] private gtUIText descriptionText;

    [SerializeField] private gtImage headerImage;
    [SerializeField] private gtImage eventImage;

    [SerializeField] private PromoProgress progressBar;
    [SerializeField] private gtButton noThanksBtn;
    [SerializeField] private gtUIText noThanksText;

    [SerializeField] private GameObject eventList;
    [SerializeField] private GameObject clothingList;
    [SerializeField] private ClothingItem clothingItemPrefab;
    [SerializeField] private ContentsItem contentsItemPrefab;

    [SerializeField] private PlacedCharacter placedCharacter;
    [SerializeField] private gtImage avatarReplaceGraphic;

    [SerializeField] private GameObject generalArtParent;
    [SerializeField] private GameObject bundleAnimPrefab;

    [SerializeField] private GiftboxUI giftboxItemPrefab;
    [SerializeField] private Transform giftboxItemParent;

    [SerializeField] private GameObject urlButton;
    [SerializeField] private gtUIText urlButtonText;

    [SerializeField] private gtImage specialIcon;

    [SerializeField] private GameObject comEventMeter;
    [SerializeField] private gtImage comEventMeterFill;
    [SerializeField] private gtImage comEventGoalFill;
    [SerializeField] private gtImage comEventIcon;
    [SerializeField] private Color comEventColor;
    [SerializeField] private List<gtImage> fillImages;

    private Player player;
    private PromoManager promoManager;
    private CustomizationEngine customizationEngine;
    /// <summary>
    /// Queue of promos to show; index 0 is the one on screen, so removing index 0 moves to the
    /// next.
    /// </summary>
    private List<Promo> sortedPromos = new List<Promo>();
    /// <summary>
    /// Gem price of the current promo. SetClothing and SetGiftbox set it, SetOffer and
    /// CleanUpPromoWindow zero it, and PurchasePromoRewards charges it.
    /// </summary>
    private int costToPurchase = 0;
    /// <summary>
    /// Comes from a bool passed as open data; when false, closing the last promo shuts the screen
    /// instead of opening the gacha screen.
    /// </summary>
    private bool openGachaScreen = true;
    /// <summary>
    /// Tween looked up by id "next" in Awake and played each time CloseCurrentPromo advances to
    /// another promo.
    /// </summary>
    private TweenerAnimationCurve nextAnimation;

    private CustIconCache iconCache;
    /// <summary>
    /// Created on first use by InitBundleAnim and then reused for every later promo while this
    /// screen instance lives.
    /// </summary>
    private PromoBundleAnim bundleAnim;
    private CommunityEventManager communityManager;
    private Color defaultFillColor = Color.white;

    public override string ScreenName
    {
        get { return "Promos"; }
    }

    public Promo CurrentPromo
    {
        get
        {
            // Null while the list is empty, so callers such as Update and SetupPromoWindow check
            // for null before using it.
            if ( sortedPromos != null && sortedPromos.Count > 0 )
            {
                return sortedPromos[0];
            }
            
            return null;
        }
    }

    /// <summary>
    /// Runs every frame, so the countdown and the community meter stay current while a promo is
    /// shown.
    /// </summary>
    public void Update()
    {
        if ( CurrentPromo != null )
        {
            if ( CurrentPromo.IsInGracePeriod )
            {
                timerText.text = string.Empty;
            }
            else
            {
                // The subtraction is done on unsigned values, so an end time already in the past
                // wraps around. Example: with EndTime 100 and now 130, diff becomes 4294967266,
                // and casting it to int gives -30, which the check below treats as expired.
                uint diff = ((uint)CurrentPromo.EndTime - gtTime.SecondsSince1970());
                if ( (int)diff <= 0 )
                {
                    timerText.text = "Time's Up!";
                }
                else
                {
                    timerText.text = gtHelpers.SecondsAsDurationString(diff);
                }
            }
            
            if ( CurrentPromo.PromoType == PromoTypes.Community && communityManager != null )
            {
                // Refreshed every frame so the meter tracks community progress live. The meter
                // object itself is only shown by SetCommunity.
                comEventMeterFill.fillAmount = communityManager.GetCommunityProgressPercentDisplay();
            }
        }
    }

    /// <summary>
    /// Moves the screen past the current promo, and every button action ends up here.
    /// CleanUpPromoWindow must run while the old promo is still at index 0, because it picks what
    /// to destroy by that promo's type.
    /// </summary>
    public void CloseCurrentPromo()
    {
        if ( sortedPromos == null )
        {
            return;
        }

        // Grant rewards for killing off an iOS-only crossover offer
        if ( CurrentPromo.PromoID == "crossover_kkh_first" )
        {    
            // Looks the component up through gtGameManager, while most lookups in this class go
            // through GameManager.
            CrossoverManager kCrossoverManager = gtGameManager.Instance.GetGtComponent<CrossoverManager>();
            if ( kCrossoverManager != null )
            {
                kCrossoverManager.AwardKKHCrossoverRewards();
            }
        }

        CleanUpPromoWindow();

        //Check and remove any CheaterBlocked promos
        int repeatCount = 0;
        // The index only advances when an entry is kept, so runs of consecutive blocked promos are
        // all removed. Example: [A, B, C] with B blocked becomes [A, C], and the loop ends with
        // repeatCount at 2.
        while ( sortedPromos.Count >= 1 && repeatCount < sortedPromos.Count)
        {
            if (promoManager.IsPromoCheaterBlocked(sortedPromos[repeatCount]))
            {
                sortedPromos.RemoveAt(repeatCount);
            }
            else
            {
                repeatCount++;
            }
        }

        // More than one entry means a next promo exists. Continuing the example, [A, C] drops A
        // and C is shown. With one or zero entries left, the screen leaves the promo flow instead.
        if (sortedPromos.Count > 1)
        {
            sortedPromos.RemoveAt(0);
            SetupPromoWindow();

            if ( nextAnimation != null )
            {
                nextAnimation.Play();
            }
        }
        else
        {
            // Falls through to the gacha screen only for a known player who is not flagged as a
            // full cheater, when the open data allowed it and the "gacha" kill switch is off.
            // Otherwise the OK button is hidden and the screen shuts down.
            if ( player != null && !player.IsFullCheater && openGachaScreen && !KillSwitchManager.IsKilled("gacha") )
            {
                GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Gacha", null, "next");
            }
            else
            {
                BottomHUD.UpdateOkButton(false, "OK");
                Shutdown();
            }
        }
    }

    /// <summary>
    /// The Android back button behaves exactly like dismissing the current promo.
    /// </summary>
    public override void AndroidClose()
    {
        CloseCurrentPromo();
    }

    /// <summary>
    /// Bound to the Featured promo's bottom button. It logs the click and opens the customization
    /// screen with "featured_" plus the promo's FeaturedId; for example, FeaturedId "spring" gives
    /// "featured_spring".
    /// </summary>
    public void OpenFeaturedWardrobe()
    {
        AnalyticsManager manager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        Dictionary<string, object> dictValues = new Dictionary<string, object>();
        manager.AddPlayerData(dictValues);
        manager.LogEvent("w_ctr_cstore", "ECO", "BRAND", null, player.Data.CurrentLevel, 0, dictValues );
        
        GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Customization", "featured_" + CurrentPromo.FeaturedId, string.Empty);
    }

    /// <summary>
    /// Closes the current promo first, so the promo list has already advanced when the crossover
    /// launches. The click is only logged, and rewards only granted, when a CrossoverManager
    /// exists.
    /// </summary>
    public void LaunchKKH(bool awardRewards = false)
    {
        CloseCurrentPromo();

        CrossoverManager manager = gtGameManager.Instance.GetGtComponent<CrossoverManager>();
        if ( manager != null )
        {
            AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            if ( analytics != null )
            {
                var dictValues = new Dictionary<string, object>();
                analytics.AddPlayerData( dictValues );
                analytics.LogEvent( "x_popupctr", "PROG", "CROSSOVER", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, dictValues );
            }
            
            if ( awardRewards )
            {
                manager.AwardKKHCrossoverRewards();
            }

            manager.LaunchKKH();
        }
    }

    /// <summary>
    /// Marks the offer expired in PromoManager.Offers before launching, so the promo is recorded as
    /// finished. Throws if the current promo id has no Offers entry.
    /// </summary>
    public void AwardCrossoverRewardsAndLaunchKKH()
    {
        gtLogger.Log("Expiring crossover promo - " + CurrentPromo.PromoID);
        this.promoManager.Offers[CurrentPromo.PromoID].IsExpired = true;

        LaunchKKH( true );
    }

    /// <summary>
    /// Used when the promo's giftbox is already pending for the player. It opens the gift selection
    /// screen with the giftbox id, this screen's name and the promo id, so nothing is charged here.
    /// </summary>
    public void OpenFreeGiftbox()
    {
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        if ( uiManager )
        {
            uiManager.OpenScreen( "GiftSelect", new GiftSelectScreen.OpenScreenData( CurrentPromo.GiftboxId, null, "Promos", CurrentPromo.PromoID ), string.Empty ); 
        }
        else
        {
            gtLogger.LogError( "game", "Unable to reward giftbox. UI Manager not found!" );
        }
    }

    /// <summary>
    /// Bound as the Buy / Open Box / price button. It checks gems against costToPurchase first;
    /// SetOffer zeroes that value, so offers reach the store path with a zero gem check.
    /// </summary>
    public void PurchasePromoRewards()
    {
        PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        
        if ( !GameManager.Instance.CheckCost( "gems", costToPurchase ) )
        {
            popupManager.PopupNotEnoughCurrency( "gems", costToPurchase );
            return;   
        }
        
        if ( CurrentPromo.PromoType == PromoTypes.Offer )
        {
            IAPManager iapManager = GameManager.Instance.GetGtComponent<IAPManager>();
            if ( !iapManager.CanMakePayments() )
            {
                popupManager.PopupSimple( "Purchase", "Unable to make purchases at this time. Please try again.", "ok" );
                return;
            }

            IAPProduct product = iapManager.GetIAPProduct( this.promoManager.Offers[CurrentPromo.PromoID].StoreIapId );
            if ( product != null )
            {
                // The handler is subscribed before BeginPurchase so the status callback is caught.
                // HandleOnIAPStatusChanged unsubscribes itself, which keeps one handler per
                // purchase attempt.
                iapManager.OnIAPStatusChanged += HandleOnIAPStatusChanged;
                iapManager.BeginPurchase( product );
            }   
        }
        else
        {
            // The gems are only spent inside the alert delegate, so nothing is charged unless the
            // confirmation callback runs.
            popupManager.PopupAlert( "Are you sure?", string.Format( "This costs {0} K-Gems. Touch the OK button to use them.", costToPurchase ), "OK", "Cancel", new Alert.AlertDelegate( delegate( Alert popup )
            {
                if ( CurrentPromo.PromoType == PromoTypes.Giftbox )
                {
                    GameManager.Instance.GetGtComponent<AnalyticsManager>().LogGiftboxPurchaseEvent( CurrentPromo.GiftboxId, costToPurchase );
                }
                
                GameManager.Instance.SpendCost( "gems", costToPurchase );
                // GiveAllRewards returns true when it opened a popup of its own. In that case the
                // promo is not closed here, which leaves this screen on the same promo behind that
                // popup.
                bool newPopupShown = CurrentPromo.GiveAllRewards( false );
                if ( !newPopupShown )
                {
                    CloseCurrentPromo();
                }
            } ) );   
        }
    }

    /// <summary>
    /// Only acts when the Featured promo has a link. SetFeatured shows this button under the same
    /// condition.
    /// </summary>
    public void OnUrlButtonClicked()
    {
        if ( !string.IsNullOrEmpty( CurrentPromo.ExternalLink ) )
        {  
            AnalyticsManager manager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            Dictionary<string, object> dictValues = new Dictionary<string, object>();
            manager.AddPlayerData(dictValues);
            manager.LogEvent("w_ctr_web", "ECO", "BRAND", null, player.Data.CurrentLevel, 0, dictValues );
            
            Application.OpenURL( CurrentPromo.ExternalLink );
        }
    }

    /// <summary>
    /// Unsubscribes and ends the purchase on every status. Only Failed shows an error and only
    /// Purchased expires the offer and advances. Any other status just ends the attempt and keeps
    /// the promo on screen.
    /// </summary>
    private void HandleOnIAPStatusChanged( Status status, IAPProduct relatedProduct )
    {
        IAPManager iapManager = GameManager.Instance.GetGtComponent<IAPManager>();
        iapManager.OnIAPStatusChanged -= HandleOnIAPStatusChanged;
        iapManager.EndPurchase();
        
        if ( status == Status.Failed )
        {
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple( "Purchase", "Unable to complete your transaction. Please try again later.", "ok" );
        }
        else if ( status == Status.Purchased )
        {
            // Marking the offer expired before closing records that this offer is done;
            // PromoManager owns that flag.
            this.promoManager.Offers[CurrentPromo.PromoID].IsExpired = true;
            CloseCurrentPromo();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Looked up once here and played by CloseCurrentPromo when it moves to the next promo.
        nextAnimation = TweenerAnimationCurve.FindTweenerAnimationCurveById( "next", tweenerAnimationCurves );

        IAPManager iapManager = GameManager.Instance.GetGtComponent<IAPManager>();
        if (iapManager != null)
        {
            // Paired with EnterIAPPurchaseMode(false) in Shutdown, so the IAP manager stays in
            // purchase mode for as long as this screen exists.
            iapManager.EnterIAPPurchaseMode(true);
        }

        // Store off initial fill color
        if ( fillImages != null && fillImages.Count > 0 )
        {
            // The first fill image's color is kept as the default before SetupPromoWindow recolors
            // the images with comEventColor.
            defaultFillColor = fillImages[ 0 ].color;
        }
    }

    protected override void Shutdown()
    {
        IAPManager iapManager = GameManager.Instance.GetGtComponent<IAPManager>();
        if (iapManager != null)
        {
            iapManager.EnterIAPPurchaseMode(false);
        }

        base.Shutdown();
    }

    #region BaseScreenMethods

    /// <summary>
    /// Hides the HUD OK button so it does not stay bound to this screen's actions after it closes.
    /// </summary>
    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        BottomHUD.UpdateOkButton(false, "OK");

        Shutdown(false);
    }

    /// <summary>
    /// The open data may be a promo id string, which asks to auto-open that promo first, or any
    /// other non-null value, which is unboxed as the bool openGachaScreen. Null leaves both at
    /// their current values.
    /// </summary>
    protected override void HandleUIOpenEvent(object data)
    {
        string autoPromoId = string.Empty;
        if ( data != null )
        {
            if ( data is string )
            {
                autoPromoId = (string)data;
            }
            else
            {
                openGachaScreen = (bool)data;
            }
        }

        promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        player = GameManager.Instance.GetGtComponent<Player>();
        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        communityManager = GameManager.Instance.GetGtComponent<CommunityEventManager>();

        if ( !promoManager || !customizationEngine )
        {
            gtLogger.LogError( "game", "Promo manager or customizationEngine is null in the promo screen! This shouldn't be happening! Turning off screen." );
            this.gameObject.SetActive( false );
        }

        // GetSortedActivePromos supplies the display order. Only the head of this list is ever
        // shown.
        sortedPromos = promoManager.GetSortedActivePromos();

        // If an autoPromoId was passed in, the screen is being auto-opened. Move that promo to the top if possible.
        if ( !string.IsNullOrEmpty( autoPromoId ) )
        {
            if ( promoManager.GetActivePromo( autoPromoId ) != null )
            {
                // Drops every promo ahead of the requested one; promos after it stay queued. If
                // the id is active but not in the sorted list, the loop empties the list and
                // SetupPromoWindow shows nothing.
                while ( sortedPromos.Count > 0 )
                {
                    if ( sortedPromos[ 0 ].PromoID != autoPromoId )
                    {
                        sortedPromos.RemoveAt( 0 );
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        
        descriptionText.gameObject.SetActive( true );
        SetupPromoWindow();

        // Records now as the last auto-open time on every open, whether or not a promo id was
        // passed.
        promoManager.LastAutoOpenTime = gtTime.SecondsSince1970();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Rebuilds the whole view for the head promo. The order matters: InitBundleAnim runs before
    /// the per-type Set* call because those methods read generalArtParent.activeSelf, and bundle
    /// art replaces the reward cards.
    /// </summary>
    private void SetupPromoWindow()
    {
        if ( CurrentPromo == null )
        {
            return;
        }
        
        // Everything optional is hidden first, so each Set* method only turns on what its promo
        // type needs and nothing carries over from the previous promo.
        noThanksBtn.gameObject.SetActive( false );
        eventList.SetActive( false );
        clothingList.SetActive( false );
        titleTextBackground.SetActive( false );
        headerImage.gameObject.SetActive( false );
        progressBar.gameObject.SetActive( false );
        eventImage.gameObject.SetActive( false );
        generalArtParent.gameObject.SetActive( false );
        urlButton.SetActive( false );
        specialIcon.gameObject.SetActive( false );
        
        descriptionText.text = CurrentPromo.PromoText;

        // If we have an image to use to replace the promo character, do that. Otherwise show the normal Character.
        if ( string.IsNullOrEmpty( CurrentPromo.AvatarReplaceImage ) )
        {
            avatarReplaceGraphic.gameObject.SetActive( false );
            placedCharacter.gameObject.SetActive( true );
        }
        else
        {
            placedCharacter.gameObject.SetActive( false ); 
            
            Sprite replaceImage = null;
            // Asset lookup tries the name with a "_2x" suffix on 2x screens and falls back to the
            // plain name. The same rule is used for header and footer icons.
            if ( gtScreen.Use2xAssets() )
            {
                replaceImage = iconCache.GetIconFromCache( CurrentPromo.AvatarReplaceImage + "_2x" );
            }
            
            // If we couldn't get a 2x version, try the 1x version
            if ( replaceImage == null )
            {
                replaceImage = iconCache.GetIconFromCache( CurrentPromo.AvatarReplaceImage );
            }

            if ( replaceImage != null )
            {
                avatarReplaceGraphic.sprite = replaceImage;
                avatarReplaceGraphic.gameObject.SetActive( true );
                // Resizes the image to the sprite's own pixel size, since replacement images can
                // differ in size.
                avatarReplaceGraphic.SetNativeSize();
            }
            else
            {
                avatarReplaceGraphic.gameObject.SetActive( false );
            }
        }

        Sprite headerSprite = null;
        
        if ( !string.IsNullOrEmpty( CurrentPromo.HeaderImage ) )
        {
            if ( gtScreen.Use2xAssets() )
            {
                headerSprite = iconCache.GetIconFromCache( CurrentPromo.HeaderImage + "_2x" );
            }
            
            // If we couldn't get a 2x version, try the 1x version
            if ( headerSprite == null )
            {
                headerSprite = iconCache.GetIconFromCache( CurrentPromo.HeaderImage );
            }

            headerImage.sprite = headerSprite;
            
            if ( headerImage.sprite != null )
            {
                headerImage.gameObject.SetActive( true );
            }
        }
        
        // The title and its background only appear when a header sprite is set, because the title
        // is drawn over the header art.
        if ( !string.IsNullOrEmpty( CurrentPromo.TitleText ) && headerImage.sprite != null )
        {
            titleTextBackground.SetActive( true );
            titleText.text = CurrentPromo.TitleText;
        }
        
        InitBundleAnim();

        if ( eventList != null )
        {
            // The child count is read once before the loop. Unity's Destroy only takes effect at
            // the end of the frame, so the children keep their indices while the loop runs. Only
            // ContentsItem children are removed, which leaves other children such as eventImage in
            // place.
            for ( int i = eventList.transform.childCount, ii = 0; ii < i; ii++ )
            {
                Transform child = eventList.transform.GetChild( ii );
                if ( child != null && child.GetComponent<ContentsItem>() != null )
                {
                    Destroy( child.gameObject );
                }
            }
        }

        if ( giftboxItemParent != null )
        {
            // Clears giftbox cards left by an earlier Giftbox promo; CleanUpPromoWindow has no
            // Giftbox case.
            for ( int i = giftboxItemParent.childCount, ii = 0; ii < i; ii++ )
            {
                Transform child = giftboxItemParent.GetChild( ii );
                if ( child != null && child.GetComponent<GiftboxUI>() != null )
                {
                    Destroy( child.gameObject );
                }
            }
        }

        // Set the fill color for the promo images
        fillImages.ForEach( obj => obj.color = comEventColor );

        switch ( CurrentPromo.PromoType )
        {
            case PromoTypes.General:
                SetGeneral();
            break;
            
            case PromoTypes.Clothing:
                SetClothing();
            break;

            case PromoTypes.Giftbox:
                SetGiftbox();
            break;

            case PromoTypes.EventPromo:
                SetEvent();
            break;

            case PromoTypes.Featured:
                SetFeatured();
            break;

            case PromoTypes.Offer:
                SetOffer();
                
                // Offers is indexed by promo id, so an Offer promo without a matching SpecialOffer
                // entry throws here.
                SpecialOffer offer = this.promoManager.Offers[CurrentPromo.PromoID];
                IAPProduct product = GameManager.Instance.GetGtComponent<IAPManager>().GetIAPProduct( offer.StoreIapId );
                if ( product != null )
                {
                    // Analytics - log view event
                    Dictionary<string, object > dictValues = new Dictionary<string, object>();
                    AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();

                    // The event name is the product id after its last dot; for example
                    // "store.pack.gems_small" logs as "gems_small". An id with no dot gives index
                    // -1 + 1 = 0, so the whole id is used.
                    string eventName = product.ProductId.Substring( product.ProductId.LastIndexOf( "." )+1 );
                    analytics.AddIAPData( dictValues, product );
                    analytics.AddPlayerData( dictValues );
                    // The product cost is scaled by 100 and truncated to an int for the analytics
                    // value.
                    analytics.LogEvent( eventName, "IAP", "IAP_PROMO", null, player.Data.CurrentLevel, (int)(product.Cost * 100), dictValues );
                }
            break;

            case PromoTypes.Crossover:
                SetCrossover();
                break;

            case PromoTypes.Community:
                SetCommunity();
            break;
        }
    }

    /// <summary>
    /// Destroys the reward cards built for the current promo's type and resets the price. Clothing
    /// cards live under clothingList and the other list types under eventList. Featured, Giftbox
    /// and Crossover have no case here, and their leftover cards are cleared by SetupPromoWindow.
    /// </summary>
    private void CleanUpPromoWindow()
    {
        switch ( CurrentPromo.PromoType )
        {
            case PromoTypes.Featured:
             break;

            case PromoTypes.Clothing:
                {
                    foreach ( Transform child in clothingList.transform )
                    {
                        // eventImage is skipped so the footer image stays reusable for the next
                        // promo.
                        if ( child.gameObject != eventImage.gameObject )
                        {
                            Destroy( child.gameObject );
                        }
                    }
                }
             break;
             
            case PromoTypes.General:
            case PromoTypes.EventPromo:
            case PromoTypes.Offer:
            case PromoTypes.Community:
                {
                    foreach ( Transform child in eventList.transform )
                    {
                        if ( child.gameObject != eventImage.gameObject )
                        {
                            Destroy( child.gameObject );
                        }
                    }
                }
             break;
        }
        
        // Reset so a price from a paid promo can never be charged for the next one.
        costToPurchase = 0;
    }

    /// <summary>
    /// Shows reward cards only when there are rewards and no bundle animation took over the art
    /// area. The bottom button either sends the player to the droplets IAP tab, for IAP-type
    /// events, or simply closes the promo.
    /// </summary>
    private void SetGeneral()
    {
        if ( eventList != null && generalArtParent != null && CurrentPromo.Rewards.Count > 0 )
        {
            eventList.SetActive( !generalArtParent.activeSelf );
        }

        if ( placedCharacter != null )
        {
            placedCharacter.PlacePlayerCharacter( true );
        }
        
        EquipClothingItems();
        
        AddFooterImage();

        if ( CurrentPromo.PromoEventType == PromoEventTypes.IAP )
        {
            noThanksBtn.gameObject.SetActive( true );
            noThanksText.SetText( "No Thanks" );

            // An empty EventButtonText falls back to "Ok".
            string buttonText = string.IsNullOrEmpty( CurrentPromo.EventButtonText ) ? "Ok" : CurrentPromo.EventButtonText;
            BottomHUD.BottomHubButtonPressed iapAction = new BottomHUD.BottomHubButtonPressed( OpenToDropletsIAPTab );
            BottomHUD.UpdateOkButton( true, buttonText, 0, 0, 0, null, iapAction );
        }
        else
        {
            BottomHUD.BottomHubButtonPressed okAction = new BottomHUD.BottomHubButtonPressed( CloseCurrentPromo );
            BottomHUD.UpdateOkButton( true, "OK", 0, 0, 0, null, okAction );
        }
    }

    /// <summary>
    /// Builds a purchasable clothing bundle: it dresses the placed character in the items, adds a
    /// card for each reward, and prices the bundle from the items' hard costs less the promo
    /// discount. In the grace period the promo shows, but only OK is offered.
    /// </summary>
    private void SetClothing()
    {
        if ( !CurrentPromo.IsInGracePeriod )
        {
            noThanksBtn.gameObject.SetActive( true );
            noThanksText.SetText( "No Thanks" );
        }
        
        clothingList.SetActive( !generalArtParent.activeSelf );

        CustomizationHandler handler = placedCharacter.PlacePlayerCharacter( false );
        int costAccumulative = 0;
        
        for ( int i = 0; i < CurrentPromo.Rewards.Count; i++ )
        {
            PromoReward reward = CurrentPromo.Rewards[ i ];
            
            // Clothing rewards are skipped when the fields for the player's sex are empty:
            // StringValue1 and 2 for girls, StringValue3 and 4 for boys. Non-clothing rewards are
            // never skipped.
            if ( reward.RewardType == PromoRewardTypes.Clothing &&
                ( player.Sex == Player.SexType.girl && ( string.IsNullOrEmpty( reward.StringValue1 ) || string.IsNullOrEmpty( reward.StringValue2 ) ) ||
                  player.Sex == Player.SexType.boy && ( string.IsNullOrEmpty( reward.StringValue3 ) || string.IsNullOrEmpty( reward.StringValue4 ) ) ) )
            {
                continue;
            }
            
            // Don't add items view pic if we have general art, we don't need it!
            if ( !generalArtParent.activeSelf )
            {
                ClothingItem clothing = ( Instantiate( clothingItemPrefab.gameObject ) as GameObject ).GetComponent< ClothingItem>();
                clothing.transform.SetParent( clothingList.transform );
                clothing.transform.localScale = Vector3.one;
                clothing.Init( reward, CurrentPromo );
            }
            
            // The item id is StringValue1 for girls and StringValue3 for boys. Any reward whose id
            // resolves to a store item adds its HardCost, whatever the reward type.
            StoreItem item = customizationEngine.GetStoreItem( player.Sex, ( player.Sex == Player.SexType.girl ? reward.StringValue1 : reward.StringValue3 ) );
            if ( item != null )
            {
                costAccumulative += item.HardCost;
            }

            if ( reward.RewardType == PromoRewardTypes.Clothing )
            {
                customizationEngine.EquipCustomization( handler, handler.FlashSceneData.GetCustomization( player.Sex == Player.SexType.girl ? reward.StringValue1 : reward.StringValue3 ), item );
            }
        }
        
        // The discount is applied as a fraction and the result truncated. Example: items costing
        // 100 and 50 give 150; a DiscountAmount of 0.25 gives 150 - 37.5 = 112.5, which becomes
        // 112 gems.
        costToPurchase = (int)( costAccumulative - ( costAccumulative * CurrentPromo.DiscountAmount ) );
        if ( !CurrentPromo.IsInGracePeriod )
        {
            BottomHUD.BottomHubButtonPressed purchaseAction = new BottomHUD.BottomHubButtonPressed( PurchasePromoRewards );
            // Passes both the undiscounted sum and the discounted price to the HUD button; only
            // the discounted costToPurchase is charged.
            BottomHUD.UpdateOkButton( true, "Buy", 0, costAccumulative, costToPurchase, null, purchaseAction );
        }
        else
        {
            BottomHUD.BottomHubButtonPressed okAction = new BottomHUD.BottomHubButtonPressed( CloseCurrentPromo );
            BottomHUD.UpdateOkButton( true, "OK", 0, 0, 0, null, okAction );
        }
        
    }

    /// <summary>
    /// Shows the promo's giftbox as a card and sets costToPurchase to the box's open cost, or 0 if
    /// the box entry is null. A box already pending for the player is opened for free, a box
    /// outside the grace period is sold, and otherwise only OK is offered.
    /// </summary>
    private void SetGiftbox()
    {
        if ( !CurrentPromo.IsInGracePeriod )
        {
            noThanksBtn.gameObject.SetActive( true );
            noThanksText.SetText( "No Thanks" );
        }

        GachaManager gManager = GameManager.Instance.GetGtComponent<GachaManager>();
        if ( gManager != null )
        {
            GachaDataManager.Giftbox giftboxDB = gManager.Data.Giftboxes[ CurrentPromo.GiftboxId ];

            GiftboxUI box = ( Instantiate( giftboxItemPrefab ) as GiftboxUI ).gameObject.GetComponent< GiftboxUI>();
            box.Init( CurrentPromo.GiftboxId, gManager, null, 0, this.placedCharacter );
            box.transform.SetParent( giftboxItemParent );
            box.transform.localScale = Vector3.one;
            box.transform.localPosition = Vector3.zero;

            box.AddItemsFromGiftbox( giftboxDB );
            box.AdjustForPromoUse();

            int priceToOpen = 0;

            if ( giftboxDB != null )
            {
                priceToOpen = giftboxDB.OpenCost;
            }            

            costToPurchase = priceToOpen;
        }

        EquipClothingItems();

        // The pending-box check comes first, so an owned box is never charged even while the promo
        // is in its paid window.
        if ( !string.IsNullOrEmpty( CurrentPromo.GiftboxId ) && gManager.PendingGiftboxes.ContainsKey( CurrentPromo.GiftboxId ) )
        {
            BottomHUD.BottomHubButtonPressed freerewardAction = new BottomHUD.BottomHubButtonPressed( OpenFreeGiftbox );
            BottomHUD.UpdateOkButton( true, "Open Box", 0, 0, 0, null, freerewardAction );
        }
        else if ( !CurrentPromo.IsInGracePeriod )
        {
            BottomHUD.BottomHubButtonPressed purchaseAction = new BottomHUD.BottomHubButtonPressed( PurchasePromoRewards );
            BottomHUD.UpdateOkButton( true, "Open Box", 0, 0, costToPurchase, null, purchaseAction );
        }
        else
        {
            BottomHUD.BottomHubButtonPressed okAction = new BottomHUD.BottomHubButtonPressed( CloseCurrentPromo );
            BottomHUD.UpdateOkButton( true, "OK", 0, 0, 0, null, okAction );
        }
    }

    /// <summary>
    /// Like SetGeneral, but it also shows the promo's progress bar and always activates eventList,
    /// subject only to bundle art.
    /// </summary>
    private void SetEvent()
    {
        eventList.SetActive( !generalArtParent.activeSelf );
        
        EquipClothingItems();

        AddFooterImage();
        
        progressBar.gameObject.SetActive( true );
        // The bar is given the whole promo and reads its own progress data from it.
        progressBar.Init( CurrentPromo );
        
        if ( CurrentPromo.PromoEventType == PromoEventTypes.IAP )
        {
            noThanksBtn.gameObject.SetActive( true );
            noThanksText.SetText( "No Thanks" );

            string buttonText = string.IsNullOrEmpty( CurrentPromo.EventButtonText ) ? "Ok" : CurrentPromo.EventButtonText;
            BottomHUD.BottomHubButtonPressed iapAction = new BottomHUD.BottomHubButtonPressed( OpenToDropletsIAPTab );
            BottomHUD.UpdateOkButton( true, buttonText, 0, 0, 0, null, iapAction );
        }
        else
        {
            BottomHUD.BottomHubButtonPressed okAction = new BottomHUD.BottomHubButtonPressed( CloseCurrentPromo );
            BottomHUD.UpdateOkButton( true, "OK", 0, 0, 0, null, okAction );
        }

        // If this is a community event promo, set colors appropriately
        if ( CurrentPromo.PromoType == PromoTypes.EventPromo && promoManager != null && promoManager.GetActivePromo( PromoTypes.Community ) != null )
        {
            fillImages.ForEach( obj => obj.color = comEventColor );
        }
    }

    /// <summary>
    /// A real-money offer: the button shows the store's formatted price and goes through
    /// PurchasePromoRewards to the IAP branch. costToPurchase is zeroed because the payment is in
    /// money, not gems.
    /// </summary>
    private void SetOffer()
    {
        noThanksBtn.gameObject.SetActive( true );
        noThanksText.SetText( "No Thanks" );
        
        eventList.SetActive( !generalArtParent.activeSelf );
        
        EquipClothingItems();

        costToPurchase = 0;
        
        // Get the price of this item
        IAPManager iapManager = GameManager.Instance.GetGtComponent<IAPManager>();
        // Used as the button text when the store product cannot be found.
        string offerPrice = "$";
        
        IAPProduct product = iapManager.GetIAPProduct( this.promoManager.Offers[CurrentPromo.PromoID].StoreIapId );
        if ( product != null )
        {
            offerPrice = iapManager.GetFormattedPrice( product );
        }
        
        BottomHUD.BottomHubButtonPressed okAction = new BottomHUD.BottomHubButtonPressed( PurchasePromoRewards );
        BottomHUD.UpdateOkButton( true, offerPrice, 0, 0, 0, null, okAction );
    }

    /// <summary>
    /// Bumps the persistent "w_views" counter and logs the new count as the event value, so the
    /// first view logs 1. It offers the external link when one exists and binds the main button to
    /// trying the items on.
    /// </summary>
    private void SetFeatured()
    {
        noThanksBtn.gameObject.SetActive( true );
        noThanksText.SetText( "No Thanks" );

        VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        varTable.SetValue( "w_views", ( varTable.GetValue( "w_views" ) + 1 ) );
        
        AnalyticsManager manager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        Dictionary<string, object> dictValues = new Dictionary<string, object>();
        manager.AddPlayerData(dictValues);
        manager.LogEvent("w_views", "ECO", "BRAND", null, 
                         player.Data.CurrentLevel, varTable.GetValue( "w_views" ), dictValues );
        
        if ( !string.IsNullOrEmpty( CurrentPromo.ExternalLink ) && urlButton != null )
        {
            urlButton.SetActive( true );

            // The display label is preferred, with the raw link shown when the label is empty.
            if ( !string.IsNullOrEmpty( CurrentPromo.ExternalLinkDisplay ) )
            {
                urlButtonText.SetText( CurrentPromo.ExternalLinkDisplay );
            }
            else
            {
                urlButtonText.SetText( CurrentPromo.ExternalLink );
            }
        }

        BottomHUD.BottomHubButtonPressed okAction = new BottomHUD.BottomHubButtonPressed( OpenFeaturedWardrobe );
        BottomHUD.UpdateOkButton( true, "Try On Items", 0, 0, 0, null, okAction );
    }

    /// <summary>
    /// Two crossover variants are told apart by promo id. "crossover_kk_first" just launches the
    /// other game, while any other crossover id awards rewards, expires the offer and launches.
    /// Button labels use built-in defaults unless remote constants override them.
    /// </summary>
    private void SetCrossover()
    {
        gtRemoteConstantsManager constantManager = null;
        NetworkManager networkManager = GameManager.Instance.GetGtComponent<NetworkManager>();
        if ( networkManager != null )
        {
            constantManager = networkManager.RemoteConstantManager;
        }

        noThanksBtn.gameObject.SetActive( true );
        eventList.SetActive( !generalArtParent.activeSelf );
        EquipClothingItems();

        if ( CurrentPromo.PromoID == "crossover_kk_first" )
        {
            string okTitle = "Ok";
            string transitionTitle = "Try Kim's Game";

            if ( constantManager != null )
            {
                okTitle = constantManager.Get( "crossover_promo_ok_button_text", okTitle );
                transitionTitle = constantManager.Get( "crossover_promo_try_button_text", transitionTitle );
            }

            noThanksText.SetText( okTitle );
            // The lambda calls LaunchKKH with no argument, so this path never awards crossover
            // rewards.
            BottomHUD.BottomHubButtonPressed kkhLaunchAction = new BottomHUD.BottomHubButtonPressed( () => LaunchKKH() );
            BottomHUD.UpdateOkButton( true, transitionTitle, 0, 0, 0, null, kkhLaunchAction );
        }
        else // Show the iOS-only crossover promo
        {
            string collectText = "Collect";
            string nextText = "Collect + Kim's Game";

            if ( constantManager != null )
            {
                collectText = constantManager.Get( "crossover_promo_collect_text", collectText );
                nextText = constantManager.Get( "crossover_promo_collect_transition_text", nextText );
            }

            noThanksText.SetText( collectText );
            BottomHUD.BottomHubButtonPressed kkhLaunchAction = new BottomHUD.BottomHubButtonPressed( AwardCrossoverRewardsAndLaunchKKH );
            BottomHUD.UpdateOkButton( true, nextText, 0, 0, 0, null, kkhLaunchAction );  
        }

        // Handle logging a view event if we haven't logged one yet
        VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        // The "logged_seen_crossover_promo" flag is set to 1 after the first log, so the view
        // event is sent once per player, not once per display.
        if ( analytics != null && varTable != null && varTable.GetValue( "logged_seen_crossover_promo" ) != 1 )
        {
            var dictValues = new Dictionary<string, object>();
            analytics.AddPlayerData( dictValues );
            analytics.LogEvent( "x_popup", "PROG", "CROSSOVER", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, dictValues );
            varTable.SetValue( "logged_seen_crossover_promo", 1 );
        }
    }

    /// <summary>
    /// Shows the community goal meter only for players whose "droplets_iap_purchased" value is 1.
    /// It marks the goal as met once progress reaches the goal, and sends the main button to the
    /// droplets IAP tab. Update keeps the meter fill current after this.
    /// </summary>
    private void SetCommunity()
    {
        // Show the donut chart for the community goal and progress if needed
        VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        if ( comEventMeter != null && varTable != null )
        {
            if ( varTable.GetValue( "droplets_iap_purchased" ) == 1 )
            {
                comEventMeter.SetActive ( true );
            }
        }

        if ( eventList != null && generalArtParent != null )
        {
            eventList.SetActive( !generalArtParent.activeSelf );
        }
        
        EquipClothingItems();

        AddFooterImage();

        if ( noThanksBtn != null && noThanksText != null )
        {
            noThanksBtn.gameObject.SetActive( true );
            noThanksText.SetText( "No Thanks" );
        }

        // Show or hide the goal fill accordingly
        if ( communityManager.CommunityProgress >= communityManager.CommunityGoal )
        {
            // Goal hit. Show fill
            comEventGoalFill.gameObject.SetActive( true );
        }
        else
        {
            comEventGoalFill.gameObject.SetActive( false );
        }

        BottomHUD.BottomHubButtonPressed okAction = new BottomHUD.BottomHubButtonPressed( OpenToDropletsIAPTab );
        // Unlike SetGeneral and SetEvent, there is no fallback label here; an empty
        // EventButtonText shows as an empty button.
        BottomHUD.UpdateOkButton( true, CurrentPromo.EventButtonText, 0, 0, 0, null, okAction );
    }

    /// <summary>
    /// Shared action for IAP-type event, general and community promos, opening the IAP screen
    /// filtered to droplets.
    /// </summary>
    private void OpenToDropletsIAPTab()
    {
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        if ( uiManager != null )
        {
            uiManager.OpenScreen( "IAP", IAPScreen.FilterType.Droplets );
        }
    }

    /// <summary>
    /// Adds one footer icon. SpecialIconName takes precedence, using specialIcon, and
    /// EventGiftBoxIcon is used only when it is empty, using eventImage. Either name uses the same
    /// 2x-then-1x lookup, and nothing is shown if neither sprite loads.
    /// </summary>
    private void AddFooterImage()
    {
        Sprite promoImage = null;
        
        if ( CurrentPromo != null )
        {
            if ( !string.IsNullOrEmpty( CurrentPromo.SpecialIconName ) )
            {
                if ( gtScreen.Use2xAssets() )
                {
                    promoImage = iconCache.GetIconFromCache( CurrentPromo.SpecialIconName + "_2x" );
                }
                
                // If we couldn't get a 2x version, try the 1x version
                if ( promoImage == null )
                {
                    promoImage = iconCache.GetIconFromCache( CurrentPromo.SpecialIconName );
                }
               
                if ( promoImage != null && specialIcon != null )
                {
                    specialIcon.gameObject.SetActive( true );
                    specialIcon.sprite = promoImage;
                    specialIcon.SetNativeSize();
                    // Moved to the end of its parent's children so it follows the reward cards
                    // that were added just before.
                    specialIcon.transform.SetAsLastSibling();
                }
            }
            else if ( !string.IsNullOrEmpty( CurrentPromo.EventGiftBoxIcon ) )
            {
                if ( gtScreen.Use2xAssets() )
                {
                    promoImage = iconCache.GetIconFromCache( CurrentPromo.EventGiftBoxIcon + "_2x" );
                }
                
                // If we couldn't get a 2x version, try the 1x version
                if ( promoImage == null )
                {
                    promoImage = iconCache.GetIconFromCache( CurrentPromo.EventGiftBoxIcon );
                }
               
                if ( promoImage != null && eventImage != null )
                {
                    eventImage.gameObject.SetActive( true );
                    eventImage.sprite = promoImage;
                    eventImage.SetNativeSize();
                    eventImage.transform.SetAsLastSibling();
                }
            }
        }
    }

    /// <summary>
    /// Plays the sex-specific bundle animation in generalArtParent when the promo names one.
    /// Activating generalArtParent makes the Set* methods skip their reward cards. Promos without
    /// an animation name leave it hidden, since SetupPromoWindow hides it first.
    /// </summary>
    private void InitBundleAnim()
    {
        string animName = ( ( player.Sex == Player.SexType.girl ) ? CurrentPromo.FemaleAnimation : CurrentPromo.MaleAnimation );
        
        if ( !string.IsNullOrEmpty( animName ) && bundleAnimPrefab )
        {
            if ( !bundleAnim )
            {
                // A version of the prefab is looked up by name in the asset bundles; when found,
                // it replaces the serialized prefab for this and later instantiations.
                GameObject bundlePrefab = gtAssetBundleManager.LoadFile<GameObject>( new AssetPath( string.Empty, bundleAnimPrefab.name ) );
                if ( bundlePrefab )
                {
                    bundleAnimPrefab = bundlePrefab;
                }

                GameObject animObj = Instantiate( bundleAnimPrefab );
                bundleAnim = animObj.GetComponent< PromoBundleAnim>();
                // The instance is kept only if it has a PromoBundleAnim component. Otherwise it is
                // destroyed and bundleAnim stays null, so the load is retried for the next promo
                // with an animation.
                if ( bundleAnim )
                {
                    animObj.transform.SetParent( generalArtParent.transform );
                    animObj.transform.localPosition = Vector3.zero;
                    animObj.transform.localScale = Vector3.one;
                }
                else
                {
                    Destroy( animObj );
                    gtLogger.LogError( "Promos", "Bundle Animation Prefab didn't contain a PromoBundleAnim.cs script. Not showing the bundle anim." );
                }
            }
           
            if ( bundleAnim )
            {
                generalArtParent.SetActive( true );
                bundleAnim.Initialize( animName, CurrentPromo.DisplayedCurrencies );
            }
        }
    }

    /// <summary>
    /// Dresses the placed character in the promo's clothing rewards and, unless bundle art is
    /// showing, adds a ContentsItem card to eventList for each reward that is not skipped. Items
    /// are only equipped when their store item is found.
    /// </summary>
    private void EquipClothingItems()
    {
        CustomizationHandler handler = placedCharacter.PlacePlayerCharacter( false );
        
        for ( int i = 0; i < CurrentPromo.Rewards.Count; i++ )
        {
            PromoReward reward = CurrentPromo.Rewards[ i ];

            // Same skip rule as SetClothing: clothing rewards missing their sex-specific fields
            // are ignored, while other reward types still get a card.
            if ( reward.RewardType == PromoRewardTypes.Clothing &&
                 ( player.Sex == Player.SexType.girl && ( string.IsNullOrEmpty( reward.StringValue1 ) || string.IsNullOrEmpty( reward.StringValue2 ) ) ||
                   player.Sex == Player.SexType.boy && ( string.IsNullOrEmpty( reward.StringValue3 ) || string.IsNullOrEmpty( reward.StringValue4 ) ) ) )
            {
                continue;
            }
            
            // Don't add items view pic if we have general art, we don't need it!
            if ( !generalArtParent.activeSelf )
            {
                ContentsItem clothing = ( Instantiate( contentsItemPrefab.gameObject ) as GameObject ).GetComponent< ContentsItem>();
                clothing.transform.SetParent( eventList.transform );
                clothing.transform.localScale = Vector3.one;
                clothing.Init( reward, CurrentPromo );
            }

            if ( reward.RewardType == PromoRewardTypes.Clothing )
            {
                StoreItem item = customizationEngine.GetStoreItem( player.Sex, ( player.Sex == Player.SexType.girl ? reward.StringValue1 : reward.StringValue3 ) );
                if ( item != null )
                {   
                    customizationEngine.EquipCustomization( handler, handler.FlashSceneData.GetCustomization( player.Sex == Player.SexType.girl ? reward.StringValue1 : reward.StringValue3 ), item );
                }
            }
        }

        // Accessories need to be applied after the outfit change
        for ( int i = 0; i < CurrentPromo.Rewards.Count; i++ )
        {
            PromoReward reward = CurrentPromo.Rewards[ i ];

            if ( reward.RewardType == PromoRewardTypes.Clothing )
            {
                StoreItem item = customizationEngine.GetStoreItem( player.Sex, ( player.Sex == Player.SexType.girl ? reward.StringValue1 : reward.StringValue3 ) );
                if ( item != null && item.CategoryId == "accessory" )
                {
                    customizationEngine.EquipCustomization( handler, handler.FlashSceneData.GetCustomization( player.Sex == Player.SexType.girl ? reward.StringValue1 : reward.StringValue3 ), item ); 
                }
            }
        }
    }

    #endregion
}
