using UnityEngine;
using System.Collections.Generic;

using pellaNo.Utilities;
using pellaNo.Manager;
using pellaNo.UI;

/// <summary>
/// Character for a chat bubble in the Selfie scene.
/// </summary>
[ExecuteInEditMode]
public class SelfieChat : MonoBehaviour, ISelfieClickListener
{
	public ChatBubbleOption chatBubbleOption;

	[SerializeField]
	private gtUIText text;

	[SerializeField]
	private List<gtImage> pointers;

	[SerializeField]
	private gtImage bubbleImage;

	/// <summary>
	/// These arrays index into pointers by enum value, so the serialized list must be in
	/// PointerDirection order.
	/// </summary>
	private readonly int[] SlantedPointerIndices = new int[]
	{
		(int)ChatBubbleOption.PointerDirection.TopRight,
		(int)ChatBubbleOption.PointerDirection.BottomRight,
		(int)ChatBubbleOption.PointerDirection.TopLeft,
		(int)ChatBubbleOption.PointerDirection.BottomLeft
	};

	private readonly int[] StraightPointerIndices = new int[]
	{
		(int)ChatBubbleOption.PointerDirection.Right,
		(int)ChatBubbleOption.PointerDirection.Top,
		(int)ChatBubbleOption.PointerDirection.Bottom,
		(int)ChatBubbleOption.PointerDirection.Left
	};

	[SerializeField]
	private int characterLimit = 150;

	[SerializeField]
	private string placeholderString = "Tap to edit";

	[SerializeField]
	private RectTransform deleteButton;

	[SerializeField]
	private GameObject lockedIcon;

	private string previousText = string.Empty;

	private TouchScreenKeyboard keyboard;

	/// <summary>
	/// Static and shared by all bubbles, so only one bubble at a time takes keyboard input.
	/// </summary>
	private static SelfieChat keyboardFocus = null;

	private PopupManager popupManager;

	/// <summary>
	/// Chat bubble delegate.
	/// </summary>
	public delegate void ChatBubbleDelegate(ChatBubbleOption chatBubbleOption, SelfieChat chat);

	/// <summary>
	/// Delegate to the Delete chat button.
	/// </summary>
	public ChatBubbleDelegate OnDeleteButton = delegate(ChatBubbleOption a, SelfieChat b) {};

	/// <summary>
	/// Determines if this instance can handle pointer event the specified screenPosition eventCam.
	/// </summary>
	/// <returns><c>true</c> if this instance can handle pointer event the specified screenPosition eventCam; otherwise, <c>false</c>.</returns>
	/// <param name="screenPosition">Screen position.</param>
	/// <param name="eventCam">Event cam.</param>
	public bool CanHandlePointerEvent(Vector3 screenPosition, Camera eventCam)
	{
		return this.IsScreenPointInDeleteButton(screenPosition, eventCam) || this.IsScreenPointInChatBubble(screenPosition, eventCam);
	}

	/// <summary>
	/// Handles the click.
	/// </summary>
	/// <param name="screenPosition">Screen position.</param>
	/// <param name="eventCam">Event cam.</param>
	public void HandleClick(Vector3 screenPosition, Camera eventCam)
	{
		if (this.IsScreenPointInDeleteButton(screenPosition, eventCam))
		{
			if (this.OnDeleteButton != null)
			{
				this.OnDeleteButton(this.chatBubbleOption, this);
			}
		}
		else if (this.IsScreenPointInChatBubble(screenPosition, eventCam))
		{
			this.previousText = this.text.text;
			// Clears the placeholder so it is not handed to the keyboard as text to edit.
			if (this.text.text == this.placeholderString)
			{
				this.text.text = string.Empty;
			}
			this.SetKeyboardActive(true);
		}
	}

	/// <summary>
	/// Initializes the specified chatBubbleOption and assetPath.
	/// </summary>
	/// <param name="chatBubbleOption">Chat bubble option.</param>
	/// <param name="assetPath">Asset path.</param>
	public void Init(ChatBubbleOption chatBubbleOption, string assetPath)
	{
		this.chatBubbleOption = chatBubbleOption;
		this.bubbleImage.sprite = gtFileManager.LoadResource<Sprite>(new AssetPath(assetPath, this.chatBubbleOption.Id, string.Empty));

		// Puts in a slash only when one is missing, so "a/b" and "a/b/" both give
		// "a/b/ChatPointers1/".
		bool isAssetPathEndedWithSlash = assetPath.EndsWith("/");
		const string PointerSlantedPath = "{0}{1}ChatPointers1/";
		const string PointerStraightPath = "{0}{1}ChatPointers2/";
		Sprite slantedSprite = gtFileManager.LoadResource<Sprite>(new AssetPath(string.Format(PointerSlantedPath, assetPath, isAssetPathEndedWithSlash ? string.Empty : "/"), this.chatBubbleOption.Id + "_angle_point", string.Empty));
		Sprite straightSprite = gtFileManager.LoadResource<Sprite>(new AssetPath(string.Format(PointerStraightPath, assetPath, isAssetPathEndedWithSlash ? string.Empty : "/"), this.chatBubbleOption.Id + "_straight_point", string.Empty));

		for (int i = 0; i < this.SlantedPointerIndices.Length; i++)
		{
			gtImage pointer = this.pointers[this.SlantedPointerIndices[i]];
			pointer.sprite = slantedSprite;
			pointer.SetNativeSize();
		}

		for (int i = 0; i < this.StraightPointerIndices.Length; i++)
		{
			gtImage pointer = this.pointers[this.StraightPointerIndices[i]];
			pointer.sprite = straightSprite;
			pointer.SetNativeSize();
		}

		// Resets to the placeholder so a reused bubble does not keep old text.
		this.ClearText();
		this.ShowPointer(this.chatBubbleOption.PointerDir);
	}

	/// <summary>
	/// Sets the state of the locked.
	/// </summary>
	/// <param name="isLocked">If set to <c>true</c> is locked.</param>
	/// <param name="tintColour">Tint colour.</param>
	public void SetLockedState(bool isLocked, Color tintColour)
	{
		this.lockedIcon.SetActive(isLocked);
		this.bubbleImage.color = tintColour;

		for (int i = 0; i < this.pointers.Count; i++)
		{
			this.pointers[i].color = tintColour;
		}
	}

	void Awake()
	{
		this.GetComponent<SelfieSelectable>().OnSelectedStateChanged += this.HandleSelectableStateChanged;
	}
	
	void Start()
	{
		popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
	}
	
	void OnDestroy()
	{
		this.GetComponent<SelfieSelectable>().OnSelectedStateChanged -= this.HandleSelectableStateChanged;
	}

	void Update()
	{
		try
		{
			if (keyboardFocus == this && keyboard != null)
			{
				if (this.IsKeyboardActive())
				{
					// The keyboard itself is not limited, so text over the limit is trimmed on
					// every frame.
					if (this.keyboard.text.Length > this.characterLimit)
					{
						this.keyboard.text = this.TruncateToCharLimit(this.keyboard.text);
					}
					this.text.text = this.keyboard.text;
				}
				else if (this.keyboard.wasCanceled)
				{
					this.text.text = this.previousText;
				}
				else if (string.IsNullOrEmpty(this.text.text))
				{
					this.ClearText();
				}
				else
				{
					bool hasBadWords = gtStringManager.Instance.DoesStringContainProfanity(this.text.text);
					if (hasBadWords == true)
					{
						popupManager.PopupSimple("Whoops!", "Looks like your text contains profanity. Please change your text and try again.", "ok", null, "popup_generic", true, false);
						this.ClearText();
					}
				}
			}
		}
		catch (System.Exception e)
		{
			// Errors are reported and swallowed, so one bad frame does not stop the later updates.
			GameManager.Instance.GetGtComponent<gtCrittercism>().LogHandledException(e);
		}
	}

	/// <summary>
	/// Handles state change of the selectable, may occur when in and out of
	/// dragging.
	/// </summary>
	/// <param name="isSelected">If set to <c>true</c> is selected.</param>
	private void HandleSelectableStateChanged(bool isSelected)
	{
		// Being selected we want to become the current focus.
		if (isSelected)
		{
			keyboardFocus = this;
		}
		// If we weren't selected, we should check if we're a keyboard focus
		// and remove ourselves.
		else
		{
			if (keyboardFocus == this)
			{
				keyboardFocus = null;
				this.SetKeyboardActive(false);
			}
			// When focus is lost, empty text goes back to the placeholder and profanity is checked
			// again.
			if (string.IsNullOrEmpty(this.text.text))
			{
				this.ClearText();
			}
			else
			{
				bool hasBadWords = gtStringManager.Instance.DoesStringContainProfanity(this.text.text);
				if (hasBadWords == true)
				{
					popupManager.PopupSimple("Whoops!", "Looks like your text contains profanity. Please change your text and try again.", "ok", null, "popup_generic", true, false);
					this.ClearText();
				}
			}
		}
	}
	
	/// <summary>
	/// Truncates to char limit.
	/// </summary>
	/// <returns>The to char limit.</returns>
	/// <param name="str">String.</param>
	private string TruncateToCharLimit(string str)
	{
		// Empty and null input both give an empty string; longer input is cut to characterLimit
		// characters.
		return string.IsNullOrEmpty(str) ? string.Empty : str.Substring(0, Mathf.Min(str.Length, this.characterLimit));
	}
	
	/// <summary>
	/// Clears the text.
	/// </summary>
	private void ClearText()
	{
		this.text.text = this.placeholderString;
	}

	/// <summary>
	/// Shows the pointer.
	/// </summary>
	/// <param name="pointerDir">Pointer dir.</param>
	private void ShowPointer(ChatBubbleOption.PointerDirection pointerDir)
	{
		// Deactivate all of the pointers.
		foreach (gtImage each in this.pointers)
		{
			each.gameObject.SetActive(false);
		}

		// Activate the correct pointer.
		this.pointers[(int)pointerDir].gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Sets the keyboard active.
	/// </summary>
	/// <param name="isActive">If set to <c>true</c> is active.</param>
	private void SetKeyboardActive(bool isActive)
	{
		if (isActive)
		{
			// A fresh keyboard is opened only if none exists or the last one was cancelled;
			// otherwise the open one is reactivated.
			if (this.keyboard == null || this.keyboard.wasCanceled)
			{
				this.keyboard = TouchScreenKeyboard.Open(this.text.text, TouchScreenKeyboardType.ASCIICapable);
			}
			else
			{
				this.keyboard.active = true;
			}
			this.keyboard.text = this.text.text;
		}
		else if (this.keyboard != null)
		{
			// Cancelling restores the text from before editing began.
			if (this.keyboard.wasCanceled)
			{
				this.text.text = this.previousText;
			}
			this.keyboard.active = false;
		}
	}
	
	/// <summary>
	/// Determines if keyboard is active.
	/// </summary>
	/// <returns><c>true</c> if this instance is keyboard active; otherwise, <c>false</c>.</returns>
	private bool IsKeyboardActive()
	{
		// Make sure it's not null!
		return this.keyboard != null && this.keyboard.active;
	}

	/// <summary>
	/// Determines if the specifed screenPosition in eventCam is in the delete button of this chat bubble.
	/// </summary>
	/// <returns><c>true</c> if the screen position is inside the delete button; otherwise, <c>false</c>.</returns>
	/// <param name="screenPosition">The position on screen.</param>
	/// <param name="eventCam">Event cam.</param>
	private bool IsScreenPointInDeleteButton(Vector3 screenPosition, Camera eventCam)
	{
		// A hidden delete button never catches clicks, even if the point falls inside its rect.
		return this.deleteButton.gameObject.activeSelf && RectTransformUtility.RectangleContainsScreenPoint(
			this.deleteButton, screenPosition, eventCam);
	}

	/// <summary>
	/// Determines if the specifed screenPosition in eventCam is in this chat bubble.
	/// </summary>
	/// <returns><c>true</c> if the specifed screenPosition eventCam is in this chat bubble; otherwise, <c>false</c>.</returns>
	/// <param name="screenPosition">Screen position.</param>
	/// <param name="eventCam">Event cam.</param>
	private bool IsScreenPointInChatBubble(Vector3 screenPosition, Camera eventCam)
	{
		return RectTransformUtility.RectangleContainsScreenPoint(
			this.bubbleImage.transform as RectTransform, screenPosition, eventCam);
	}
}
