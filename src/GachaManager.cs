using System;
using System.Collections.Generic;
using pellaNo.Objects;

/// <summary>
/// Gift boxes (gacha): the boxes and their items (Data), the player's progress in each box, the
/// boxes waiting to be opened, the daily free-box timers (Gifter), and picking the item a box
/// gives.
/// </summary>
public class GachaManager : gtComponent
{
	/// <summary>
	/// The player's progress in one box: how far it is and which of its items are collected.
	/// </summary>
	public class GiftboxProgress
	{
		private readonly Dictionary<string, bool> itemIsCollected = new Dictionary<string, bool>();

		public int Progress { get; set; }

		/// <summary>Collected state by item id.</summary>
		public Dictionary<string, bool> ItemIsCollected
		{
			get { return itemIsCollected; }
		}
	}

	/// <summary>
	/// An item already drawn from a box but not shown yet: the box, the item and the gift slot it
	/// was drawn from.
	/// </summary>
	public class PendingItem
	{
		public string GiftboxId { get; private set; }

		public string ItemId { get; private set; }

		public int Position { get; private set; }
	}

	private readonly Dictionary<string, GiftboxProgress> currentGiftboxProgress = new Dictionary<string, GiftboxProgress>();
	private readonly Dictionary<string, int> pendingGiftboxes = new Dictionary<string, int>();

	/// <summary>Run when the gift screen closes back to the game.</summary>
	public Action OnReturnToGame;

	/// <summary>Boxes and their items, and the avatar outfits shown for each box.</summary>
	public GachaDataManager Data { get; private set; }

	/// <summary>The daily free-box timers.</summary>
	public GachaGifter Gifter { get; private set; }

	/// <summary>Progress by box id.</summary>
	public Dictionary<string, GiftboxProgress> CurrentGiftboxProgress
	{
		get { return currentGiftboxProgress; }
	}

	/// <summary>Unopened boxes: count by box id.</summary>
	public Dictionary<string, int> PendingGiftboxes
	{
		get { return pendingGiftboxes; }
	}

	/// <summary>
	/// Shows a box item on a clothing icon (the store item's look, or the item's own icon).
	/// </summary>
	public static void SetGiftboxIcon(CustItemIcon icon, string itemId, string itemIcon = null, Player.SexType? sex = null)
	{
		// A store item (of the given sex, else the player's) shows its look from the player's
		// character; anything else shows the item's own icon.
		Player player = GameManager.Instance.GetGtComponent<Player>();
		Player.SexType itemSex = sex.HasValue ? sex.Value : player.Sex;
		StoreItem storeItem = GameManager.Instance.GetGtComponent<CustomizationEngine>().GetStoreItem(itemSex, itemId);
		gtFlashSceneData sceneData = storeItem != null && itemSex == player.Sex ? player.GetAvatarFlashSceneData() : null;
		pellaNo.Rendering.Customization customization = sceneData != null ? sceneData.GetCustomization(itemId) : null;
		if (customization != null)
		{
			icon.SetUpStoreIcon(storeItem, customization);
		}
		else
		{
			icon.SetUpDefaultIcon(string.IsNullOrEmpty(itemIcon) ? itemId : itemIcon);
		}
	}

	public bool GiftboxIsActive(string giftboxId)
	{
		throw new NotImplementedException();
	}

	public bool IsGiftboxComplete(string giftboxId)
	{
		throw new NotImplementedException();
	}

	public bool IsGiftboxProgressComplete(string giftboxId, out int count)
	{
		throw new NotImplementedException();
	}

	/// <summary>Adds boxes to the player's unopened boxes.</summary>
	public void UnlockGiftbox(string giftboxId, int amount = 1)
	{
		throw new NotImplementedException();
	}

	/// <summary>The box item of a store item, or null when no box holds it.</summary>
	public GachaDataManager.GiftboxItem GetGiftboxItem(string itemId)
	{
		if (Data == null || Data.Giftboxes == null)
		{
			return null;
		}

		foreach (GachaDataManager.Giftbox giftbox in Data.Giftboxes.Values)
		{
			GachaDataManager.GiftboxItem item;
			if (giftbox.GiftboxItems != null && giftbox.GiftboxItems.TryGetValue(itemId, out item))
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>The item the box's progress leads to next.</summary>
	public GachaDataManager.GiftboxItem GetNextItem(string giftboxId)
	{
		throw new NotImplementedException();
	}

	/// <summary>The id of the box's sticker (progress) item.</summary>
	public string GetStickerId(string giftboxId)
	{
		throw new NotImplementedException();
	}

	public Queue<string> GetPrioritizedItems(string giftboxId)
	{
		throw new NotImplementedException();
	}

	public bool IsItemIgnored(GachaDataManager.GiftboxItem item, bool isGiftboxComplete)
	{
		throw new NotImplementedException();
	}

	public GachaDataManager.GiftboxItem GetRandomGift(string giftboxId, int giftSelectIndex, ref int totalGiftWeight, ref Queue<string> prioritizedItems, ref string usedItemId)
	{
		throw new NotImplementedException();
	}

	public GachaDataManager.GiftboxItem GetRevealGift(string giftboxId, bool isGiftboxComplete, ref string usedItemId, ref int[] revealCategoriesRemaining,
		ref List<GachaDataManager.GiftboxItem>[] revealCategoryLists, ref int[] totalWeights)
	{
		throw new NotImplementedException();
	}

	/// <summary>Adds progress to the item's box; onCollected runs when the item is collected.</summary>
	public void ProgressGift(GachaDataManager.GiftboxItem item, int amount, Action onCollected = null)
	{
		throw new NotImplementedException();
	}
}
