using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using pellaNo.Objects;

/// <summary>
/// Builds the player's selfies: the player's character in front of a background with emotions,
/// chats, stickers and a Krew VIP, rendered into SelfieTexture while active. The selfie screen
/// sets and removes options, and the player moves, scales and taps the items in the preview. It
/// also renders headshots.
/// The renderer is not rebuilt: the selfie is kept as data (the options, where each item stands,
/// its scale, its lock) and its picture is a blank texture of the selfie's size. Positions are in
/// the selfie's pixels from its centre.
/// </summary>
public class SelfieEngine : gtComponent
{
	/// <summary>
	/// What the engine is doing: nothing, building a selfie, or rendering a headshot.
	/// </summary>
	public enum State
	{
		None,
		Selfie,
		Headshot
	}

	private const string LogTag = "selfie";

	/// <summary>Side of the square selfie, in pixels.</summary>
	private const int SelfieSize = 640;

	/// <summary>Side of a headshot, in pixels.</summary>
	private const int HeadshotSize = 128;

	/// <summary>Size of a sticker or chat bubble at scale 1, and of a character.</summary>
	private static readonly Vector2 ItemSize = new Vector2(160f, 160f);
	private static readonly Vector2 CharacterSize = new Vector2(240f, 480f);

	/// <summary>Side of the delete button at the top right corner of a selected sticker, chat or VIP.</summary>
	private const float DeleteButtonSize = 48f;

	private const float MinItemScale = 0.5f;
	private const float MaxItemScale = 2f;

	/// <summary>Where the player and a VIP stand when nothing moved them.</summary>
	private static readonly Vector2 DefaultPlayerPosition = Vector2.zero;
	private static readonly Vector2 DefaultVipPosition = new Vector2(SelfieSize / 4f, 0f);

	public State engineState;

	/// <summary>Raised with an option the player chose to buy from the preview.</summary>
	public event Action<ISelfieCustData> OnBuyButtonPressed = delegate { };

	/// <summary>The texture the selfie is rendered into while the engine is active.</summary>
	public Texture SelfieTexture { get; private set; }

	/// <summary>
	/// One thing standing in the selfie: the player (its emotion as option), the VIP, a sticker or
	/// a chat bubble.
	/// </summary>
	private class PlacedItem
	{
		public ISelfieCustData option;
		public Vector2 position;
		public float scale = 1f;
		public Vector2 size;
		/// <summary>Placed by force: counts as usable, never shown locked.</summary>
		public bool forced;
		public bool isLocked;
	}

	private ISelfieCustData background;
	private PlacedItem player = new PlacedItem { position = DefaultPlayerPosition, size = CharacterSize };
	/// <summary>The VIP standing in the selfie (null: none) and its emotion.</summary>
	private PlacedItem vip;
	private KrewVipOption vipEmotion;
	/// <summary>The VIP picked in the Krew list.</summary>
	private KrewVipData selectedVip;
	/// <summary>Stickers and chat bubbles, in the order they were placed (the last on top).</summary>
	private readonly List<PlacedItem> items = new List<PlacedItem>();
	/// <summary>A background's overlay, in front of everything; not one of the chosen options.</summary>
	private PlacedItem foregroundItem;
	private PlacedItem selected;
	private PlacedItem dragged;
	private Vector2 dragOffset;

	#region Activation

	/// <summary>
	/// Starts or stops rendering the selfie; onReady is called once it is rendering.
	/// </summary>
	public void SetActive(bool active, Action onReady = null)
	{
		dragged = null;
		if (!active)
		{
			gtLogger.Log(LogTag, "Selfie engine stopped.");
			return;
		}

		if (SelfieTexture == null)
		{
			SelfieTexture = new Texture2D(SelfieSize, SelfieSize);
		}
		SetDefaults();
		RefreshLockedStates();
		gtLogger.Log(LogTag, "Selfie engine rendering: {0}.", Describe());

		if (onReady != null)
		{
			onReady();
		}
	}

	/// <summary>
	/// A copy of the current selfie; the caller destroys it when done.
	/// </summary>
	public Texture2D GetTexture()
	{
		if (SelfieTexture == null)
		{
			SelfieTexture = new Texture2D(SelfieSize, SelfieSize);
		}
		// The picture is blank (nothing is rendered), so its copy is a blank texture of its size.
		return new Texture2D(SelfieTexture.width, SelfieTexture.height);
	}

	/// <summary>
	/// Renders a headshot of the friend (null for the player) and hands it to onHeadshot; run as a
	/// coroutine.
	/// </summary>
	public IEnumerator GetHeadshotTexture(Friend friend, Action<Texture2D> onHeadshot)
	{
		State previousState = engineState;
		engineState = State.Headshot;

		// The render takes a frame.
		yield return null;

		Texture2D headshot = new Texture2D(HeadshotSize, HeadshotSize);
		engineState = previousState;
		gtLogger.Log(LogTag, "Headshot of {0} rendered.", friend != null ? friend.Id : "the player");
		if (onHeadshot != null)
		{
			onHeadshot(headshot);
		}
	}

	#endregion

	#region Options

	/// <summary>
	/// Puts the option in the selfie (replacing one of the same kind where only one is allowed).
	/// The project-complete popup passes force true when it builds a project's selfie.
	/// </summary>
	public void Set(ISelfieCustData option, bool force = false)
	{
		if (option == null)
		{
			return;
		}

		switch (option.OptionType)
		{
		case SelfieCustDataSource.CustType.Background:
			background = option;
			break;
		case SelfieCustDataSource.CustType.Emotion:
			player.option = option;
			player.forced = force;
			break;
		case SelfieCustDataSource.CustType.KrewVIP:
			KrewVipOption emotion = option as KrewVipOption;
			if (emotion == null)
			{
				ShowVIP(option as KrewVipData, false);
				if (vip != null)
				{
					vip.forced = force;
				}
			}
			else if (vip == null)
			{
				gtLogger.LogWarning(LogTag, "No Krew VIP in the selfie to take the emotion {0}.", emotion.Emotion);
				return;
			}
			else
			{
				vipEmotion = emotion;
			}
			break;
		default:
			// Stickers and chat bubbles can be placed more than once: each is a new item, on top.
			PlacedItem item = new PlacedItem { option = option, size = ItemSize, forced = force };
			items.Add(item);
			selected = item;
			break;
		}

		RefreshLockedStates();
		gtLogger.Log(LogTag, "Set {0} {1}: {2}.", option.OptionType, option.GetPurchaseIdentifier(), Describe());
	}

	public void Remove(ISelfieCustData option)
	{
		if (option == null)
		{
			return;
		}

		if (background == option)
		{
			background = null;
		}
		if (player.option == option)
		{
			player.option = null;
		}
		if (vip != null && vip.option == option)
		{
			RemoveVIP();
		}
		if (vipEmotion == option)
		{
			vipEmotion = null;
		}
		items.RemoveAll(item => item.option == option);
		if (selected != null && selected != player && selected != vip && !items.Contains(selected))
		{
			selected = null;
		}
		gtLogger.Log(LogTag, "Removed {0} {1}: {2}.", option.OptionType, option.GetPurchaseIdentifier(), Describe());
	}

	public bool HasOption(ISelfieCustData option)
	{
		return GetAllUsedOptions().Contains(option);
	}

	/// <summary>
	/// The options in the selfie now.
	/// </summary>
	public List<ISelfieCustData> GetAllUsedOptions()
	{
		List<ISelfieCustData> options = new List<ISelfieCustData>();
		AddUsed(options, background);
		AddUsed(options, player.option);
		if (vip != null)
		{
			// The VIP comes before its emotion: the screen reads the VIP's own data from the
			// first Krew option.
			AddUsed(options, vip.option);
			AddUsed(options, vipEmotion);
		}
		foreach (PlacedItem item in items)
		{
			AddUsed(options, item.option);
		}
		return options;
	}

	/// <summary>
	/// The options of one kind in the selfie now.
	/// </summary>
	public List<ISelfieCustData> GetAllUsedOptions(SelfieCustDataSource.CustType optionType)
	{
		return GetAllUsedOptions().FindAll(option => option.OptionType == optionType);
	}

	/// <summary>
	/// Selects an item in the selfie for moving (null selects none).
	/// </summary>
	public void Select(ISelfieCustData option = null)
	{
		selected = FindItem(option);
	}

	/// <summary>
	/// Shows the locks of options the player cannot use yet.
	/// </summary>
	public void RefreshLockedStates()
	{
		player.isLocked = IsLocked(player, player.option);
		if (vip != null)
		{
			vip.isLocked = IsLocked(vip, vip.option) || IsLocked(vip, vipEmotion);
		}
		foreach (PlacedItem item in items)
		{
			item.isLocked = IsLocked(item, item.option);
		}
	}

	/// <summary>
	/// Places a sticker in front of everything at the given position (a background's overlay).
	/// </summary>
	public void PlaceForegroundItem(ISelfieCustData option, Vector2 position)
	{
		foregroundItem = new PlacedItem { option = option, position = position, size = new Vector2(SelfieSize, SelfieSize), forced = true };
	}

	public void ClearForegroundItem()
	{
		foregroundItem = null;
	}

	#endregion

	#region Krew VIP

	public void SetVIPSelected(KrewVipData vip)
	{
		selectedVip = vip;
	}

	public void ShowVIP(KrewVipData vip, bool animate = true)
	{
		if (vip == null)
		{
			return;
		}

		// A VIP takes the place of the one standing there, and starts with its first emotion.
		Vector2 position = this.vip != null ? this.vip.position : DefaultVipPosition;
		this.vip = new PlacedItem { option = vip, position = position, size = CharacterSize };
		vipEmotion = vip.Emotions != null && vip.Emotions.Length > 0 ? vip.Emotions[0] : null;
		if (selectedVip == null)
		{
			selectedVip = vip;
		}
		RefreshLockedStates();
		gtLogger.Log(LogTag, "Krew VIP {0} in the selfie.", vip.Id);
	}

	#endregion

	#region Player

	public void SetPlayerPosition(Vector2 position)
	{
		player.position = position;
	}

	/// <summary>
	/// Scales the player's character; 0 (or less) is the usual size.
	/// </summary>
	public void SetPlayerScale(float scale)
	{
		player.scale = scale > 0f ? scale : 1f;
	}

	public void SetPlayerToDefaultPosition()
	{
		player.position = DefaultPlayerPosition;
	}

	#endregion

	#region Input

	/// <summary>
	/// A tap at a point of the selfie (in viewport coordinates).
	/// </summary>
	public void HandleClick(Vector2 viewportPoint, BaseEventData eventData)
	{
		Vector2 point = ToSelfiePoint(viewportPoint);

		// The selected item's delete button sits on its top right corner.
		if (selected != null && selected != player && IsInDeleteButton(selected, point))
		{
			if (selected == vip)
			{
				RemoveVIP();
			}
			else
			{
				items.Remove(selected);
			}
			gtLogger.Log(LogTag, "Deleted from the selfie: {0}.", Describe());
			selected = null;
			return;
		}

		PlacedItem hit = HitTest(point);
		if (hit != null && hit.isLocked)
		{
			// A locked item shows a buy button: the tap buys what locks it.
			ISelfieCustData toBuy = hit.option;
			if (hit == vip && !IsLocked(vip, vip.option))
			{
				toBuy = vipEmotion;
			}
			OnBuyButtonPressed(toBuy);
			return;
		}
		selected = hit;
	}

	public void HandleDragBegin(Vector2 viewportPoint)
	{
		Vector2 point = ToSelfiePoint(viewportPoint);
		dragged = HitTest(point);
		if (dragged != null)
		{
			selected = dragged;
			dragOffset = dragged.position - point;
		}
	}

	public void HandleDrag(Vector2 viewportPoint)
	{
		if (dragged != null)
		{
			Vector2 position = ToSelfiePoint(viewportPoint) + dragOffset;
			// An item's centre stays inside the selfie.
			float half = SelfieSize / 2f;
			dragged.position = new Vector2(Mathf.Clamp(position.x, -half, half), Mathf.Clamp(position.y, -half, half));
		}
	}

	public void HandleDragEnd(Vector2 viewportPoint, BaseEventData eventData)
	{
		HandleDrag(viewportPoint);
		if (dragged != null)
		{
			gtLogger.Log(LogTag, "Moved {0} to {1}.", dragged == player ? "the player" : dragged.option.Id, dragged.position);
		}
		dragged = null;
	}

	/// <summary>
	/// A two-finger pinch: the distance between the fingers now and before.
	/// </summary>
	public void HandlePinch(float distance, float previousDistance)
	{
		if (selected == null || previousDistance <= 0f)
		{
			return;
		}
		selected.scale = Mathf.Clamp(selected.scale * distance / previousDistance, MinItemScale, MaxItemScale);
	}

	#endregion

	#region Helpers

	/// <summary>
	/// A selfie always has a background and a pose for the player: the first ones the player may
	/// use, until others are chosen.
	/// </summary>
	private void SetDefaults()
	{
		SelfieCustDataSource dataSource = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();
		if (dataSource == null || dataSource.AllCustOptions == null)
		{
			return;
		}
		if (background == null)
		{
			background = dataSource.AllCustOptions.Find(option => option.OptionType == SelfieCustDataSource.CustType.Background && !dataSource.IsOptionLocked(option));
		}
		if (player.option == null)
		{
			player.option = dataSource.AllCustOptions.Find(option => option.OptionType == SelfieCustDataSource.CustType.Emotion && !dataSource.IsOptionLocked(option));
		}
	}

	private bool IsLocked(PlacedItem item, ISelfieCustData option)
	{
		SelfieCustDataSource dataSource = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();
		return option != null && !item.forced && dataSource != null && dataSource.IsOptionLocked(option);
	}

	private void RemoveVIP()
	{
		if (selected == vip)
		{
			selected = null;
		}
		vip = null;
		vipEmotion = null;
		selectedVip = null;
	}

	private static void AddUsed(List<ISelfieCustData> options, ISelfieCustData option)
	{
		if (option != null && !options.Contains(option))
		{
			options.Add(option);
		}
	}

	/// <summary>
	/// The item showing the option: the player for its emotion, the VIP for itself or its emotion,
	/// else the last placed sticker or chat bubble.
	/// </summary>
	private PlacedItem FindItem(ISelfieCustData option)
	{
		if (option == null)
		{
			return null;
		}
		if (player.option == option)
		{
			return player;
		}
		if (vip != null && (vip.option == option || vipEmotion == option))
		{
			return vip;
		}
		return items.FindLast(item => item.option == option);
	}

	/// <summary>
	/// The item on top at the point: chat bubbles and stickers (the last placed first), then the
	/// VIP, then the player.
	/// </summary>
	private PlacedItem HitTest(Vector2 point)
	{
		for (int i = items.Count - 1; i >= 0; i--)
		{
			if (Contains(items[i], point))
			{
				return items[i];
			}
		}
		if (vip != null && Contains(vip, point))
		{
			return vip;
		}
		return Contains(player, point) ? player : null;
	}

	private static bool Contains(PlacedItem item, Vector2 point)
	{
		return Mathf.Abs(point.x - item.position.x) <= item.size.x * item.scale / 2f && Mathf.Abs(point.y - item.position.y) <= item.size.y * item.scale / 2f;
	}

	private static bool IsInDeleteButton(PlacedItem item, Vector2 point)
	{
		float cornerX = item.position.x + item.size.x * item.scale / 2f;
		float cornerY = item.position.y + item.size.y * item.scale / 2f;
		return Mathf.Abs(point.x - cornerX) <= DeleteButtonSize / 2f && Mathf.Abs(point.y - cornerY) <= DeleteButtonSize / 2f;
	}

	private static Vector2 ToSelfiePoint(Vector2 viewportPoint)
	{
		return new Vector2((viewportPoint.x - 0.5f) * SelfieSize, (viewportPoint.y - 0.5f) * SelfieSize);
	}

	/// <summary>
	/// The selfie in a line, for the log: background, pose, VIP and items.
	/// </summary>
	private string Describe()
	{
		List<string> parts = new List<string>();
		parts.Add("background " + (background != null ? background.Id : "none"));
		parts.Add("pose " + (player.option != null ? player.option.Id : "none") + (player.isLocked ? " (locked)" : string.Empty));
		if (vip != null)
		{
			parts.Add("vip " + vip.option.Id + (vipEmotion != null ? " " + vipEmotion.Emotion : string.Empty) + (vip.isLocked ? " (locked)" : string.Empty));
		}
		if (foregroundItem != null)
		{
			parts.Add("overlay " + foregroundItem.option.Id);
		}
		foreach (PlacedItem item in items)
		{
			ChatBubbleOption chat = item.option as ChatBubbleOption;
			parts.Add(item.option.OptionType.ToString().ToLower() + " " + item.option.Id + (chat != null ? " " + chat.PointerDir : string.Empty) + (item.isLocked ? " (locked)" : string.Empty));
		}
		return string.Join(", ", parts.ToArray());
	}

	#endregion
}
