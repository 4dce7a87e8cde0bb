/*
 * Base view for one gift item. DisplayGift shows the item's threshold, with an optional sticker,
 * sets the selection circle and dark overlay from one flag, and sets the icon through GachaManager
 * when a CustItemIcon is attached. Reset hides all of these, and SetIcon sets the icon sprite
 * directly.
 */
using UnityEngine;
using pellaNo.UI;

public class GiftItemUI : MonoBehaviour
{
	[SerializeField]
	private gtImage iconImage;
	[SerializeField]
	private GameObject selectedCircle;
	[SerializeField]
	private GameObject darkOverlay;
	[SerializeField]
	private GameObject amountObject;
	[SerializeField]
	protected gtUIText amountText;
	[SerializeField]
	private gtImage amountSticker;

	protected CustIconCache iconCache;

	private void Start()
	{
		iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
	}

	public virtual void DisplayGift(GachaDataManager.GiftboxItem giftboxItem, Sprite stickerSprite = null, bool selected = true)
	{
		// A zero threshold hides the amount group, but only when amountObject exists; otherwise
		// the else branch still writes and shows the threshold text.
		if (giftboxItem.Threshold == 0 && amountObject != null)
		{
			amountObject.SetActive(false);
		}
		else
		{
			if (amountObject != null)
			{
				amountObject.SetActive(true);
			}

			if (stickerSprite != null && amountSticker != null)
			{
				amountSticker.sprite = stickerSprite;
				amountSticker.gameObject.SetActive(true);
			}

			if (amountText != null)
			{
				amountText.SetText(giftboxItem.Threshold.ToString());
				amountText.gameObject.SetActive(true);
			}
		}

		if (selectedCircle != null)
		{
			selectedCircle.SetActive(selected);
		}

		// The overlay follows the same flag as the circle, so selected items are darkened.
		if (darkOverlay != null)
		{
			darkOverlay.SetActive(selected);
		}

		// The icon is only set when a CustItemIcon is on the same object.
		CustItemIcon custItemIcon = GetComponent<CustItemIcon>();
		if (custItemIcon != null)
		{
			GachaManager.SetGiftboxIcon(custItemIcon, giftboxItem.ItemId, giftboxItem.ItemIcon, null);
		}
		
	}

	public virtual void Reset()
	{
		if (selectedCircle != null)
		{
			selectedCircle.SetActive(false);
		}
		if (darkOverlay != null)
		{
			darkOverlay.SetActive(false);
		}
		if (amountText != null)
		{
			amountText.gameObject.SetActive(false);
		}
		if (amountSticker != null)
		{
			amountSticker.gameObject.SetActive(false);
		}
	}

	public void SetIcon(Sprite iconSprite)
	{
		// A null sprite is ignored, so the previous icon stays; a new sprite also resets the tint
		// to white.
		if (iconImage != null && iconSprite != null)
		{
			iconImage.gameObject.SetActive(true);
			iconImage.enabled = true;
			iconImage.sprite = iconSprite;
			iconImage.color = Color.white;
		}
	}
}
