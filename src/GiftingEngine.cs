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

	GiftingNetworkLayer networkLayer;

	/// <summary>
	/// Gifts arrive as server messages from here on.
	/// </summary>
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		networkLayer = new GiftingNetworkLayer();
		networkLayer.Init(this, delegate { OnGiftSent(); }, null);
	}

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

	/// <summary>
	/// Gives the currency (cash, gems, energy_max past the cap, promoEvent progress) as a reward of
	/// that type and shows the sender's message.
	/// </summary>
	public void OnCurrencyGiftReceived(string currencyType, int amount, string title, string message)
	{
		gtLogger.Log("GiftingEngine", "Received {0} {1}", amount, currencyType);
		GameManager.Instance.GetGtComponent<RewardManager>().OnTriggered(currencyType, amount, null);
		GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(title, message, "ok");
	}

	public void OnItemGiftReceived(string[] items, string friendId, string message)
	{
		throw new NotImplementedException();
	}
}
