using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;
using pellaNo.Rendering;

/// <summary>
/// The wardrobe store: the clothing and colour items on sale for each sex, which of them a
/// character can wear or still has to buy, equipping and unequipping them on a character's
/// customization handler, the "tights" pairing (an item and its "_flat" twin), featured items and
/// the new-item callouts. It also holds how likely each slot is left empty when an NPC is dressed
/// at random.
/// </summary>
public class CustomizationEngine : gtComponent
{
	/// <summary>
	/// Names for GiftingType values: the character being customized is another player.
	/// </summary>
	public static class CustomizeCharType
	{
		public const GiftingType Player = GiftingType.FriendWrap;
	}

	private readonly Dictionary<string, int> boySlotNoneChance = new Dictionary<string, int>();
	private readonly Dictionary<string, int> girlSlotNoneChance = new Dictionary<string, int>();
	private readonly Dictionary<string, List<StoreColourItem>> storeColourItems = new Dictionary<string, List<StoreColourItem>>();

	/// <summary>Percent chance, by slot name, that a randomly dressed male NPC leaves the slot empty.</summary>
	public Dictionary<string, int> BoySlotNoneChance
	{
		get { return boySlotNoneChance; }
	}

	/// <summary>Percent chance, by slot name, that a randomly dressed female NPC leaves the slot empty.</summary>
	public Dictionary<string, int> GirlSlotNoneChance
	{
		get { return girlSlotNoneChance; }
	}

	/// <summary>Colour items by colour category.</summary>
	public Dictionary<string, List<StoreColourItem>> StoreColourItems
	{
		get { return storeColourItems; }
	}

	/// <summary>Store items of one sex, by category id.</summary>
	public Dictionary<string, List<StoreItem>> GetStoreItems(Player.SexType sex)
	{
		throw new NotImplementedException();
	}

	public StoreItem GetStoreItem(Player.SexType sex, string itemName)
	{
		throw new NotImplementedException();
	}

	public StoreColourItem GetStoreColourItem(string colourCategory, string colourId)
	{
		throw new NotImplementedException();
	}

	public List<StoreItem> GetEquippableStoreItems(CustomizationHandler handler, string categoryId)
	{
		throw new NotImplementedException();
	}

	public List<StoreColourItem> GetEquippableStoreColourItems(CustomizationHandler handler, string colourCategory)
	{
		throw new NotImplementedException();
	}

	/// <summary>Equipped items the character has not bought yet.</summary>
	public List<StoreItem> GetUnpurchasedStoreItems(CustomizationHandler handler)
	{
		throw new NotImplementedException();
	}

	public List<StoreColourItem> GetUnpurchasedStoreColourItems(CustomizationHandler handler)
	{
		throw new NotImplementedException();
	}

	/// <summary>Item name by slot, as the flash scene shows them now.</summary>
	public Dictionary<string, string> GetEquippedCustomizations(gtFlashScene flashScene)
	{
		throw new NotImplementedException();
	}

	/// <summary>Colour id by colour category, as the flash scene shows them now.</summary>
	public Dictionary<string, string> GetEquippedColours(gtFlashScene flashScene)
	{
		throw new NotImplementedException();
	}

	public void EquipCustomization(CustomizationHandler handler, Customization customization, StoreItem storeItem, bool randomizing = false)
	{
		throw new NotImplementedException();
	}

	public void UnequipCustomization(CustomizationHandler handler, string slotName)
	{
		throw new NotImplementedException();
	}

	public void EquipColour(CustomizationHandler handler, StoreColourItem colour)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The item the "tights" slot must change to when this item is equipped, or null.
	/// </summary>
	public string TightsFix(Customization customization, StoreItem storeItem, CustomizationHandler handler, Player.SexType sex)
	{
		throw new NotImplementedException();
	}

	public void ApplyTightsFix(string tightsFix, CustomizationHandler handler, Player.SexType sex)
	{
		throw new NotImplementedException();
	}

	public bool StoreItemIsFeatured(StoreItem storeItem)
	{
		throw new NotImplementedException();
	}

	public Sprite GetFeaturedCustBackground(string featuredType)
	{
		throw new NotImplementedException();
	}

	/// <summary>Builds the store's option lists once the player's data is loaded.</summary>
	public void PopulateOptionsList()
	{
		throw new NotImplementedException();
	}

	public void ShowNewCustNotification()
	{
		throw new NotImplementedException();
	}

	public void DeactivateItemCallouts()
	{
		throw new NotImplementedException();
	}
}
