/*
 * Runs the pick-a-box screen for one giftbox. The giftbox id comes from the open data, and once
 * the open animation ends nine pooled slots are laid out, each reporting its own index when
 * tapped. A tap, or a pending item handed in with the open data, draws an item through
 * GachaManager and records it in boxStateIds at that slot. A GiftboxOpenUI overlay then plays the
 * opening and calls back when the gift is collected. The remaining slots are then filled with
 * greyed reveal items, and a delayed bottom button offers another opening (free when the box is
 * pending, otherwise paid in gems) or just closes the screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GiftSelectScreen : UICanvasScreen
{
	public delegate void ItemSelectedCallback(GiftItemOpen giftItem);
	
	/// <summary>
	/// Carries what the screen needs on opening. Only the first entry of Giftboxes is read here,
	/// and ScreenToReopen with OpenData decide where ShutdownScreen goes next.
	/// </summary>
	public class OpenScreenData
	{
		/// <summary>
		/// Wraps a single giftbox id in a one-element array. A non-null pending item makes the
		/// screen open that item at its stored position without a tap.
		/// </summary>
		public OpenScreenData(string giftbox, GachaManager.PendingItem pendingItem = null, string screenToReopen = "", object openData = null)
		{
			this.Giftboxes = new string[1];
			this.Giftboxes[0] = giftbox;
			this.PendingItem = pendingItem;
			this.ScreenToReopen = screenToReopen;
			this.OpenData = openData;
		}
		
		public OpenScreenData(string[] giftboxes, string[] boxStateIds = null, string screenToReopen = "", object openData = null)
		{
			this.Giftboxes = giftboxes;
			this.ScreenToReopen = screenToReopen;
			this.OpenData = openData;
		}
		
		public string[] Giftboxes { get; private set;}
		public GachaManager.PendingItem PendingItem { get; private set;}
		public string ScreenToReopen { get; private set;}
		public object OpenData { get; private set;}
	}	
	
	
	
	
	/// <summary>
	/// Slot count. It sizes the item pool, boxStateIds and the slot list, and it is the number of
	/// load callbacks that must arrive before taps are accepted.
	/// </summary>
	private const int numGiftboxes = 9;
	
	[SerializeField] private GiftboxOpenUI	giftboxOpenPrefab;
	[SerializeField] private GiftItemOpen	giftItemPrefab;
	[SerializeField] private Transform		giftItemContainer;
	[SerializeField] private GameObject		doneButton;
	[SerializeField] private pellaNo.UI.gtUIText			title;
	
	[SerializeField] private Sprite cashIcon;
	[SerializeField] private Sprite cashIconx2;
	[SerializeField] private Sprite gemsIcon;
	[SerializeField] private Sprite gemsIconx2;
	[SerializeField] private Sprite energyIcon;
	[SerializeField] private Sprite energyIconx2;
	
	private GachaManager	gachaManager;
	private CustIconCache	iconCache;
	
	private gtObjectPooler			giftItemPool;
	private List<GiftItemOpen>		giftItemsInBox;
	private string					giftboxId;
	/// <summary>
	/// Item id drawn for each slot index. A null or empty entry marks a slot not yet opened, which
	/// OpenGiftbox greys and OnRevealWaitComplete later fills.
	/// </summary>
	private string[] 				boxStateIds = new string[numGiftboxes];
	/// <summary>
	/// Sum of weights of the eligible items, passed by reference to GetRandomGift so any change the
	/// manager makes carries over to the next draw.
	/// </summary>
	private int						totalGiftWeight = 0;
	
	private OpenScreenData 	openData;
	
	/// <summary>
	/// Passed by reference into both the random and the reveal draws. It starts empty, or holds the
	/// pending item's id when the screen opens on a pending item.
	/// </summary>
	private string 			usedItemId = string.Empty;
	
	private Queue<string>	prioritizedItems;
	
	/// <summary>
	/// Reveal state handed by reference to GetRevealGift once per unopened slot. These fields start
	/// null and keep whatever the manager leaves in them between slots.
	/// </summary>
	private int[]			revealCategoriesRemaining;
	private List<GachaDataManager.GiftboxItem>[] revealCategoryLists;
	private int[]			totalWeights;

	private GiftboxOpenUI	giftboxOpenUI;
	/// <summary>
	/// Counts GiftItemOpen load callbacks; GiftItemSelected ignores taps until it reaches
	/// numGiftboxes.
	/// </summary>
	private int				loadedGiftboxes = 0;
	
	/// <summary>
	/// Set while a not-enough-gems popup or a purchase confirmation is showing, so repeated presses
	/// don't stack popups. Each popup callback clears it.
	/// </summary>
	private bool waitingForConfirmation = false;
	
	
	#region Screen Impl
	protected override void Awake()
	{
		this.giftItemPool = new gtObjectPooler(numGiftboxes, this.giftItemPrefab.gameObject, true, true, false);
		base.Awake();
	}
	
	protected override void Start()
	{
		this.gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
		this.iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		this.GetComponent<pellaNo.UI.gtCanvas>().exclusiveTouch = true;
		
		this.doneButton.SetActive(false);
		this.title.text = "Pick a box to open!";
		
		base.Start();
	}
	
	public void OnDoneClicked()
	{
		this.ShutdownScreen();
	}
	
	public override void AndroidClose()
	{
		OnDoneClicked();
	}
	
	public override string ScreenName
	{
		get
		{
			return "GiftSelect";
		}
	}
	
	/// <summary>
	/// Builds the slots once the open animation ends; an unknown giftbox id shuts the screen down
	/// and logs instead. Prioritized items and the weight total are gathered first because
	/// GetRandomGift takes both on the first tap.
	/// </summary>
	protected override void OnOpenAnimFinished(TweenerAnimationCurve tweener)
	{
		if (!this.gachaManager.Data.Giftboxes.ContainsKey(this.giftboxId))
		{
			this.Shutdown();
			gtLogger.LogWarning("game", "Trying to open giftbox screen with invalid giftbox id: " + this.giftboxId);
			return;
		}

		this.prioritizedItems = this.gachaManager.GetPrioritizedItems(this.giftboxId);
		
		int numDupesPerReveal;
		bool isGiftboxComplete = this.gachaManager.IsGiftboxProgressComplete(this.giftboxId, out numDupesPerReveal);
		// Ignored items and items with a non-zero RewardPriority add nothing. For example, weights
		// 10, 5 and 20, where the 5 has priority 1, give a total of 30.
		foreach (GachaDataManager.GiftboxItem giftItem in this.gachaManager.Data.Giftboxes[this.giftboxId].GiftboxItems.Values)
		{
			if (!this.gachaManager.IsItemIgnored(giftItem, isGiftboxComplete) && giftItem.RewardPriority == 0)
			{
				this.totalGiftWeight += giftItem.Weight;
			}
		}
		
		this.giftItemsInBox = new List<GiftItemOpen>();
		for (int i = 0; i < numGiftboxes; ++i)
		{
			// Each slot gets its index i, which it hands back through the tap callback, and
			// registers IncrementLoadedCount as its loading callback.
			GiftItemOpen giftItem = this.giftItemPool.GetPooledObject().GetComponent<GiftItemOpen>();
			giftItem.gameObject.SetActive(true);
			giftItem.Init(this.gachaManager.Data.Giftboxes[this.giftboxId].GiftboxIcon, this.GiftItemSelected, i);
			giftItem.InitGiftboxLoading(this.IncrementLoadedCount);

			giftItem.transform.SetParent(this.giftItemContainer);
			giftItem.transform.localScale = Vector3.one;
			this.giftItemsInBox.Add(giftItem);
		}
		
		// A pending item skips the tap. Its id becomes usedItemId, and it opens at once at its
		// stored position, looked up in the pending item's own giftbox.
		if (this.openData.PendingItem != null)
		{
			this.usedItemId = this.openData.PendingItem.ItemId;
			this.OpenGiftbox(this.gachaManager.Data.Giftboxes[this.openData.PendingItem.GiftboxId].GiftboxItems[this.openData.PendingItem.ItemId], this.openData.PendingItem.Position);
		}
	}
	
	/// <summary>
	/// Only the first giftbox id is used. On null or empty data this logs and returns, leaving
	/// giftboxId and openData as they were.
	/// </summary>
	protected override void HandleUIOpenEvent(object data)
	{
		OpenScreenData	openData = (OpenScreenData)data;
		
		if ( openData == null
		  || openData.Giftboxes == null
		  || openData.Giftboxes.Length == 0 )
		{
			gtLogger.LogError("game", "Couldn't open gift select screen. Invalid open data."); 
			return;
		}
		
		this.giftboxId = openData.Giftboxes[0];
		this.openData = openData;
		this.GetComponent<pellaNo.UI.gtCanvas>().exclusiveTouch = false;
	}
	
	protected override void HandleUICloseEvent(string openingScreen = "")
	{
		this.Shutdown();
	}

    protected override void Shutdown()
    {
		if( this.giftboxOpenUI != null )
		{
			GameObject.Destroy(this.giftboxOpenUI.gameObject);
		}
		
        this.iconCache.ClearCache();

		base.Shutdown();
	}
	#endregion
	
	/// <summary>
	/// Taps are dropped until every slot has reported loading. The draw passes the weight total,
	/// prioritized queue and usedItemId by reference, so all draws on this screen share that state.
	/// </summary>
	private void GiftItemSelected(GiftItemOpen giftItem)
	{
		if (this.loadedGiftboxes < numGiftboxes)
		{
			return;
		}
		GachaDataManager.GiftboxItem giftboxItem = this.gachaManager.GetRandomGift(this.giftboxId, giftItem.GiftSelectIndex, ref this.totalGiftWeight, ref this.prioritizedItems, ref this.usedItemId);

		this.OpenGiftbox(giftboxItem, giftItem.GiftSelectIndex);
	}
	
	/// <summary>
	/// The slot's item is recorded first so the grey-out loop below skips it. The overlay is
	/// created only when none exists, and the bottom button is hidden while it plays.
	/// </summary>
	private void OpenGiftbox(GachaDataManager.GiftboxItem giftboxItem, int position)
	{
		this.boxStateIds[position] = giftboxItem.ItemId;
		
		Sprite stickerSprite = null;
		if (this.iconCache != null && this.gachaManager != null)
		{
			stickerSprite = this.iconCache.GetIconFromCache(this.gachaManager.Data.Giftboxes[this.giftboxId].GiftboxItems[this.gachaManager.GetStickerId(this.giftboxId)].ItemIcon);
		}
		
		if( this.giftboxOpenUI == null )
		{
			this.giftboxOpenUI = GameObject.Instantiate(this.giftboxOpenPrefab) as GiftboxOpenUI;
			this.giftboxOpenUI.GetComponent<pellaNo.UI.gtCanvas>().AddToUIManager();
		}
		
		this.GetComponent<pellaNo.UI.gtCanvas>().exclusiveTouch = false;
		this.giftboxOpenUI.Init(giftboxItem, stickerSprite, this.gachaManager, this.OnGiftCollected, this);
		BottomHUD.UpdateOkButton(false, "OK", 0, PriceType.None, 0, null, null);
		this.title.text = "Look what was inside!";

		// grey-out unopened giftboxes
		for (int i = 0; i < this.boxStateIds.Length; ++i)
		{
			if (string.IsNullOrEmpty(this.boxStateIds[i]))
			{
				this.giftItemsInBox[i].IdleGrey();
			}
		}
		
		AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
		if (audioManager != null)
		{
			audioManager.PlaySoundById("giftbox_open", false);
		}
	}
	
	/// <summary>
	/// Runs when the overlay's gift is collected. Every recorded slot shows its item in the opened
	/// idle state, touch returns to this screen, and the other slots are revealed one second later.
	/// </summary>
	private void OnGiftCollected()
	{
		for (int i = 0; i < this.boxStateIds.Length; ++i)
		{
			if (!string.IsNullOrEmpty(this.boxStateIds[i]))
			{
				GachaDataManager.GiftboxItem giftBoxItem = this.gachaManager.Data.Giftboxes[this.giftboxId].GiftboxItems[this.boxStateIds[i]];
				this.giftItemsInBox[i].DisplayGift(giftBoxItem, null, true);
				this.giftItemsInBox[i].OpenIdle();
			}
		}
		
		this.GetComponent<pellaNo.UI.gtCanvas>().exclusiveTouch = true;
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		BottomHUD bottomHud = uiManager.GetUIObjectComponent<BottomHUD>();
		bottomHud.GetComponent<pellaNo.UI.gtCanvas>().IgnoreExclusiveTouch = false;

		BottomHUD.UpdateOkButton(false, "OK", 0, PriceType.None, 0, null, null);

		this.StartCoroutine(this.ShowRevealItemsAfterSeconds(1f));
	}
	
	/// <summary>
	/// Fills each slot still without an item with a reveal draw and shows it greyed; boxStateIds is
	/// left unchanged here. The bottom button follows 1.5 seconds later.
	/// </summary>
	private void OnRevealWaitComplete()
	{
		int numRevealsPerDupe;
		bool isGiftboxComplete = this.gachaManager.IsGiftboxProgressComplete(this.giftboxId, out numRevealsPerDupe);
		
		for (int i = 0; i < this.boxStateIds.Length; ++i)
		{
			if (string.IsNullOrEmpty(this.boxStateIds[i]))
			{
				GachaDataManager.GiftboxItem giftBoxItem = this.gachaManager.GetRevealGift(this.giftboxId, isGiftboxComplete, ref this.usedItemId, ref this.revealCategoriesRemaining, 
				                                                                      	ref this.revealCategoryLists, ref this.totalWeights);
				Sprite stickerSprite = null;
				if (this.iconCache != null)
				{
					stickerSprite = this.iconCache.GetIconFromCache(this.gachaManager.Data.Giftboxes[this.giftboxId].GiftboxItems[this.gachaManager.GetStickerId(this.giftboxId)].ItemIcon);
				}
				
				this.giftItemsInBox[i].Reset();
				this.giftItemsInBox[i].DisplayGift(giftBoxItem, stickerSprite, false);
				this.giftItemsInBox[i].OpenGrey();
			}
		}
		
		this.StartCoroutine(this.ShowOkButtonAfterSeconds(1.5f));
	}
	
	private Sprite GetIconSprite(GachaDataManager.GiftboxItem giftboxItem)
	{
		Sprite iconSprite = null;
		switch (giftboxItem.ItemType)
		{
		case GachaDataManager.ItemType.Sticker:
		case GachaDataManager.ItemType.Clothing:
			if (this.iconCache != null)
			{
				iconSprite = this.iconCache.GetIconFromCache(giftboxItem.ItemIcon);
			}
			break;
		case GachaDataManager.ItemType.Cash:
			if (Use2xAssets())
			{
				iconSprite = this.cashIconx2;
			}
			else
			{
				iconSprite = this.cashIcon;
			}
			break;
		case GachaDataManager.ItemType.Energy:
			if (Use2xAssets())
			{
				iconSprite = this.energyIconx2;
			}
			else
			{
				iconSprite = this.energyIcon;
			}
			break;
		case GachaDataManager.ItemType.Gems:
			if (Use2xAssets())
			{
				iconSprite = this.gemsIconx2;
			}
			else
			{
				iconSprite = this.gemsIcon;
			}
			break;
		}
		
		return iconSprite;
	}
	
	/// <summary>
	/// Resets the bottom button and its touch flag. It then either opens the screen named in the
	/// open data, clearing openData so a second call takes the other path, or runs the return
	/// callback if set and shuts down.
	/// </summary>
	private void ShutdownScreen()
	{
		BottomHUD.UpdateOkButton(false, "OK", 0, PriceType.None, 0, null, null);
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		BottomHUD bottomHud = uiManager.GetUIObjectComponent<BottomHUD>();
		bottomHud.GetComponent<pellaNo.UI.gtCanvas>().IgnoreExclusiveTouch = false;

		if (this.openData != null && !string.IsNullOrEmpty(this.openData.ScreenToReopen))
		{
			GameManager.Instance.GetGtComponent<UIManager>().OpenScreen(this.openData.ScreenToReopen, this.openData.OpenData);
			this.openData = null;
		}
		else
		{
			if (this.gachaManager.OnReturnToGame != null)
			{
				this.gachaManager.OnReturnToGame();
			}
			
			this.Shutdown();
		}
	}
	
	private IEnumerator ShowRevealItemsAfterSeconds(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		
		this.OnRevealWaitComplete();
	}
	
	/// <summary>
	/// After the delay, the bottom HUD may ignore exclusive touch. An event box counts as inactive
	/// when a PromoManager exists and none of its active promos names this giftbox; without a
	/// PromoManager it is treated as active.
	/// </summary>
	private IEnumerator ShowOkButtonAfterSeconds(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		BottomHUD bottomHud = uiManager.GetUIObjectComponent<BottomHUD>();
		bottomHud.GetComponent<pellaNo.UI.gtCanvas>().IgnoreExclusiveTouch = true;

		bool isInactivePromo = false;
		if (this.gachaManager.Data.Giftboxes[this.giftboxId].IsEventBox)
		{
			PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();

			if( promoManager != null )
			{
				bool activePromo = false;
				foreach (Promo promo in promoManager.ActivePromos.Values)
				{
					if (promo.GiftboxId == this.giftboxId)
					{
						activePromo = true;
						break;
					}
				}
	
				isInactivePromo = !activePromo;
			}
		}
		
		// hide the "done" button for inactive event boxes
		if (!isInactivePromo)
		{
			this.doneButton.SetActive(true);
		}
		
		Sprite iconSprite = this.gemsIcon;
		if (Use2xAssets())
		{
			iconSprite = this.gemsIconx2;
		}

		// A box still listed in PendingGiftboxes reopens this screen for free with the same id.
		if (this.gachaManager.PendingGiftboxes.ContainsKey(this.giftboxId))
		{
			BottomHUD.BottomHubButtonPressed nextCallback = delegate()
				{
					BottomHUD.UpdateOkButton(false, "OK", 0, PriceType.None, 0, null, null);
					this.Shutdown();
					GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("GiftSelect", new OpenScreenData(this.giftboxId));
				};
			BottomHUD.UpdateOkButton(true, "Open More", 0, PriceType.None, 0, iconSprite, nextCallback);
		}
		else if (!isInactivePromo)	// don't show the open button again for promo boxes that have been bought and opened
		{
			// The cost on the button is read now, but the press re-reads OpenCost, so the check
			// and the charge use its value at press time.
			int cost = this.gachaManager.Data.Giftboxes[this.giftboxId].OpenCost;
			BottomHUD.BottomHubButtonPressed nextCallback = delegate()
			{
				int gemCost = this.gachaManager.Data.Giftboxes[this.giftboxId].OpenCost;
				// Too few gems opens the not-enough-currency popup; closing the purchase screen
				// from it also opens the Gacha screen.
				if (!GameManager.Instance.CheckCost("gems", gemCost))
				{
					if( !this.waitingForConfirmation )
					{
						PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
						NotEnoughPopup.NoThanksDelegate noThanks = delegate()
						{
							this.waitingForConfirmation = false;
						};
						IAPScreen.IAPClosedDelegate iapClosed = delegate()
						{
							GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Gacha", null);
							this.waitingForConfirmation = false;
						};
						popupManager.PopupNotEnoughCurrency("gems", gemCost, string.Empty, noThanks, iapClosed, null);
						this.waitingForConfirmation = true;
					}
				}
				else if (gemCost > 0 && !this.waitingForConfirmation)
				{
					// Confirming logs the purchase, spends the gems, unlocks the box and reopens
					// this screen for it; either choice clears the waiting flag.
					GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Are you sure?", "This costs " + gemCost + " K-Gems. Touch the OK button to use them.", 
					                                                 "OK", "Cancel", 
					                                                 delegate(Alert popup) 
					{
						GameManager.Instance.GetGtComponent<AnalyticsManager>().LogGiftboxPurchaseEvent(this.giftboxId, gemCost);
						GameManager.Instance.SpendCost("gems", gemCost);
						this.gachaManager.UnlockGiftbox(this.giftboxId);

						BottomHUD.UpdateOkButton(false, "OK", 0, PriceType.None, 0, null, null);
						this.Shutdown();
						GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("GiftSelect", new OpenScreenData(this.giftboxId));
						this.waitingForConfirmation = false;
					},
					                                                 delegate(Alert a) 
					{
						this.waitingForConfirmation = false;
					});
					this.waitingForConfirmation = true;
				}
			};
			BottomHUD.UpdateOkButton(true, "Open More", 0, PriceType.None, cost, iconSprite, nextCallback);
		}
		else
		{
			// Inactive promo boxes that are not pending get only a Done button, which takes the
			// same path as closing the screen.
			BottomHUD.BottomHubButtonPressed nextCallback = this.OnDoneClicked;
			BottomHUD.UpdateOkButton(true, "Done", 0, PriceType.None, 0, null, nextCallback);
		}
	}
	
	private void IncrementLoadedCount()
	{
		++this.loadedGiftboxes;
	}
}
