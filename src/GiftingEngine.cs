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
		networkLayer.Init(this, GiftSent, GiftSendFailed);
	}

	/// <summary>
	/// Starts dressing the friend (or NPC contact) with this id: the customization screen opens on
	/// them, with the gift prices, until the gift is sent or the screen closes.
	/// </summary>
	public void StartGifting(string friendId)
	{
		Friend friend = GameManager.Instance.GetGtComponent<SocialManager>().GetFriend(friendId);
		NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(friendId);
		if (friend == null && npc == null)
		{
			gtLogger.LogWarning("GiftingEngine", "No friend or contact {0} to gift", friendId);
			return;
		}

		CustFriend = friend;
		CustNPC = friend == null ? npc : null;
		CustCharType = friend != null ? CharacterType.Friend : CharacterType.NPC;
		IsActive = true;
		gtLogger.Log("GiftingEngine", "Gifting to {0} ({1})", friendId, CustCharType);

		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		uiManager.OnUIScreenClosed -= OnScreenClosed;
		uiManager.OnUIScreenClosed += OnScreenClosed;
		uiManager.OpenScreen("Customization", null);
	}

	/// <summary>
	/// Sends the items (unlock ids) and the look they make up: to a friend as a gift message, which
	/// arrives as an item gift; an NPC contact wears them at once.
	/// </summary>
	public void SendGiftedItems(string[] giftItems, Dictionary<string, string> customizations, Dictionary<string, string> colours)
	{
		gtLogger.Log("GiftingEngine", "Sending {0} items: {1}", giftItems.Length, string.Join(", ", giftItems));
		if (CustCharType == CharacterType.Friend && CustFriend != null)
		{
			networkLayer.SendGifts(giftItems, CustFriend.Id);
		}
		else
		{
			GiftSent();
		}
	}

	/// <summary>The gift is out: the customization screen closes and gifting ends.</summary>
	void GiftSent()
	{
		IsActive = false;
		Action sent = OnGiftSent;
		// Each gift's screen listens once.
		OnGiftSent = delegate { };
		sent();
	}

	/// <summary>
	/// The gift did not reach the server: the player is told, and the customization screen stays
	/// open until it is closed.
	/// </summary>
	void GiftSendFailed()
	{
		gtLogger.LogWarning("GiftingEngine", "The gift to {0} was not sent", CustFriend.Id);
		GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Whoops!", "Your gift could not be sent.", "OK");
	}

	/// <summary>Closing the customization screen without sending ends the gifting.</summary>
	void OnScreenClosed(string screenName)
	{
		if (screenName == "Customization")
		{
			IsActive = false;
			GameManager.Instance.GetGtComponent<UIManager>().OnUIScreenClosed -= OnScreenClosed;
		}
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

	/// <summary>
	/// A friend's gift: the items are unlocked in the wardrobe, and the gift popup offers to send
	/// one back or to see its contents.
	/// </summary>
	public void OnItemGiftReceived(string[] items, string friendId, string message)
	{
		gtLogger.Log("GiftingEngine", "Received {0} items from {1}", items.Length, friendId);
		CustomizationHandler wardrobe = GameManager.Instance.GetGtComponent<Player>().CustomizationHandler;
		foreach (string item in items)
		{
			wardrobe.UnlockItem(item);
		}

		Friend friend = GameManager.Instance.GetGtComponent<SocialManager>().GetFriend(friendId);
		string text = string.Format("{0} sent you a gift!", friend != null && !string.IsNullOrEmpty(friend.Name) ? friend.Name : "A friend");
		if (!string.IsNullOrEmpty(message))
		{
			text += "\n" + message;
		}
		GameManager.Instance.GetGtComponent<PopupManager>().PopupGiftReceived("Gift Received!", text,
			delegate { StartGifting(friendId); },
			delegate { GameManager.Instance.GetGtComponent<PopupManager>().PopupGiftContents("Gift Received!", text, "ok", items, GameManager.Instance.GetGtComponent<Player>().GetAvatarFlashScene()); },
			null);
	}
}
