/*
 * Lists the player's non-event giftboxes that are active or pending in a pooled scroller and
 * dresses a placed character in the outfit of the selected giftbox. Start registers the row prefab
 * with the scroller. Finishing the open animation rebuilds the list, with incomplete boxes first
 * and complete ones after, then refreshes the scroller. The scroller then pulls rows through
 * GetCount, GetItemHeight and GetItem. Each row reports taps back through OnGiftboxSelected, which
 * swaps the outfit and moves the highlight. Close empties the list and icon cache, hides the OK
 * button and shuts the screen down.
 */
using UnityEngine;
using System.Collections.Generic;

public class GachaScreen : UICanvasScreen, gtScrollRectItemCreator
{
	/// <summary>
	/// Handed to each GiftboxUI so a tapped row can report its id, its list position and its own
	/// highlight objects.
	/// </summary>
	public delegate void GiftboxSelectedDelegate(string giftboxId, int listIndex, GameObject selectCircle, GameObject pointerObject);

	[SerializeField]
	private GiftboxUI giftboxPrefab;
	[SerializeField]
	private PlacedCharacter placedCharacter;
	[SerializeField]
	private gtScrollRect scroller;

	private GachaManager gachaManager;
	private Player player;
	private CustomizationEngine custEngine;
	private CustIconCache iconCache;

	/// <summary>
	/// Holds the display order, and its indexes are the scroller's row indexes: incomplete boxes
	/// first, then complete ones.
	/// </summary>
	private List<GachaDataManager.Giftbox> giftboxList;
	/// <summary>
	/// Id whose outfit is currently on the character; OnGiftboxSelected ignores taps on this id.
	/// </summary>
	private string previousGiftbox = string.Empty;
	private GameObject lastSelectedCircle;
	private GameObject lastSelectedPointer;
	/// <summary>
	/// Row to highlight; GetItem checks it so the highlight survives rows being recycled by the
	/// pool.
	/// </summary>
	private int lastSelectedIndex;
	private readonly string giftboxUIItem = "giftboxUI";

	protected override void Start()
	{
		gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
		player = GameManager.Instance.GetGtComponent<Player>();
		custEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
		iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

		// The key must match the one GetItem passes to GetPooledItem.
		scroller.SetItemPools(
			new Dictionary<string, GameObject>()
			{
				{ giftboxUIItem, giftboxPrefab.gameObject }
			}
		);
		base.Start();
	}

	public override string ScreenName
	{
		get
		{
			return "Gacha";
		}
	}

	protected override void HandleUIOpenEvent(object data)
	{
		BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, Close);
	}

	protected override void OnOpenAnimFinished(TweenerAnimationCurve tweener)
	{
		// The character is removed on every opening so that the FlashScene null checks below dress
		// it anew for the first listed giftbox.
		placedCharacter.RemovePlacedCharacter();
		lastSelectedIndex = 0;
		giftboxList = new List<GachaDataManager.Giftbox>();
		List<GachaDataManager.Giftbox> completeGiftboxes = new List<GachaDataManager.Giftbox>();
		foreach (GachaDataManager.Giftbox giftbox in gachaManager.Data.Giftboxes.Values)
		{
			// The condition reduces to "active or pending": an inactive box still appears while it
			// is in PendingGiftboxes, and event boxes never do.
			if (!giftbox.IsEventBox && (gachaManager.GiftboxIsActive(giftbox.UniqueId) ||
				(!gachaManager.GiftboxIsActive(giftbox.UniqueId) && gachaManager.PendingGiftboxes.ContainsKey(giftbox.UniqueId))))
			{
				// Complete boxes are held aside and appended after the loop so that incomplete
				// ones come first.
				if (gachaManager.IsGiftboxComplete(giftbox.UniqueId))
				{
					completeGiftboxes.Add(giftbox);
				}
				else
				{
					giftboxList.Add(giftbox);
					// Default to set the avatar to the first giftbox in the list (active gift boxes)
					if (placedCharacter.FlashScene == null)
					{
						SetAvatar(giftbox.UniqueId);
					}
				}
			}
		}

		// This only dresses the avatar when no incomplete box exists, because otherwise FlashScene
		// is already set.
		foreach (GachaDataManager.Giftbox giftbox in completeGiftboxes)
		{
			giftboxList.Add(giftbox);
			// If there was no active gift boxes so we need to set complete gift boxes. Set avatar to the first one in the list
			if (placedCharacter.FlashScene == null)
			{
				SetAvatar(giftbox.UniqueId);
			}
		}
		// Makes the scroller rebuild its rows from giftboxList through GetCount and GetItem.
		scroller.RefreshContainer(null, false);
	}

	protected override void HandleUICloseEvent(string openingScreen = "")
	{
		Close();
	}

	public override void AndroidClose()
	{
		Close();
	}

	private void Close()
	{
		// The list is still null if the screen closes before its open animation finishes.
		if (giftboxList != null)
		{
			giftboxList.Clear();
		}
		if (iconCache != null)
		{
			iconCache.ClearCache();
		}
		BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null);
		Shutdown();
	}

	public int GetCount()
	{
		return giftboxList.Count;
	}

	/// <summary>
	/// A complete box that is no longer pending loses the prefab's extra height: for example, a 300
	/// high prefab with 80 extra gives 220.
	/// </summary>
	public float GetItemHeight(int index)
	{
		// Completed giftboxes that are no longer pending are shown shorter
		float height = giftboxPrefab.GetComponent<RectTransform>().rect.height;
		if (gachaManager.IsGiftboxComplete(giftboxList[index].UniqueId) && !gachaManager.PendingGiftboxes.ContainsKey(giftboxList[index].UniqueId))
		{
			height -= giftboxPrefab.GetExtraHeightForComplete();
		}
		return height;
	}

	public GameObject GetItem(gtScrollRect scrollRect, int index)
	{
		// Data is re-read from the manager by id rather than taken from the list entry.
		GachaDataManager.Giftbox giftbox = gachaManager.Data.Giftboxes[giftboxList[index].UniqueId];
		GiftboxUI giftboxUI = scroller.GetPooledItem(giftboxUIItem).GetComponent<GiftboxUI>();
		giftboxUI.Init(giftbox.UniqueId, gachaManager,
			new GiftboxSelectedDelegate(OnGiftboxSelected), index, placedCharacter);

		// Pooled rows may keep an old highlight, so both branches set the circle and pointer. The
		// highlighted row's objects are kept so that OnGiftboxSelected can switch them off later.
		if (lastSelectedIndex == index)
		{
			lastSelectedCircle = giftboxUI.SetSelectedCircle(true);
			lastSelectedPointer = giftboxUI.SetSelectedPointer(true);
			lastSelectedIndex = index;
		}
		else
		{
			giftboxUI.SetSelectedCircle(false);
			giftboxUI.SetSelectedPointer(false);
		}

		giftboxUI.AddItemsFromGiftbox(giftbox);
		return giftboxUI.gameObject;
	}

	/// <summary>
	/// Places a fresh player character, equips every store item named in the giftbox's outfit for
	/// the player's sex, and then applies them all at once.
	/// </summary>
	private void SetAvatar(string giftboxId)
	{
		previousGiftbox = giftboxId;

		CustomizationHandler cust = placedCharacter.PlacePlayerCharacter(false);
		GachaDataManager.AvatarOutfit avatarOutfit = gachaManager.Data.AvatarOutfits[giftboxId];
		// Girls get ItemsGirl; any other sex gets ItemsBoy.
		List<string> itemList = player.Sex == Player.SexType.girl ? avatarOutfit.ItemsGirl : avatarOutfit.ItemsBoy;
		foreach (string name in itemList)
		{
			StoreItem storeItem = custEngine.GetStoreItem(player.Sex, name);
			pellaNo.Rendering.Customization custFlash = player.GetAvatarFlashScene().GetSceneData().GetCustomization(storeItem.Name);
			custEngine.EquipCustomization(cust, custFlash, storeItem, false);
		}
		placedCharacter.ApplyCustomizations(cust);
	}

	private void OnGiftboxSelected(string giftboxId, int listIndex, GameObject selectCircle, GameObject pointer)
	{
		// Tapping the giftbox already shown changes neither the outfit nor the highlight.
		if (giftboxId != previousGiftbox)
		{
			SetAvatar(giftboxId);

			if (lastSelectedCircle != null)
			{
				lastSelectedCircle.SetActive(false);
			}

			if (lastSelectedPointer != null)
			{
				lastSelectedPointer.SetActive(false);
			}

			lastSelectedIndex = listIndex;
			lastSelectedCircle = selectCircle;
			lastSelectedPointer = pointer;
		}
	}
}
