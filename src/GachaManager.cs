using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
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

	const string SaveBucket = "GachaManager";
	const int SaveVersion = 1;
	const string SaveProgress = "progress";
	const string SavePending = "pending";
	const string SaveGiftTimes = "gift_times";

	/// <summary>The boxes and their items (add_giftbox and add_giftbox_item rows).</summary>
	[SerializeField] private TextAsset giftboxesCsv;

	/// <summary>The outfit each box's preview character wears, per sex.</summary>
	[SerializeField] private TextAsset avatarItemsCsv;

	SaveFile saveData;

	#region Loading and saving

	protected override void OnAwake()
	{
		base.OnAwake();
		Data = new GachaDataManager();
		Data.LoadData(giftboxesCsv, avatarItemsCsv);
		foreach (GachaDataManager.Giftbox giftbox in Data.Giftboxes.Values)
		{
			GiftboxProgress progress = new GiftboxProgress();
			foreach (string itemId in giftbox.GiftboxItems.Keys)
			{
				progress.ItemIsCollected[itemId] = false;
			}
			currentGiftboxProgress[giftbox.UniqueId] = progress;
		}
		gtLogger.Log("Gacha", "Giftbox data ready: {0} boxes.", Data.Giftboxes.Count);
	}

	/// <summary>
	/// Restores the progress, the unopened boxes and the daily gift times from the save (bucket
	/// "GachaManager"); the daily gifts start from here.
	/// </summary>
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		SaveGameManager saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> loaded = saveManager.GetSaveData(SaveBucket) as Dictionary<string, object>;
		Dictionary<string, uint> giftTimes = new Dictionary<string, uint>();
		if (loaded != null)
		{
			Dictionary<string, object> saved = loaded.ContainsKey(SaveProgress) ? loaded[SaveProgress] as Dictionary<string, object> : null;
			foreach (KeyValuePair<string, object> box in saved ?? new Dictionary<string, object>())
			{
				Dictionary<string, object> entry = box.Value as Dictionary<string, object>;
				GiftboxProgress progress;
				if (entry == null || !currentGiftboxProgress.TryGetValue(box.Key, out progress))
				{
					continue;
				}
				progress.Progress = Convert.ToInt32(entry["progress"]);
				foreach (object itemId in entry["collected"] as List<object> ?? new List<object>())
				{
					if (progress.ItemIsCollected.ContainsKey(Convert.ToString(itemId)))
					{
						progress.ItemIsCollected[Convert.ToString(itemId)] = true;
					}
				}
			}

			saved = loaded.ContainsKey(SavePending) ? loaded[SavePending] as Dictionary<string, object> : null;
			foreach (KeyValuePair<string, object> box in saved ?? new Dictionary<string, object>())
			{
				if (Data.Giftboxes.ContainsKey(box.Key))
				{
					pendingGiftboxes[box.Key] = Convert.ToInt32(box.Value);
				}
			}

			saved = loaded.ContainsKey(SaveGiftTimes) ? loaded[SaveGiftTimes] as Dictionary<string, object> : null;
			foreach (KeyValuePair<string, object> box in saved ?? new Dictionary<string, object>())
			{
				giftTimes[box.Key] = Convert.ToUInt32(box.Value);
			}
		}

		Gifter = new GachaGifter(this);
		Gifter.Init(giftTimes);

		saveData = new SaveFile(new SaveMetaData(SaveBucket, SaveVersion));
		saveData.AddToSave(SaveProgress, new Dictionary<string, object>());
		saveData.AddToSave(SavePending, new Dictionary<string, object>());
		saveData.AddToSave(SaveGiftTimes, new Dictionary<string, object>());
		saveManager.OnGameSaveHighestTriggered += OnSaveTriggered;
	}

	/// <summary>The daily gifts come when their timers run out.</summary>
	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (Gifter != null)
		{
			Gifter.UpdateGiftTime();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		SaveGameManager saveManager = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<SaveGameManager>() : null;
		if (saveManager != null)
		{
			saveManager.OnGameSaveHighestTriggered -= OnSaveTriggered;
		}
	}

	bool OnSaveTriggered(string bucket)
	{
		Dictionary<string, object> progressSave = new Dictionary<string, object>();
		foreach (KeyValuePair<string, GiftboxProgress> box in currentGiftboxProgress)
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["progress"] = box.Value.Progress;
			entry["collected"] = box.Value.ItemIsCollected.Where(item => item.Value).Select(item => (object)item.Key).ToList();
			progressSave[box.Key] = entry;
		}
		saveData.UpdateInSave(SaveProgress, progressSave);
		saveData.UpdateInSave(SavePending, pendingGiftboxes.ToDictionary(box => box.Key, box => (object)box.Value));
		saveData.UpdateInSave(SaveGiftTimes, Gifter.PreviousGiftTimes.ToDictionary(box => box.Key, box => (object)box.Value));

		bool wasDirty = saveData.Dirty;
		if (saveData.DoFinalize())
		{
			GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
			return true;
		}

		gtLogger.LogWarning("Gacha", "Failed to finalize save data!");
		return false;
	}

	/// <summary>Asks for a save once the boxes change.</summary>
	void Save()
	{
		SaveGameManager saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		if (saveManager != null && saveData != null)
		{
			saveManager.TriggerSave();
		}
	}

	#endregion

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

	/// <summary>A box is active while the game time is inside its start and end (0: no bound).</summary>
	public bool GiftboxIsActive(string giftboxId)
	{
		GachaDataManager.Giftbox giftbox;
		if (Data == null || !Data.Giftboxes.TryGetValue(giftboxId, out giftbox))
		{
			return false;
		}

		uint now = pellaNo.gtTime.SecondsSince1970();
		return (giftbox.StartTime == 0 || now >= giftbox.StartTime) && (giftbox.EndTime == 0 || now <= giftbox.EndTime);
	}

	/// <summary>True when every reward of the box (its items with a threshold) that the player can win is collected.</summary>
	public bool IsGiftboxComplete(string giftboxId)
	{
		GachaDataManager.Giftbox giftbox = Data.Giftboxes[giftboxId];
		GiftboxProgress progress = currentGiftboxProgress[giftboxId];
		bool hasRewards = false;
		foreach (GachaDataManager.GiftboxItem item in giftbox.GiftboxItems.Values)
		{
			if (item.Threshold > 0 && !IsOtherSex(item))
			{
				hasRewards = true;
				if (!progress.ItemIsCollected[item.ItemId])
				{
					return false;
				}
			}
		}
		return hasRewards;
	}

	/// <summary>
	/// True when the box's progress has reached its highest reward threshold; count is that
	/// threshold.
	/// </summary>
	public bool IsGiftboxProgressComplete(string giftboxId, out int count)
	{
		count = 0;
		foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftboxId].GiftboxItems.Values)
		{
			if (item.Threshold > count && !IsOtherSex(item))
			{
				count = item.Threshold;
			}
		}
		return count > 0 && currentGiftboxProgress[giftboxId].Progress >= count;
	}

	/// <summary>Adds boxes to the player's unopened boxes.</summary>
	public void UnlockGiftbox(string giftboxId, int amount = 1)
	{
		if (string.IsNullOrEmpty(giftboxId) || Data == null || !Data.Giftboxes.ContainsKey(giftboxId))
		{
			gtLogger.LogWarning("Gacha", "Can't unlock unknown giftbox {0}", giftboxId);
			return;
		}

		int count;
		pendingGiftboxes.TryGetValue(giftboxId, out count);
		pendingGiftboxes[giftboxId] = count + amount;
		gtLogger.Log("Gacha", "Unlocked {0} x{1}: {2} waiting", giftboxId, amount, pendingGiftboxes[giftboxId]);
		Save();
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
		GiftboxProgress progress = currentGiftboxProgress[giftboxId];
		GachaDataManager.GiftboxItem next = null;
		foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftboxId].GiftboxItems.Values)
		{
			if (item.Threshold > 0 && !IsOtherSex(item) && !progress.ItemIsCollected[item.ItemId] && (next == null || item.Threshold < next.Threshold))
			{
				next = item;
			}
		}
		return next;
	}

	/// <summary>The id of the box's sticker (progress) item.</summary>
	public string GetStickerId(string giftboxId)
	{
		foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftboxId].GiftboxItems.Values)
		{
			if (item.ItemType == GachaDataManager.ItemType.Sticker)
			{
				return item.ItemId;
			}
		}
		gtLogger.LogWarning("Gacha", "Giftbox {0} has no sticker item", giftboxId);
		return string.Empty;
	}

	/// <summary>
	/// The box's items with a reward priority that the player can still get, lowest priority
	/// first: a box gives these, in order, before it draws by weight.
	/// </summary>
	public Queue<string> GetPrioritizedItems(string giftboxId)
	{
		int highest;
		bool isComplete = IsGiftboxProgressComplete(giftboxId, out highest);
		List<GachaDataManager.GiftboxItem> items = new List<GachaDataManager.GiftboxItem>();
		foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftboxId].GiftboxItems.Values)
		{
			if (item.RewardPriority > 0 && !IsItemIgnored(item, isComplete))
			{
				items.Add(item);
			}
		}
		// A stable sort keeps the file's order among equal priorities.
		items = items.OrderBy(item => item.RewardPriority).ToList();

		Queue<string> queue = new Queue<string>();
		foreach (GachaDataManager.GiftboxItem item in items)
		{
			queue.Enqueue(item.ItemId);
		}
		return queue;
	}

	/// <summary>
	/// An item a box can't give: clothing of the other sex, a one-time item already collected, a
	/// sticker once the box's progress is complete.
	/// </summary>
	public bool IsItemIgnored(GachaDataManager.GiftboxItem item, bool isGiftboxComplete)
	{
		if (IsOtherSex(item))
		{
			return true;
		}
		if (!item.IsReusable && currentGiftboxProgress[item.GiftboxId].ItemIsCollected[item.ItemId])
		{
			return true;
		}
		return isGiftboxComplete && item.ItemType == GachaDataManager.ItemType.Sticker;
	}

	/// <summary>
	/// Opens one of the box's unopened boxes (or a free one) and picks what it gives: the next
	/// prioritized item, else a weighted draw over the box's other items (totalGiftWeight, their
	/// weights' sum). usedItemId becomes the item given.
	/// </summary>
	public GachaDataManager.GiftboxItem GetRandomGift(string giftboxId, int giftSelectIndex, ref int totalGiftWeight, ref Queue<string> prioritizedItems, ref string usedItemId)
	{
		GachaDataManager.Giftbox giftbox = Data.Giftboxes[giftboxId];
		int highest;
		bool isComplete = IsGiftboxProgressComplete(giftboxId, out highest);

		GachaDataManager.GiftboxItem gift = null;
		while (gift == null && prioritizedItems != null && prioritizedItems.Count > 0)
		{
			GachaDataManager.GiftboxItem item;
			if (giftbox.GiftboxItems.TryGetValue(prioritizedItems.Dequeue(), out item) && !IsItemIgnored(item, isComplete))
			{
				gift = item;
			}
		}

		if (gift == null)
		{
			List<GachaDataManager.GiftboxItem> pool = new List<GachaDataManager.GiftboxItem>();
			foreach (GachaDataManager.GiftboxItem item in giftbox.GiftboxItems.Values)
			{
				if (item.RewardPriority == 0 && !IsItemIgnored(item, isComplete))
				{
					pool.Add(item);
				}
			}
			gift = DrawByWeight(pool, totalGiftWeight);
			if (gift == null)
			{
				gift = giftbox.GiftboxItems[GetStickerId(giftboxId)];
			}
			else if (!gift.IsReusable)
			{
				// A one-time item leaves the pool once given.
				totalGiftWeight -= gift.Weight;
			}
		}

		usedItemId = gift.ItemId;
		gtLogger.Log("Gacha", "Giftbox {0}, box {1}: {2}", giftboxId, giftSelectIndex, gift.ItemId);

		int pending;
		if (pendingGiftboxes.TryGetValue(giftboxId, out pending))
		{
			if (pending > 1)
			{
				pendingGiftboxes[giftboxId] = pending - 1;
			}
			else
			{
				pendingGiftboxes.Remove(giftboxId);
			}
		}

		// The daily gift's timer stops when it gives a box and starts again once that box is opened.
		if (Gifter != null && Gifter.PreviousGiftTimes.ContainsKey(giftboxId) && Gifter.PreviousGiftTimes[giftboxId] == uint.MaxValue
			&& GameManager.Instance.GetGtComponent<VariableTable>().GetValue("daily_giftbox_available") == 1)
		{
			Gifter.PreviousGiftTimes[giftboxId] = pellaNo.gtTime.SecondsSince1970();
		}

		Save();
		return gift;
	}

	/// <summary>
	/// What one of the other boxes held, shown after the open: each call takes the next reveal
	/// category the box names (RevealCategories counts how many of each, 1 to 3), then any
	/// category; a weighted pick among the box's items of that category, other than the item given
	/// (usedItemId). The lists and weights are built on the first call.
	/// </summary>
	public GachaDataManager.GiftboxItem GetRevealGift(string giftboxId, bool isGiftboxComplete, ref string usedItemId, ref int[] revealCategoriesRemaining,
		ref List<GachaDataManager.GiftboxItem>[] revealCategoryLists, ref int[] totalWeights)
	{
		GachaDataManager.Giftbox giftbox = Data.Giftboxes[giftboxId];
		if (revealCategoriesRemaining == null || revealCategoryLists == null || totalWeights == null)
		{
			int categories = giftbox.RevealCategories.Length;
			revealCategoriesRemaining = (int[])giftbox.RevealCategories.Clone();
			revealCategoryLists = new List<GachaDataManager.GiftboxItem>[categories];
			totalWeights = new int[categories];
			for (int i = 0; i < categories; ++i)
			{
				revealCategoryLists[i] = new List<GachaDataManager.GiftboxItem>();
			}
			foreach (GachaDataManager.GiftboxItem item in giftbox.GiftboxItems.Values)
			{
				int category = item.RevealCategory - 1;
				if (category >= 0 && category < categories && item.ItemId != usedItemId && !IsItemIgnored(item, isGiftboxComplete))
				{
					revealCategoryLists[category].Add(item);
					totalWeights[category] += item.Weight;
				}
			}
		}

		for (int i = 0; i < revealCategoriesRemaining.Length; ++i)
		{
			if (revealCategoriesRemaining[i] > 0 && revealCategoryLists[i].Count > 0)
			{
				--revealCategoriesRemaining[i];
				return DrawByWeight(revealCategoryLists[i], totalWeights[i]);
			}
		}

		// The named reveals are shown: the rest come from every category.
		List<GachaDataManager.GiftboxItem> all = new List<GachaDataManager.GiftboxItem>();
		int allWeight = 0;
		for (int i = 0; i < revealCategoryLists.Length; ++i)
		{
			all.AddRange(revealCategoryLists[i]);
			allWeight += totalWeights[i];
		}
		GachaDataManager.GiftboxItem reveal = DrawByWeight(all, allWeight);
		if (reveal == null)
		{
			GachaDataManager.GiftboxItem used;
			reveal = giftbox.GiftboxItems.TryGetValue(usedItemId ?? string.Empty, out used) ? used : giftbox.GiftboxItems[GetStickerId(giftboxId)];
		}
		return reveal;
	}

	/// <summary>
	/// Gives a box item: a sticker adds its quantity (or amount, when not 0) to the box's progress
	/// and collects each reward whose threshold the progress reaches, shown in the event reward
	/// popup, whose Collect runs onCollected; any other item is collected (clothing unlocked in the
	/// wardrobe, currency paid) and onCollected runs.
	/// </summary>
	public void ProgressGift(GachaDataManager.GiftboxItem item, int amount, GiftboxOpenUI.GiftCollected onCollected = null)
	{
		GiftboxProgress progress = currentGiftboxProgress[item.GiftboxId];
		if (item.ItemType != GachaDataManager.ItemType.Sticker)
		{
			Collect(item);
			Save();
			if (onCollected != null)
			{
				onCollected();
			}
			return;
		}

		progress.Progress += amount != 0 ? amount : item.Quantity;
		gtLogger.Log("Gacha", "Giftbox {0} progress {1}", item.GiftboxId, progress.Progress);

		GachaDataManager.GiftboxItem reward = GetNextItem(item.GiftboxId);
		bool popupShown = false;
		while (reward != null && reward.Threshold <= progress.Progress)
		{
			Collect(reward);
			GameManager.Instance.GetGtComponent<PopupManager>().PopupEventReward(reward, popupShown ? null : onCollected);
			popupShown = true;
			reward = GetNextItem(item.GiftboxId);
		}
		Save();
	}

	/// <summary>Marks the item collected (a reusable one stays open) and gives it to the player.</summary>
	private void Collect(GachaDataManager.GiftboxItem item)
	{
		if (!item.IsReusable || item.Threshold > 0)
		{
			currentGiftboxProgress[item.GiftboxId].ItemIsCollected[item.ItemId] = true;
		}

		gtLogger.Log("Gacha", "Collected {0} ({1} x{2}) from {3}", item.ItemId, item.ItemType, item.Quantity, item.GiftboxId);
		RewardManager rewardManager = GameManager.Instance.GetGtComponent<RewardManager>();
		switch (item.ItemType)
		{
		case GachaDataManager.ItemType.Clothing:
			GameManager.Instance.GetGtComponent<Player>().CustomizationHandler.UnlockItem(item.ItemId);
			break;
		case GachaDataManager.ItemType.Cash:
			rewardManager.OnTriggered("cash", item.Quantity, null);
			break;
		case GachaDataManager.ItemType.Gems:
			rewardManager.OnTriggered("gems", item.Quantity, null);
			break;
		case GachaDataManager.ItemType.Energy:
			rewardManager.OnTriggered("energy", item.Quantity, null);
			break;
		}
	}

	private bool IsOtherSex(GachaDataManager.GiftboxItem item)
	{
		return item.ItemType == GachaDataManager.ItemType.Clothing && item.Sex != GameManager.Instance.GetGtComponent<Player>().Sex;
	}

	/// <summary>A pick among the items by their weights (totalWeight, their sum); null when there are none.</summary>
	private static GachaDataManager.GiftboxItem DrawByWeight(List<GachaDataManager.GiftboxItem> items, int totalWeight)
	{
		if (items.Count == 0)
		{
			return null;
		}

		int roll = UnityEngine.Random.Range(0, Math.Max(totalWeight, 1));
		foreach (GachaDataManager.GiftboxItem item in items)
		{
			roll -= item.Weight;
			if (roll < 0)
			{
				return item;
			}
		}
		return items[items.Count - 1];
	}
}
