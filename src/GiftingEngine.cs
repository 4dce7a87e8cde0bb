using System;
using System.Collections.Generic;
using pellaNo.Objects;

/// <summary>
/// Gifting: dressing a friend (another player) or an NPC contact in the customization screen and
/// sending them the chosen items, and receiving gifts of currency or items from friends.
/// </summary>
public class GiftingEngine : gtComponent
{
	/// <summary>
	/// Names for GiftingType values, as the customization screen switches on them.
	/// </summary>
	public static class CharacterType
	{
		public const GiftingType Friend = GiftingType.FriendWrap;
		public const GiftingType NPC = GiftingType.NPC;
	}

	/// <summary>Raised once the gifted items are sent.</summary>
	public event Action OnGiftSent = delegate { };

	/// <summary>True while a gift is being put together.</summary>
	public bool IsActive { get; private set; }

	/// <summary>Whom the gift is for.</summary>
	public GiftingType CustCharType { get; private set; }

	/// <summary>The friend being dressed, when CustCharType is a friend.</summary>
	public Friend CustFriend { get; private set; }

	/// <summary>The NPC being dressed, when CustCharType is an NPC.</summary>
	public NPC CustNPC { get; private set; }

	/// <summary>Starts dressing the friend (or NPC contact) with this id.</summary>
	public void StartGifting(string friendId)
	{
		throw new NotImplementedException();
	}

	/// <summary>Sends the items (unlock ids) and the look they make up.</summary>
	public void SendGiftedItems(string[] giftItems, Dictionary<string, string> customizations, Dictionary<string, string> colours)
	{
		throw new NotImplementedException();
	}

	public void OnCurrencyGiftReceived(string currencyType, int amount, string title, string message)
	{
		throw new NotImplementedException();
	}

	public void OnItemGiftReceived(string[] items, string friendId, string message)
	{
		throw new NotImplementedException();
	}
}
