/*
 * Runs a wardrobe screen for editing how a character looks. The character is either the player or,
 * while gifting is active, a friend or NPC. Start picks that character and its customization
 * handler, chooses a starting category and begins editing. CustTypeSelected rebuilds scrollItems
 * from the engine's equippable store items, filtering them and moving featured ones under a
 * header. The scroll rect then pulls rows through GetCount, GetItemHeight and GetItem, and each
 * row covers GetItemsPerCell consecutive entries. Tapping an item equips or removes it and may
 * open the colour picker, whose choices re-tint icons through colourEquippedCallbacks. Every exit
 * (OK, close, Android back) goes through OnOkClicked, which offers checkout, blocks the exit
 * through IsTrapped, or finishes editing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using pellaNo.UI;

/// <summary>
/// Awake reads gtCanvas from this same object, so the attribute makes Unity add one whenever this
/// component is added.
/// </summary>
[RequireComponent(typeof(gtCanvas))]
public class CustScreen : UISceneScreen, gtScrollRectItemCreator
{
	/// <summary>
	/// Category tabs; a tab's list index is the id passed to CustTypeSelected. Entries 0 and 1 are
	/// the body categories, which are hidden while gifting.
	/// </summary>
	public List<CustType> CustomizationTypes;

	public Toggle AllToggle;
	public Toggle PurchaseOnlyToggle;
	/// <summary>
	/// Mirrors PurchaseOnlyToggle. When true, CustTypeSelected drops every item the handler has not
	/// unlocked.
	/// </summary>
	private bool viewOnlyPurchased = false;

	public CellsSet CustItemSetPrefab;
	public CellsSet CustItemFeaturedSetPrefab;
	public GameObject FeaturedHeaderPrefab;
	public gtScrollRect ScrollRect;
	public CustColourPicker CustColourPicker;
	public Animator MenuAnimator;

	[SerializeField] private PlacedCharacter placedCharacter;
	[SerializeField] private gtImage backgroundImage;

	/// <summary>
	/// Index of the category currently listed, or -1 before the first CustTypeSelected. It can
	/// point past CustomizationTypes in featured-only mode (for example 99), which is why
	/// SetUpCustItem bounds-checks it.
	/// </summary>
	private int selectedType = -1;

	/// <summary>
	/// Written by HandleUIOpenEvent and read once by Start: -1 means the default category 2. Start
	/// treats 99 as featured-only only while CustomizationTypes has at most 99 entries.
	/// </summary>
	private int inSelectedType = -1;

	/// <summary>
	/// Pool keys; they must match both the dictionary given to SetItemPools in Start and the keys
	/// GetItem passes to GetPooledItem.
	/// </summary>
	private const string CellKey = "cust_item_set";
	private const string CellHeaderKey = "cust_featured_header";
	private const string CellFeaturedKey = "cust_featured_item_set";

	private gtCanvas canvas;

	/// <summary>
	/// True when the variable "player_selected" is 0. In that mode items above level 1 are filtered
	/// out, and FinishEditing skips the headshot and friend-record save.
	/// </summary>
	private bool playerSelect;

	private CustomizationEngine customizationEngine;
	private Player player;
	private PopupManager popupManager;
	private CustomizationHandler customizationHandler;
	private GiftingEngine giftingEngine;

	private List<CustScrollItem> scrollItems;
	private List<StoreItem> storeItems;
    /// <summary>
    /// One multicast delegate per colour category, combined from the GenerateImageWithColour of
    /// every set-up icon in that category. CustColourSelected invokes it so visible icons re-tint,
    /// and CustTypeSelected clears it whenever the list is rebuilt.
    /// </summary>
    private Dictionary<string, System.Action<Color>> colourEquippedCallbacks = new Dictionary<string, System.Action<Color> >();

    /// <summary>
    /// Slot names FinishEditing checks to decide whether the upper body changed. Together with the
    /// Boy or Girl list picked by player.Sex, a change in any of them counts toward the headshot
    /// and friend-record refresh.
    /// </summary>
    private readonly string[] CommonUpperTorsoParts = {
        "iris",
        "eye",
        "nose",
        "mouth",
        "brows",
        "head",
        "body",
        "hair",
        "earring",
        "glasses",
        "accessory_face",
        "accessory_body",
        "tops"
    };

    private readonly string[] BoyUpperTorsoParts = {
        "facial_hair",
        "tattoo_body"
    };

    private readonly string[] GirlUpperTorsoParts = {
        "makeup",
        "dresses",
        "bag"
    };

    /// <summary>
    /// Colour categories checked the same way as the upper-torso slots, again extended by the
    /// sex-specific list below.
    /// </summary>
    private readonly string[] CommonUpperColours = {
        "eye_colour",
        "skin_colour",
        "eyebrow_colour",
        "hair_colour"
    };

    private readonly string[] BoyUpperColours = {
        "beard_colour"
    };

    private readonly string[] GirlUpperColours = {
        "lipstick_colour",
        "makeup_colour"
    };

	/// <summary>
	/// customizationHandler is still null here, so the OK button is first shown with a zero
	/// unpurchased count.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		canvas = gameObject.GetComponent<gtCanvas>();
		CustColourPicker.Initialize();

		UpdateBottomHudOkButton();
	}

	protected override void Start()
	{
		base.Start();

		// The pools must be registered before CustTypeSelected runs below, since that ends in
		// RefreshContainer, which asks GetItem for pooled cells.
		gtScrollRect sr = ScrollRect;
		sr.SetItemPools(new Dictionary<string, GameObject>()
		{
			{CellKey, CustItemSetPrefab.gameObject},
			{CellHeaderKey, FeaturedHeaderPrefab.gameObject},
			{CellFeaturedKey, CustItemFeaturedSetPrefab.gameObject},
		});

		customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
		giftingEngine = GameManager.Instance.GetGtComponent<GiftingEngine>();

		playerSelect = (GameManager.Instance.GetGtComponent<VariableTable>().GetValue("player_selected")==0);
		popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		player = GameManager.Instance.GetGtComponent<Player>();

		scrollItems = new List<CustScrollItem>();

		// Starting category index: 2 unless HandleUIOpenEvent resolved one, and always 2 while
		// gifting.
		int categorySelected = 2;
		if(inSelectedType >= 0)
		{
			categorySelected = inSelectedType;
		}

		// Stays girl unless the edited character is a boy; it is passed to every tab's Setup.
		Player.SexType playerSex = Player.SexType.girl;
		if (!giftingEngine.IsActive) 
		{
			if (player.Sex == Player.SexType.boy)
			{
				playerSex = Player.SexType.boy;
			}

			// Editing the player's own look: the player's handler is pointed at the placed
			// character's scene so edits render on it.
			placedCharacter.PlacePlayerCharacter(true);

			customizationHandler = player.CustomizationHandler;
			customizationHandler.FlashScene = placedCharacter.FlashScene;
		}
		else
		{
			// A sent gift closes the screen; OnDestroy removes this subscription.
			giftingEngine.OnGiftSent += this.Shutdown;

			switch (giftingEngine.CustCharType) 
			{
				case GiftingEngine.CharacterType.Friend:
					if (giftingEngine.CustFriend.Sex == Player.SexType.boy)
					{
						playerSex = Player.SexType.boy;
					}

					placedCharacter.PlaceFriendCharacter (giftingEngine.CustFriend);

					NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
					NPC fromNPC = npcManager.GetNPCByUniqueId(giftingEngine.CustFriend.Id); 

					// The friend is edited through the NPC with the same id. Every item the friend
					// has unlocked is unlocked on that handler, so the filters and lock checks
					// treat them as owned.
					fromNPC.GetCustomizationHandler(placedCharacter.FlashScene);
					customizationHandler = fromNPC.Customizations;

					foreach(string cust in giftingEngine.CustFriend.UnlockedItems)
					{
						customizationHandler.UnlockItem(new string[] {cust});
					}

					break;
				
				case GiftingEngine.CharacterType.NPC:
					if (giftingEngine.CustNPC.Sex == Player.SexType.boy)
					{
						playerSex = Player.SexType.boy;
					}

					placedCharacter.PlaceNPCCharacter (giftingEngine.CustNPC);
					customizationHandler = giftingEngine.CustNPC.Customizations;
					break;
			}

			// Gifting ignores any category chosen by HandleUIOpenEvent.
			categorySelected = 2;
		}

		ShowBodyCategories (!giftingEngine.IsActive);

		if(CustomizationTypes == null)
        {
            gtLogger.LogError("CustScreen", "CustomizationTypes is null which means the prefab is borked.");
        }
		else { 
			// A valid index selects that tab and shows the filter toggles. Anything else lists the
			// "featured" category with every tab and both toggles hidden.
			if(CustomizationTypes.Count > categorySelected) {
				if (CustomizationTypes[categorySelected] != null) 
				{
					CustTypeSelected(categorySelected, CustomizationTypes[categorySelected].CategoryId);
					CustomizationTypes[categorySelected].GetComponent<Toggle>().isOn = true;

					for(int i=0; i<CustomizationTypes.Count; i++)
					{
						// The first two (body) tabs appear only outside gifting; tabs from index 2
						// on are always shown.
						CustomizationTypes[i].gameObject.SetActive(i >= 2 || !giftingEngine.IsActive);
						CustomizationTypes[i].Setup(i, (id, categoryId) => CustTypeSelected(id, categoryId), playerSex);
					}

					AllToggle.gameObject.SetActive(true);
					PurchaseOnlyToggle.gameObject.SetActive(true);
				} 
				else 
				{
					gtLogger.LogError("CustScreen", "CustomizationTypes[custCategorySelected] is null, this means the prefab's borked.");
				}
			}
			else 
			{
				CustTypeSelected(categorySelected, "featured");

				for(int i=0; i<CustomizationTypes.Count; i++)
				{
					CustomizationTypes[i].gameObject.SetActive(false);
					CustomizationTypes[i].Setup(i, (id, categoryId) => CustTypeSelected(id, categoryId), playerSex);
				}

				AllToggle.gameObject.SetActive(false);
				PurchaseOnlyToggle.gameObject.SetActive(false);
			}

			for(int i=0; i<CustomizationTypes.Count; i++)
			{
				CustomizationTypes[i].Setup(i, (id, categoryId) => CustTypeSelected(id, categoryId), playerSex);
			}
		}

		// Starts the edit session that FinishEditing closes through EndEditing.
		customizationHandler.StartEditing();

		if (canvas)
		{
			canvas.Open();
		}
	}

	/// <summary>
	/// Resets the shared bottom HUD OK button with false, a zero count and no callback, undoing
	/// UpdateBottomHudOkButton.
	/// </summary>
	void OnDestroy ()
	{
		if (giftingEngine != null)
		{
			giftingEngine.OnGiftSent -= this.Shutdown;
		}
		BottomHUD.UpdateOkButton (false, "OK", 0, 0, 0, null, null);
	}

	public override string ScreenName
	{
		get { return "Customization"; }
	}

	/// <summary>
	/// Maps the opening data to inSelectedType. "player_select" hides the filter toggles,
	/// "featured_" strings set 99 and may swap the background, and other strings are matched
	/// against tab CategoryIds. Null, empty or non-string data gives -1.
	/// </summary>
	protected override void HandleUIOpenEvent (object data)
	{
		string categoryId = data as string;
		if(!string.IsNullOrEmpty(categoryId))
		{
			if(categoryId == "player_select")
			{
				AllToggle.gameObject.SetActive(false);
				PurchaseOnlyToggle.gameObject.SetActive(false);

				inSelectedType = -1;
			}
			else if(categoryId.Contains("featured_"))
			{
				// Drops the first nine characters, the length of "featured_", so "featured_x"
				// becomes "x".
				string featuredType = categoryId.Substring(9);
				GameManager gm = GameManager.Instance;
				var engine = gm.GetGtComponent<CustomizationEngine>();
				var bgImage = engine.GetFeaturedCustBackground(featuredType);
				if(backgroundImage != null && bgImage != null) {
					backgroundImage.sprite = bgImage;
					backgroundImage.sprite2x = backgroundImage.sprite;
				}

				inSelectedType = 99;
			}
			else
			{
				// An unmatched id leaves inSelectedType at its previous value.
				for (int i = 0; i < CustomizationTypes.Count; ++i)
				{
					if (categoryId == CustomizationTypes [i].CategoryId)
					{
						inSelectedType = i;
						break;
					}
				}
			}
		} 
		else
		{
			inSelectedType = -1;
		}

		// Requests a "wardrobe" ad here; OnOkClicked shows it on a clean exit.
		GameManager.Instance.GetGtComponent<AdManager>().FetchMoPubAd("wardrobe");
	}

	/// <summary>
	/// Closing runs the same checkout and trap checks as pressing OK.
	/// </summary>
	protected override void HandleUICloseEvent(string openingScreen = "")
	{
		OnOkClicked();
	}

	protected override void Shutdown ()
	{
		var cache = GameManager.Instance.GetGtComponent<CustIconCache>();
		if(cache != null)
		{
			cache.ClearCache();
		}

		base.Shutdown();
	}

	/// <summary>
	/// The unpurchased count may have changed while another canvas screen was on top, so the OK
	/// button is rebuilt.
	/// </summary>
	public override void OnUICanvasScreenClosed(string canvasScreenName)
	{
		base.OnUICanvasScreenClosed(canvasScreenName);

		UpdateBottomHudOkButton();
	}

	public override void AndroidClose()
	{
		OnOkClicked();
	}

	/// <summary>
	/// Has three outcomes. Worn but unpaid items or colours open a checkout popup. Otherwise the
	/// screen closes unless IsTrapped; if trapped, CancelShutdown keeps it open.
	/// </summary>
	public void OnOkClicked()
	{
		List<StoreItem> unpurchasedItems = customizationEngine.GetUnpurchasedStoreItems(customizationHandler);
		List<StoreColourItem> unpurchasedColourItems = customizationEngine.GetUnpurchasedStoreColourItems(customizationHandler);
		if (unpurchasedItems.Count > 0 || unpurchasedColourItems.Count > 0)
		{
			if (popupManager)
			{
				// Popup totals: "cash" sums every positive SoftCost, and "gems" only counts
				// HardCost on items with no soft cost. Items (soft 100, hard 5) and (soft 0, hard
				// 3) give cash 100 and gems 3.
				Dictionary<string, int> replacements = new Dictionary<string, int>();
				string statstring = string.Format("Looking good! Would you like to purchase the items you're wearing?");

				foreach (StoreItem unpurchasedItem in unpurchasedItems)
				{
					if (unpurchasedItem.SoftCost > 0)
					{
						if (!replacements.ContainsKey("cash"))
						{
							replacements.Add("cash", unpurchasedItem.SoftCost);
						}
						else
						{
							replacements["cash"] += unpurchasedItem.SoftCost;
						}
					}
					if (unpurchasedItem.HardCost > 0 && unpurchasedItem.SoftCost <= 0)
					{
						if (!replacements.ContainsKey("gems"))
						{
							replacements.Add("gems", unpurchasedItem.HardCost);
						}
						else
						{
							replacements["gems"] += unpurchasedItem.HardCost;
						}
					}
				}

				foreach (StoreColourItem unpurchasedColourItem in unpurchasedColourItems)
				{
					if (unpurchasedColourItem.SoftCost > 0)
					{
						if (!replacements.ContainsKey("cash"))
						{
							replacements.Add("cash", unpurchasedColourItem.SoftCost);
						}
						else
						{
							replacements["cash"] += unpurchasedColourItem.SoftCost;
						}
					}
					if (unpurchasedColourItem.HardCost > 0 && unpurchasedColourItem.SoftCost <= 0)
					{
						if (!replacements.ContainsKey("gems"))
						{
							replacements.Add("gems", unpurchasedColourItem.HardCost);
						}
						else
						{
							replacements["gems"] += unpurchasedColourItem.HardCost;
						}
					}
				}

				// Confirming goes to OnBuyNow; declining goes to OpenAllDone.
				popupManager.PopupSpendCurrency("Checkout?", statstring, replacements, OnBuyNow, OpenAllDone);
			}
		}
		else if(!IsTrapped())
		{
			FinishEditing(false);
			customizationEngine.DeactivateItemCallouts();

			GameManager.Instance.GetGtComponent<CustIconCache>().ClearCache();
			GameManager.Instance.GetGtComponent<AdManager>().ShowMoPubAd();
		}
		else 
		{
			CancelShutdown();
		}
	}

	/// <summary>
	/// Offers either reverting every unpurchased change and leaving (RemoveAndExit) or returning to
	/// the wardrobe (OnKeepLooking).
	/// </summary>
	void OpenAllDone (LevelupPopup popup)
	{
		if (popupManager)
		{
			string statstring = "Tap \"Remove and Exit\" to remove all unpurchased items and leave the wardrobe, or tap \"Keep Looking\" to return to the wardrobe to try on more clothing";
			popupManager.PopupAlert("All Done?", statstring, "Remove & Exit", "Keep Looking", RemoveAndExit, OnKeepLooking, "popup_generic", string.Empty, true);
		}
	}

	void RemoveAndExit(Alert popup)
	{
		FinishEditing(true);
	}

	/// <summary>
	/// Fetches the unpurchased lists again instead of reusing the ones OnOkClicked priced.
	/// </summary>
	void OnBuyNow (LevelupPopup popup)
	{
		List<StoreItem> unpurchasedItems = customizationEngine.GetUnpurchasedStoreItems(customizationHandler);
		List<StoreColourItem> unpurchasedColourItems = customizationEngine.GetUnpurchasedStoreColourItems(customizationHandler);

		//check to see if player has enough currency
		bool foundPurchaseableItems = true;
		// One unaffordable item or colour blocks the whole checkout; nothing is bought partially.
		for (int i = 0; i < unpurchasedItems.Count; ++i)
		{
			if (!player.CanPurchaseItem(unpurchasedItems[i]))
			{
				foundPurchaseableItems = false;
				break;
			}
		}

		for (int i = 0; i < unpurchasedColourItems.Count; ++i)
		{
			if (!player.CanPurchaseItem(unpurchasedColourItems[i]))
			{
				foundPurchaseableItems = false;
				break;
			}
		}

		//alert player if we are short on coin
		if (!foundPurchaseableItems)
		{	
			// Unlike the popup totals, these add both costs of every entry. The gems popup wins
			// only when the hard total exceeds the player's gems; otherwise any soft total shows
			// the cash popup. Hard 5 with 10 gems and soft 200 shows cash 200.
			int totalCost = 0;
			int totalHardCost = 0;
			for (int i = 0; i < unpurchasedItems.Count; ++i)
			{
				var item = unpurchasedItems [i];
				totalCost += item.SoftCost;
				totalHardCost += item.HardCost;
			}

			for (int i = 0; i < unpurchasedColourItems.Count; ++i)
			{
				var item = unpurchasedColourItems [i];
				totalCost += item.SoftCost;
				totalHardCost += item.HardCost;
			}

			//show dialogs
			if (totalHardCost > 0 && totalHardCost > player.Data.GetValue("gems"))
			{
				popupManager.PopupNotEnoughCurrency("gems", totalHardCost);
			}
			else if (totalCost > 0)
			{
				popupManager.PopupNotEnoughCurrency("cash", totalCost);
			}

			// Keeps the screen open so the player can change the outfit.
			CancelShutdown();
		}
		else
		{
			//the player has enough so charge them for the items
			QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
			AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();

			bool boughtHardCost = false;
			bool boughtSoftCost = false;

			for (int i = 0; i < unpurchasedItems.Count; ++i)
			{
				var item = unpurchasedItems [i];

				player.PurchaseItem(item, customizationHandler);
				// Quest progress for "buy_item" is reported for clothing items only, not for
				// colours.
				questManager.Data.GoalProgressCheck(gtHelpers.Hash("buy_item"), gtHelpers.Hash(item.Name), 0, 0);

				if (item.SoftCost > 0)
				{
					boughtSoftCost = true;
					analyticsManager.LogCurrencySink(item.SoftCost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.SC_SINK, item.Name, item.CategoryId);
				}
				if (item.HardCost > 0)
				{
					boughtHardCost = true;
					analyticsManager.LogCurrencySink(item.HardCost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, item.Name, item.CategoryId);
					// Records that clothing has been bought with gems at least once.
					VariableTable vars = GameManager.Instance.GetGtComponent<VariableTable>();
					if (vars) 
					{
						vars.SetValue("first_clothing_gem_purchase", 1);
					}
				}
			}

			for (int i = 0; i < unpurchasedColourItems.Count; ++i)
			{
				var item = unpurchasedColourItems [i];

				player.PurchaseItem(item, customizationHandler);

				if (item.SoftCost > 0)
				{
					boughtSoftCost = true;
					analyticsManager.LogCurrencySink(item.SoftCost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.SC_SINK, item.ColourId, item.ColourCategory);
				}
				if (item.HardCost > 0)
				{
					boughtHardCost = true;
					analyticsManager.LogCurrencySink(item.HardCost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, item.ColourId, item.ColourCategory);
				}
			}

			AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
			if (audioManager != null)
			{
				// A gem purchase plays its sound even when cash was also spent.
				if (boughtHardCost)
				{
					audioManager.PlaySoundById("purchase_with_gems", false);
				}
				else if (boughtSoftCost)
				{
					audioManager.PlaySoundById("purchase_with_cash", false);
				}
			}

			// Purchases done, so the edits are kept and saved.
			FinishEditing(false);
		}
	}

	public void OnKeepLooking(Alert popup)
	{
		CancelShutdown();
		popup.OnCloseButton();
	}

	/// <summary>
	/// The "change_top" variable names an item the player must stop wearing. Leaving is blocked
	/// while it is still the player's equipped top, or (for girls) equipped dress. An empty
	/// variable never traps. It reads player.CustomizationHandler, not customizationHandler.
	/// </summary>
	bool IsTrapped()
	{
		VariableTable vars = GameManager.Instance.GetGtComponent<VariableTable>();
		string willChangeIntoto = vars.GetString("change_top");
		string currentlyEquipped = player.CustomizationHandler.EquippedCustomizations["tops"];

		bool isDress = false;
		if (player.Sex == Player.SexType.girl)
		{
			string currentlyEquippedDress = player.CustomizationHandler.EquippedCustomizations["dresses"];
			isDress = willChangeIntoto == currentlyEquippedDress;
		}

		if(!string.IsNullOrEmpty(willChangeIntoto))
		{
			if(willChangeIntoto == currentlyEquipped || isDress)
			{
				popupManager.PopupSimple("Change Your Top", "Change your top by tapping the icon of the item you'd like to wear.", "ok", null, "popup_generic");
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Forces a rebuild of the current category with the new filter; selectedType must be a valid
	/// tab index here.
	/// </summary>
	public void ToggleViewOnlyPurchased()
	{
		AudioManager audio = GameManager.Instance.GetGtComponent<AudioManager>();
		if (audio != null)
		{
			audio.PlaySoundById("click_02", true);
		}

		viewOnlyPurchased = PurchaseOnlyToggle.isOn;
		CustTypeSelected(selectedType, CustomizationTypes[selectedType].CategoryId, true);
	}

	public void ShowColourPicker()
	{
		CustColourPicker.IsOpen = true;

		// Both triggers are reset first so a trigger still pending from an earlier call cannot
		// fire after this one.
		MenuAnimator.ResetTrigger("show_colours");
		MenuAnimator.ResetTrigger("show_types");
		MenuAnimator.SetTrigger("show_colours");
	}

	public void HideColourPicker()
	{
		CustColourPicker.IsOpen = false;
		MenuAnimator.ResetTrigger("show_colours");
		MenuAnimator.ResetTrigger("show_types");
		MenuAnimator.SetTrigger("show_types");
	}

	/// <summary>
	/// Needs at least two tabs; with fewer it does nothing.
	/// </summary>
	public void ShowBodyCategories(bool visible)
	{
		if(CustomizationTypes != null && CustomizationTypes.Count >= 2)
		{
			CustomizationTypes[0].gameObject.SetActive(visible);
			CustomizationTypes[1].gameObject.SetActive(visible);
		}
	}

	/// <summary>
	/// Row count: each item type's entries are divided by items per cell and rounded up. With 3 per
	/// cell, 7 normal and 4 featured entries give 3 + 2 = 5 rows. The header entry is not counted
	/// itself; it shares a row with the blank featured entry placed after it.
	/// </summary>
	public int GetCount() {
		int normalsCount = Mathf.CeilToInt(GetNumNormalItems() / (float)GetItemsPerCell());
		int featuredCount = Mathf.CeilToInt(GetNumFeaturedItems() / (float)GetItemsPerCell());
		return normalsCount + featuredCount;
	}

	/// <summary>
	/// A row's height comes from the type of its first entry, at index row × items per cell.
	/// </summary>
	public float GetItemHeight(int index)
	{
		var thisScrollItem = scrollItems[index * GetItemsPerCell()];
		if (thisScrollItem.type == CustScrollItemType.Header) {
			return FeaturedHeaderPrefab.GetComponent<RectTransform>().rect.height;
		} else if (thisScrollItem.type == CustScrollItemType.Featured) {
			return CustItemFeaturedSetPrefab.GetComponent<RectTransform>().rect.height;
		} else {
			return CustItemSetPrefab.GetComponent<RectTransform>().rect.height;
		}
	}

	/// <summary>
	/// index arrives as a row number and becomes the first entry index. Normal and featured cells
	/// fill their slots from consecutive entries, while header cells are returned without slot
	/// setup.
	/// </summary>
	public GameObject GetItem(gtScrollRect scrollRect, int index) {
		int cellCount = GetItemsPerCell();

		index *= cellCount;

		var thisScrollItem = scrollItems[index];

		GameObject cell = null;
		if (thisScrollItem.type == CustScrollItemType.Header) {
			cell = scrollRect.GetPooledItem(CellHeaderKey);
		} else if (thisScrollItem.type == CustScrollItemType.Featured) {
			cell = scrollRect.GetPooledItem(CellFeaturedKey);
		} else {
			cell = scrollRect.GetPooledItem(CellKey);
		}

		if (thisScrollItem.type == CustScrollItemType.Normal || thisScrollItem.type == CustScrollItemType.Featured) {
			// Slots past the end of scrollItems are hidden by SetUpCustItem, so a short last row
			// shows empty spaces.
			GameObject[] orderedItems = cell.GetComponent<CellsSet>().Items;
			for (int i = 0; i < orderedItems.Length; ++i)
			{
				var custItem = orderedItems[i].GetComponent<CustItem>();
				SetUpCustItem(custItem, index);
				index++;
			}
		}

		return cell;
	}


	private int GetNumNormalItems() {
		int count = 0;
		foreach (var item in scrollItems) {
			if (item.type == CustScrollItemType.Normal) {
				count++;
			}
		}

		return count;
	}
		
	private int GetNumFeaturedItems() {
		int count = 0;
		foreach (var item in scrollItems) {
			if (item.type == CustScrollItemType.Featured) {
				count++;
			}
		}

		return count;
	}

	/// <summary>
	/// Binds one slot to one entry. It hides the slot past the end or for blank entries (null
	/// item), rewires the icon's colour subscription, then marks it selected when its customization
	/// is the one equipped in its slot.
	/// </summary>
	private void SetUpCustItem(CustItem item, int index)
	{
		item.gameObject.SetActive(index < scrollItems.Count);
		if(index >= scrollItems.Count)
		{
			//no more items for this row
			return;
		}

		var scrollItem = scrollItems[index];

		StoreItem storeItem = scrollItem.item;
		if (storeItem == null) 
		{
			item.gameObject.SetActive (false);
			return;
		}

		pellaNo.Rendering.Customization customization = placedCharacter.FlashScene.GetSceneData().GetCustomization(storeItem.Name);
		CustItemIcon icon = item.GetComponent<CustItemIcon>();
        // Pooled slots are reused, so this icon's handler is removed from the category it may
        // still be subscribed to. Doing it before the Combine below keeps the icon from being
        // subscribed twice when the category is unchanged.
        if(item.CustInfo != null &&
           item.CustInfo.ColourCategory != null &&
           colourEquippedCallbacks.ContainsKey(item.CustInfo.ColourCategory))
        {
            var val = colourEquippedCallbacks;
            var tbl = val;
            var key = item.CustInfo.ColourCategory;
            var currentCallback = tbl[key];

            val[key] = (System.Action<Color>)System.Delegate.Remove(currentCallback, new System.Action<Color>(icon.GenerateImageWithColour));
        }
		item.Setup(customization, storeItem, IsCustRemovable(customization), customizationHandler, player, this.CustItemSelected);

        icon.SetUpStoreIcon(storeItem, customization);

        // Items with a colour category are tinted with the currently equipped colour now, then
        // subscribed for later colour changes.
        if ( ! string.IsNullOrEmpty(storeItem.ColourCategory))
        {
            icon.GenerateImageWithColour(customizationEngine.GetStoreColourItem(
                storeItem.ColourCategory,
                customizationHandler.EquippedColours[storeItem.ColourCategory]).Colour);

            if (colourEquippedCallbacks.ContainsKey(storeItem.ColourCategory))
            {
                var val = colourEquippedCallbacks;
                var tbl = val;
                var key = storeItem.ColourCategory;
                var currentCallback = tbl[key];

                val[key] = (System.Action<Color>)System.Delegate.Combine(currentCallback, new System.Action<Color>(icon.GenerateImageWithColour));
            }
            else
            {
                colourEquippedCallbacks[storeItem.ColourCategory] = new System.Action<Color>(icon.GenerateImageWithColour);
            }
        }

		//check if their item is selected
		string slot = customization.slot;

		// TightsFix can give the name that is actually equipped for this item; when non-empty it
		// replaces customization.name in the comparison.
		string tightsFix = customizationEngine.TightsFix(customization, storeItem, customizationHandler, player.Sex);
		string custName = customization.name;
		if(!string.IsNullOrEmpty(tightsFix))
			custName = tightsFix;
		
		string equippedCustomization = customizationHandler.EquippedCustomizations[slot];
		
		bool selected = (equippedCustomization == custName);
		
		if(slot == "tights")
		{
			//fixes tights_07 and tights_07_flat as same
			selected = (equippedCustomization == custName ||
			            equippedCustomization + "_flat" == custName);
		}
		else if(slot == "mouth")
		{
            //lipstick items do not include the color, so we'll just assume gi01 can't be
            // lipstick or makeup.
            var result = equippedCustomization;
			// Mouth names are compared only up to their first underscore; both names must contain
			// '_' followed by at least two characters.
			var resultName = result.Substring(0, result.IndexOf('_'));
			var customizationName = customization.name.Substring(0, customization.name.IndexOf('_'));
            

            // In the "makeup" tab the two characters after the underscore are appended to each
            // prefix too. This is skipped only when the equipped pair is "gi" and the item's pair
            // is "01".
            if( ! selected &&
                selectedType < CustomizationTypes.Count &&
                CustomizationTypes[selectedType].CategoryId == "makeup" &&
                slot == "mouth") {
                var resultNum = result.Substring(resultName.Length + 1, 2);
				var custNum = customization.name.Substring(customizationName.Length + 1, 2);

                if(resultNum != "gi" || custNum != "01") {
                    resultName += resultNum;
                    customizationName += custNum;
                }
            }
			
			selected = (resultName == customizationName);		
		}
		
		item.SetSelected(selected);			
	}

	/// <summary>
	/// Uses the slot count of the normal set prefab for every row type, including featured rows; it
	/// falls back to 1 when the prefab has no slots.
	/// </summary>
	private int GetItemsPerCell()
	{
		int cellCount = 1;

		var set = CustItemSetPrefab;
		
		if(set.Items != null && set.Items.Length > 0)
		{
			cellCount = set.Items.Length;
		}

		return cellCount;
	}

	/// <summary>
	/// One list entry. A blank entry (null item) is padding, which SetUpCustItem hides.
	/// </summary>
	public struct CustScrollItem {
		public CustScrollItemType type;
		public StoreItem item;
		public CustScrollItem(CustScrollItemType t = CustScrollItemType.Normal, StoreItem i = null) {
			this.type = t;
			this.item = i;
		}
	}

	public enum CustScrollItemType {
		Normal,
		Featured,
		Header
	}

	public delegate void TypeSelectedCallback(int id, string categoryId);
	private void CustTypeSelected(int id, string categoryId, bool forceUpdate = false)
	{
		// Reselecting the current tab is a no-op unless forced; "featured" always rebuilds.
		if (!forceUpdate && selectedType == id && categoryId != "featured") //no work to do
		{
			return;		
		}
		// Every icon is about to be set up again, so the old colour subscriptions are dropped.
		HideColourPicker();
        colourEquippedCallbacks.Clear();

		selectedType = id;
		
		scrollItems.Clear();
		
		storeItems = customizationEngine.GetEquippableStoreItems(customizationHandler, categoryId);
		
		foreach(var item in storeItems)
		{
			CustScrollItem scrollItem = new CustScrollItem();

			if (customizationEngine.StoreItemIsFeatured(item))
			{
				scrollItem.type = CustScrollItemType.Featured;
			}
			else
			{
				scrollItem.type = CustScrollItemType.Normal;
			}

			scrollItem.item = item;

			scrollItems.Add (scrollItem);
		}

		bool foundFeaturedItem = false;
		List<CustScrollItem> featuredItems = new List<CustScrollItem>();

		// Removes entries that, while gifting, have no gift or NPC price, and in player select,
		// need a level above 1. With the purchased-only filter it also removes locked items.
		// Hidden items go when locked or a "_flat" variant, and Hidden == 2 always goes. Remaining
		// featured entries move out to featuredItems.
		scrollItems.RemoveAll(scrollItem => {

			if (giftingEngine.IsActive && scrollItem.item.GiftSoftCost <= 0 
				&& scrollItem.item.GiftHardCost <= 0 
				&& scrollItem.item.NpcHardCost <= 0 
				&& scrollItem.item.NpcSoftCost <= 0)
			{
				return true;
			}
			
			if(playerSelect && scrollItem.item.Level > 1)
			{
				return true;
			} 

			bool isUnlocked = customizationHandler.IsItemUnlocked(new string[] {scrollItem.item.Name});

			if (viewOnlyPurchased && !isUnlocked)
			{
				return true;
			}

			// Matches "_flat" anywhere in the name, not only at the end.
			bool flatItem = scrollItem.item.Name.LastIndexOf("_flat") != -1;
			bool hiddenItem = scrollItem.item.Hidden > 0;

			if(hiddenItem && (!isUnlocked || flatItem))
			{
				return true;
			}

			if (scrollItem.item.Hidden == 2)
			{
				return true;
			}

			if (scrollItem.type == CustScrollItemType.Featured)
			{
				if (!viewOnlyPurchased || (viewOnlyPurchased && isUnlocked))
				{
					// Inserting at 0 reverses store order; the inserts at index 2 below reverse it
					// back.
					featuredItems.Insert(0, scrollItem);
					foundFeaturedItem = true;
					return true;
				}
			}

			return false;
		});

		// Builds the top block: a header and one blank, plus a second blank when the featured
		// count is odd, so the block always has an even size. Featured A, B, C become Header,
		// blank, A, B, C, blank.
		if (foundFeaturedItem) {
			scrollItems.Insert(0, new CustScrollItem(CustScrollItemType.Header));
			scrollItems.Insert(1, new CustScrollItem(CustScrollItemType.Featured));
		}

		if (featuredItems.Count > 0 && featuredItems.Count % 2 == 1) {
			scrollItems.Insert(2, new CustScrollItem(CustScrollItemType.Featured));
		}

		foreach(CustScrollItem item in featuredItems) {
			scrollItems.Insert(2, item);
		}

		// Scrolls back to the top (normalized y of 1) and stops any fling before the rows are
		// rebuilt.
		ScrollRect.normalizedPosition = Vector2.one;
		ScrollRect.velocity = Vector2.zero;
		ScrollRect.RefreshContainer();
	}

	public delegate void ItemSelectedCallback(pellaNo.Rendering.Customization customization, StoreItem custInfo, bool remove, CustItem thisItem);
	/// <summary>
	/// The level check applies only to items not yet unlocked. Otherwise the item is removed or
	/// equipped. Makeup and tights adjustments are computed from the state before
	/// EquipCustomization and applied after it.
	/// </summary>
	private void CustItemSelected(pellaNo.Rendering.Customization customization, StoreItem storeItem, bool remove, CustItem custItem)
	{
		//selected change item
		if (!customizationHandler.IsItemUnlocked(new string[] { customization.name}) && storeItem.Level > player.Data.CurrentLevel)
		{
			if (popupManager)
			{
				popupManager.PopupSimple("Item Locked", string.Format("You must be level {0} to access this item.", storeItem.Level), "Okay", null, "popup_lock");
			}

			HideColourPicker();

			return;
		}
		
		
		if (remove)
		{
			customizationEngine.UnequipCustomization(customizationHandler, customization.slot);

			HideColourPicker();
		}
		else
		{
            // Only "face" items get a makeup code; the "eye" slot is looked up as "makeup".
            var makeupCategoryCode = storeItem.CategoryId != "face" ? null :
                    customizationHandler.MakeupHack(
                            customization,
                            customization.slot == "eye" ? "makeup" : customization.slot);
            var tightsEquip = customizationEngine.TightsFix(customization, storeItem, customizationHandler, player.Sex);

			customizationEngine.EquipCustomization(customizationHandler, customization, storeItem);

            customizationHandler.ApplyMakeupHack(makeupCategoryCode, customization);
            customizationEngine.ApplyTightsFix(tightsEquip, customizationHandler, player.Sex);
			
			List<StoreColourItem> colourItems = customizationEngine.GetEquippableStoreColourItems(customizationHandler, storeItem.ColourCategory);
			
			if (colourItems != null)
			{
				// The picker opens when closed or when the item was not selected. It is re-set-up
				// when open for a different item, and closed when the selected item it shows is
				// tapped again.
				if (!CustColourPicker.IsOpen || !custItem.Selected)
				{
					CustColourPicker.Setup(storeItem.ColourCategory, colourItems, customizationHandler, CustColourSelected, custItem);
					ShowColourPicker();
				}
				else if(!CustColourPicker.IsDisplayingCustomization(custItem))
				{
					CustColourPicker.Setup(storeItem.ColourCategory, colourItems, customizationHandler, CustColourSelected, custItem);
				}
				else 
				{
					HideColourPicker();
				}
			}
		}

		UpdateBottomHudOkButton();

		// Visible cells rebind through GetItem so their selected state follows the change.
		ScrollRect.RefreshObjects();
	}

	public delegate bool ColourSelectedCallback(StoreColourItem colourInfo);
	/// <summary>
	/// Returns false and changes nothing when the player or colour is null or the colour's level is
	/// above the player's. Otherwise it recolours the scene, equips the colour, then runs the
	/// category's callback chain to re-tint the listed icons.
	/// </summary>
	private bool CustColourSelected (StoreColourItem colourInfo)
	{
		Player player = GameManager.Instance.GetGtComponent<Player>();
		
		if (player == null || colourInfo == null) 
		{
			return false;
		}
		
		if (colourInfo.Level > player.Data.CurrentLevel)
		{
			if (popupManager != null)
			{
				popupManager.PopupSimple("Item Locked", string.Format("You must be level {0} to access this item.", colourInfo.Level),
				                         "Okay", null, "popup_lock");
			}
			return false;
		}
		
		if (placedCharacter != null && placedCharacter.FlashScene != null)
		{
			placedCharacter.FlashScene.ColourAllCategories(colourInfo.ColourCategory, colourInfo.Colour);
		}
		
		customizationEngine.EquipColour(customizationHandler, colourInfo);

        System.Action<Color> callback = null;
        if(colourEquippedCallbacks.TryGetValue(colourInfo.ColourCategory, out callback))
        {
            if(callback != null)
            {
                callback(colourInfo.Colour);
            }
        }
		
		return true;
	}

	/// <summary>
	/// An item is removable only when its slot exists in the scene data and that slot's serialized
	/// entry is not Manditory; without a scene it is never removable.
	/// </summary>
	private bool IsCustRemovable (pellaNo.Rendering.Customization customization)
	{
		if (placedCharacter.FlashScene == null)
		{
			return false;
		}
		
		var dictionary = placedCharacter.FlashScene.GetSceneData().slots;
		if ((dictionary).Contains(customization.slot))
		{
			pellaNo.Rendering.CustomizationSlot slot = (dictionary[customization.slot] as pellaNo.Rendering.CustomizationSlot);
			pellaNo.Rendering.SerializedCust cust = placedCharacter.FlashScene.GetSlot(slot.name);
			
			return !cust.Manditory;
		}
		
		return false;
	}

	/// <summary>
	/// Logs a closet analytics event and increments "num_clothing_changes" only for the player's
	/// own handler with changes. When keeping changes, any upper-body slot or colour change
	/// triggers a new NPC headshot while gifting. Outside gifting it saves the friend record, also
	/// when no headshot exists yet. The screen shuts only if EndEditing reports a save.
	/// </summary>
	private void FinishEditing(bool revertChanges)
	{
		bool newChanges = false;

		if (customizationHandler == player.CustomizationHandler && customizationHandler.HasAnyChanges())
		{
			Dictionary<string, object> zenmetorAnalyticData = new Dictionary<string, object>();
			AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			VariableTable vars = GameManager.Instance.GetGtComponent<VariableTable>();
			vars.SetValue("num_clothing_changes", vars.GetValue("num_clothing_changes") + 1);

			analytics.AddPlayerData(zenmetorAnalyticData);
			analytics.AddClothingData(zenmetorAnalyticData);

			analytics.LogEvent("CLOSET", "PROG", "CLOSET", null, player.Data.CurrentLevel, vars.GetValue("num_clothing_changes"), zenmetorAnalyticData);
		}

		if (!revertChanges)
		{
			for (int i = 0; i < CommonUpperTorsoParts.Length; ++i)
			{
				newChanges |= customizationHandler.HasCustomizationChange(CommonUpperTorsoParts[i]);
			}

			for (int i = 0; i < CommonUpperColours.Length; ++i)
			{
				newChanges |= customizationHandler.HasColourChanges(CommonUpperColours[i]);
			}

			string[] upperTorsoParts = player.Sex == Player.SexType.boy ? BoyUpperTorsoParts : GirlUpperTorsoParts;
			string[] upperColours = player.Sex == Player.SexType.boy ? BoyUpperColours : GirlUpperColours;

			for (int i = 0; i < upperTorsoParts.Length; ++i)
			{
				newChanges |= customizationHandler.HasCustomizationChange(upperTorsoParts[i]);
			}

			for (int i = 0; i < upperColours.Length; ++i)
			{
				newChanges |= customizationHandler.HasColourChanges(upperColours[i]);
			}

			if (giftingEngine.IsActive)
			{
				if (newChanges)
				{
					// Friend gifting leaves CustNPC null, so the NPC is looked up by the friend's
					// id.
					NPC updatedNPC = giftingEngine.CustNPC;
					if (updatedNPC == null)
					{
						NPCManager manager = GameManager.Instance.GetGtComponent<NPCManager>();
						updatedNPC = manager.GetNPCByUniqueId(giftingEngine.CustFriend.Id);
					}

					if (updatedNPC != null)
					{
						var headshotStudio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
						headshotStudio.GenerateHeadshot(updatedNPC);
					}
				}
			}
			else if (!playerSelect && !string.IsNullOrEmpty(player.PlayerId))
			{
				var headshotStudio = GameManager.Instance.GetGtComponent<HeadshotStudio>();

				// A missing headshot counts as a change, so the friend record save receives true.
				newChanges |= !headshotStudio.HeadshotExists(player.PlayerId);

				player.SaveFriendRecord(newChanges);
			}
		}
		
		bool didSave = customizationHandler.EndEditing(revertChanges);

		// Log equipping 3rd party items if necessary (do this before closing the screen...)
		if (customizationHandler.HasEquippedThirdPartyItems())
		{
			AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			Dictionary<string, object> zenmetorAnalyticData = new Dictionary<string, object>();
			analytics.AddPlayerData(zenmetorAnalyticData);
			analytics.LogEvent("teldera_equipped", "ECO", "BRAND", null, player.Data.CurrentLevel, 0, zenmetorAnalyticData);
		}
	
		// When EndEditing returns false, the screen stays open.
		if(didSave) {
			Shutdown();
		}
	}

	/// <summary>
	/// Returns null for indexes past the end and for blank padding entries.
	/// </summary>
	private StoreItem GetStoreItemByIndex(int index)
	{
		StoreItem storeItem = null;
		if(index < scrollItems.Count)
		{
			storeItem = scrollItems[index].item;
		}

		return storeItem;
	}

	/// <summary>
	/// The badge count is unpurchased items plus unpurchased colours; it stays 0 until a handler
	/// exists.
	/// </summary>
	private void UpdateBottomHudOkButton ()
	{
		int unpurchasedCount = 0;
		if (customizationHandler != null)
		{
			List<StoreItem> unpurchasedItems = customizationEngine.GetUnpurchasedStoreItems(customizationHandler);
			List<StoreColourItem> unpurchasedColourItems = customizationEngine.GetUnpurchasedStoreColourItems(customizationHandler);
			unpurchasedCount = unpurchasedItems.Count + unpurchasedColourItems.Count;
		}
		
		BottomHUD.BottomHubButtonPressed callback = new BottomHUD.BottomHubButtonPressed(OnOkClicked);
		
		BottomHUD.UpdateOkButton(true, "OK", unpurchasedCount, 0, 0, null, callback);
	}
}
