/*
 * Drives one openable giftbox visual that can be tapped. Init clears its state, stores the tap
 * callback and index, and loads the top, bottom and background sprites from the icon cache.
 * InitGiftboxLoading hides the box images until the animator's flash scene reports that its
 * sprites are loaded. OpenGiftbox fires a tier trigger and can wait for the ambient state before
 * calling back. OpenIdle, OpenGrey and IdleGrey disable the button and hide the images before
 * animating.
 */
using System.Collections;
using UnityEngine;
using pellaNo.Rendering;
using pellaNo.UI;

public class GiftItemOpen : GiftItemUI
{
	public delegate void OnLoadComplete();

	public delegate void StateComplete();
	/// <summary>
	/// Set by Init and readable by whoever receives openCallback, to tell which box was pressed.
	/// </summary>
	public int GiftSelectIndex { get; private set; }
	// Anims
	private const string tier1OpenTrigger = "Tier1Open";
	private const string tier2OpenTrigger = "Tier2Open";
	private const string tier3OpenTrigger = "Tier3Open";

	[SerializeField]
	private Animator giftboxAnimator;
	[SerializeField]
	private gtImage backingImage;
	[SerializeField]
	private gtImage boxTopImage;
	[SerializeField]
	private gtImage boxBottomImage;
	[SerializeField]
	private GameObject costPlate;
	[SerializeField]
	private GameObject mainBacking;

	private GiftSelectScreen.ItemSelectedCallback openCallback;

	private GachaDataManager.GiftboxItem giftboxItem;

	public void Init(string giftboxIcon, GiftSelectScreen.ItemSelectedCallback callback = null, int giftSelectIndex = 0)
	{
		Reset();

		GiftSelectIndex = giftSelectIndex;
		openCallback = callback;

		// Init fetches the cache itself instead of relying on the base class's Start.
		iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		if (iconCache != null && boxTopImage != null && boxBottomImage != null)
		{
			// Each sprite key is the icon name plus a suffix; a missing sprite leaves the image's
			// current sprite in place.
			Sprite icon = iconCache.GetIconFromCache(giftboxIcon + "_top");
			if (icon != null)
			{
				boxTopImage.sprite = icon;
				// The same sprite is used for the high-resolution slot.
				boxTopImage.sprite2x = boxTopImage.sprite;
			}

			icon = iconCache.GetIconFromCache(giftboxIcon + "_bottom");
			if (icon != null)
			{
				boxBottomImage.sprite = icon;
				boxBottomImage.sprite2x = boxBottomImage.sprite;
			}

			// The background is only looked up when the top and bottom images also exist.
			if (backingImage != null)
			{
				icon = iconCache.GetIconFromCache(giftboxIcon + "_bg");
				if (icon != null)
				{
					backingImage.sprite = icon;
					backingImage.sprite2x = backingImage.sprite;
				}
			}
		}
	}

	public void InitGiftboxLoading(OnLoadComplete onLoadComplete = null)
	{
		// Hide top and bottom until everything is all finished loading
		boxTopImage.gameObject.SetActive(false);
		boxBottomImage.gameObject.SetActive(false);
		backingImage.gameObject.SetActive(false);

		StartCoroutine(WaitForSpritesLoaded(() =>
			{
				boxTopImage.gameObject.SetActive(true);
				boxBottomImage.gameObject.SetActive(true);
				backingImage.gameObject.SetActive(true);

				if (onLoadComplete != null)
				{
					onLoadComplete();
				}
			}
		));
	}

	public override void DisplayGift(GachaDataManager.GiftboxItem giftboxItem, Sprite stickerSprite = null, bool selected = false)
	{
		// The base class shows the threshold; the code below may then overwrite that text with the
		// quantity.
		base.DisplayGift(giftboxItem, stickerSprite, selected);

		// A quantity above 1 replaces the text and shows the cost plate. A quantity of 1 or less
		// hides amountText even if the base class showed a threshold.
		if (giftboxItem.Quantity > 1)
		{
			if (amountText != null)
			{
				amountText.text = giftboxItem.Quantity.ToString();
				amountText.gameObject.SetActive(true);
			}

			if (costPlate != null)
			{
				costPlate.SetActive(true);
			}
		}
		else
		{
			if (amountText != null)
			{
				amountText.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Re-shows the top and bottom images that Disable hides and hides the cost plate that
	/// DisplayGift may show.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		if (boxTopImage != null)
		{
			boxTopImage.gameObject.SetActive(true);
		}

		if (boxBottomImage != null)
		{
			boxBottomImage.gameObject.SetActive(true);
		}

		if (costPlate != null)
		{
			costPlate.SetActive(false);
		}
	}

	public void OnPressed()
	{
		if (openCallback != null)
		{
			openCallback(this);
		}
	}

	public void OpenGiftbox(int fanfareIndex, StateComplete callback)
	{
		// Tier 1 is the starting value, so fanfare 1 and any value other than 2 or 3 play
		// Tier1Open.
		string trigger = tier1OpenTrigger;
		switch (fanfareIndex)
		{
			case 1:
				trigger = tier1OpenTrigger;
				break;
			case 2:
				trigger = tier2OpenTrigger;
				break;
			case 3:
				trigger = tier3OpenTrigger;
				break;
			default:
				break;
		}

		giftboxAnimator.SetTrigger(trigger);
		if (callback != null)
		{
			// The callback runs only once the coroutine sees the tier_1_ambient state.
			StartCoroutine(WaitForOpenAnimationComplete(callback));
		}
	}

	public void ToggleMarkerScale(int enabled)
	{
		// Any nonzero value turns the flag on.
		boxTopImage.markerScale = enabled != 0;
		boxBottomImage.markerScale = enabled != 0;
	}

	public void ToggleMarkerRotation(int enabled)
	{
		// Only the top image's marker rotation is toggled.
		boxTopImage.imageMarker.rotate = enabled != 0;
	}

	public void OpenIdle()
	{
		Disable();
		giftboxAnimator.SetTrigger("OpenIdle");
	}

	public void OpenGrey()
	{
		Disable();
		giftboxAnimator.SetTrigger("OpenGrey");
	}

	public void IdleGrey()
	{
		Disable();
		giftboxAnimator.Play("inactive_box_ambient");
	}

	private IEnumerator WaitForOpenAnimationComplete(StateComplete openAnimCompleteCallback)
	{
		// Checks the base layer once per frame end; if that state is never reached, the callback
		// never runs.
		while (!giftboxAnimator.GetCurrentAnimatorStateInfo(0).IsName("tier_1_ambient"))
		{
			yield return new WaitForEndOfFrame();
		}
		openAnimCompleteCallback();
	}

	private IEnumerator WaitForSpritesLoaded(StateComplete spritesLoadedCallback)
	{
		// Starts the flash scene on the animator's object and polls doneLoadingSprites once per
		// frame.
		gtFlashScene giftbox = giftboxAnimator.GetComponent<gtFlashScene>();
		giftbox.InitFlashScene(null);
		while (!giftbox.doneLoadingSprites)
		{
			yield return new WaitForEndOfFrame();
		}
		spritesLoadedCallback();
	}

	// Disable the button and hide the box images
	private void Disable()
	{
		gameObject.GetComponent<gtButton>().enabled = false;
		boxTopImage.gameObject.SetActive(false);
		boxBottomImage.gameObject.SetActive(false);
		backingImage.gameObject.SetActive(false);
	}
}
