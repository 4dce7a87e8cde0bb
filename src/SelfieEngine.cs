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

	public State engineState;

	/// <summary>Raised with an option the player chose to buy from the preview.</summary>
	public event Action<ISelfieCustData> OnBuyButtonPressed = delegate { };

	/// <summary>The texture the selfie is rendered into while the engine is active.</summary>
	public Texture SelfieTexture { get; private set; }

	#region Activation

	/// <summary>
	/// Starts or stops rendering the selfie; onReady is called once it is rendering.
	/// </summary>
	public void SetActive(bool active, Action onReady = null)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// A copy of the current selfie; the caller destroys it when done.
	/// </summary>
	public Texture2D GetTexture()
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Renders a headshot of the friend (null for the player) and hands it to onHeadshot; run as a
	/// coroutine.
	/// </summary>
	public IEnumerator GetHeadshotTexture(Friend friend, Action<Texture2D> onHeadshot)
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Options

	/// <summary>
	/// Puts the option in the selfie (replacing one of the same kind where only one is allowed).
	/// The project-complete popup passes force true when it builds a project's selfie.
	/// </summary>
	public void Set(ISelfieCustData option, bool force = false)
	{
		throw new NotImplementedException();
	}

	public void Remove(ISelfieCustData option)
	{
		throw new NotImplementedException();
	}

	public bool HasOption(ISelfieCustData option)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The options in the selfie now.
	/// </summary>
	public List<ISelfieCustData> GetAllUsedOptions()
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The options of one kind in the selfie now.
	/// </summary>
	public List<ISelfieCustData> GetAllUsedOptions(SelfieCustDataSource.CustType optionType)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Selects an item in the selfie for moving (null selects none).
	/// </summary>
	public void Select(ISelfieCustData option = null)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Shows the locks of options the player cannot use yet.
	/// </summary>
	public void RefreshLockedStates()
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Places a sticker in front of everything at the given position (a background's overlay).
	/// </summary>
	public void PlaceForegroundItem(ISelfieCustData option, Vector2 position)
	{
		throw new NotImplementedException();
	}

	public void ClearForegroundItem()
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Krew VIP

	public void SetVIPSelected(KrewVipData vip)
	{
		throw new NotImplementedException();
	}

	public void ShowVIP(KrewVipData vip, bool animate = true)
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Player

	public void SetPlayerPosition(Vector2 position)
	{
		throw new NotImplementedException();
	}

	public void SetPlayerScale(float scale)
	{
		throw new NotImplementedException();
	}

	public void SetPlayerToDefaultPosition()
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Input

	/// <summary>
	/// A tap at a point of the selfie (in viewport coordinates).
	/// </summary>
	public void HandleClick(Vector2 viewportPoint, BaseEventData eventData)
	{
		throw new NotImplementedException();
	}

	public void HandleDragBegin(Vector2 viewportPoint)
	{
		throw new NotImplementedException();
	}

	public void HandleDrag(Vector2 viewportPoint)
	{
		throw new NotImplementedException();
	}

	public void HandleDragEnd(Vector2 viewportPoint, BaseEventData eventData)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// A two-finger pinch: the distance between the fingers now and before.
	/// </summary>
	public void HandlePinch(float distance, float previousDistance)
	{
		throw new NotImplementedException();
	}

	#endregion
}
