/*
 * Plays the overlay for one drawn item, whose opening runs from Start on first use or straight
 * from Init once started. For a sticker with a following reward, a meter tweens progress up by the
 * sticker's quantity toward that reward's threshold. When the threshold is passed it rolls over to
 * the next reward, and it may show how much remains. Other items go straight to the Collect
 * button. Collecting hides the overlay and calls Init's callback, while a complete giftbox or a
 * missing next reward closes the select screen and destroys the overlay.
 */
using UnityEngine;
using System.Collections;

public class GiftboxOpenUI : MonoBehaviour 
{
	private delegate void AnimationComplete();
	
	public delegate void GiftCollected();
	/// <summary>
	/// Starts as an empty delegate, so calling it before Init does nothing.
	/// </summary>
	private GiftCollected GiftCollectedCallback = delegate(){};
	
	private const string introTrigger = "Intro";
	private const string outroTrigger = "Outro";
	private const string meterIncreaseTrigger = "Increase";
	
	[SerializeField] private pellaNo.UI.gtImage			blackFade;
	[SerializeField] private GiftItemOpen	giftItem;
	[SerializeField] private Animator		rewardMeterAnim;
	[SerializeField] private pellaNo.UI.gtUIText			rewardProgress;
	[SerializeField] private CustItemIcon rewardItem;
	[SerializeField] private pellaNo.UI.gtImage			rewardFill;
	[SerializeField] private pellaNo.UI.gtImage			rewardSticker;
	[SerializeField] private pellaNo.UI.gtImage			nextIcon;
	[SerializeField] private Animator		textCounterAnim;
	[SerializeField] private pellaNo.UI.gtUIText			progressRemaining;
	[SerializeField] private pellaNo.UI.gtImage			stickerIcon;
	[SerializeField] private float 			fadeDuration = 0.67f;
	
	private GachaManager				gachaManager;
	private UIManager					uiManager;
	private GiftSelectScreen			giftSelectScreen;
	private GachaDataManager.GiftboxItem	giftboxItem;
	private GachaDataManager.GiftboxItem	nextItem;
	
	private CustIconCache			iconCache;
	
	private int progressionRemainder = 0;
	
	/// <summary>
	/// The first Init comes right after Instantiate, before Start runs, and Start then plays the
	/// opening. Only later Init calls play it themselves, so the first use doesn't play it twice.
	/// </summary>
	private bool started = false;
	
	
	#region Monobehaviour
	void Start()
	{
		this.started = true;
		this.PlayOpening();
	}
	
	private void PlayOpening()
	{
		// Fades the backdrop to 0.8 alpha over fadeDuration while the giftbox plays its fanfare,
		// with OnGiftboxOpened as the callback.
		pellaNo.gtTweener.AddTween(this.blackFade, this.fadeDuration, pellaNo.gtTweener.ProgressStyle.Linear, false).TweenAlpha(0.8f);
		
		this.giftItem.OpenGiftbox(this.giftboxItem.Fanfare, this.OnGiftboxOpened);
	}
	#endregion


	#region Properties
	public void Init(GachaDataManager.GiftboxItem giftboxItem, Sprite stickerSprite, GachaManager gachaManager, GiftCollected callback, GiftSelectScreen giftSelectScreen)
	{
		this.giftboxItem = giftboxItem;
		this.gachaManager = gachaManager;
		this.uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		this.GiftCollectedCallback = callback;
		this.giftSelectScreen = giftSelectScreen;
		
		this.giftItem.Init(gachaManager.Data.Giftboxes[giftboxItem.GiftboxId].GiftboxIcon);
		this.giftItem.DisplayGift(giftboxItem, stickerSprite, false);
		
		this.rewardMeterAnim.gameObject.SetActive(false);
		this.textCounterAnim.gameObject.SetActive(false);

		if (giftboxItem.ItemType == GachaDataManager.ItemType.Sticker)
		{
			this.nextItem = gachaManager.GetNextItem(giftboxItem.GiftboxId);
		}

		if (this.nextItem != null)
		{
			this.iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
			
			if (stickerSprite != null)
			{
				this.rewardSticker.sprite = stickerSprite;
				this.rewardSticker.sprite2x = this.rewardSticker.sprite;
			}
			
			this.rewardFill.markerAlpha = true;
			GachaManager.SetGiftboxIcon(this.rewardItem, this.nextItem.ItemId, this.nextItem.ItemIcon, null);
			
			if (stickerSprite != null)
			{
				this.stickerIcon.sprite = stickerSprite;
				this.stickerIcon.sprite2x = this.stickerIcon.sprite;
			}
		}
		
		this.gameObject.SetActive(true);
		BottomHUD bottomHud = this.uiManager.GetUIObjectComponent<BottomHUD>();
		bottomHud.GetComponent<pellaNo.UI.gtCanvas>().IgnoreExclusiveTouch = false;
		
		if (this.started)
		{
			this.PlayOpening();
		}
	}
	#endregion
	
	
	#region Animations
	private void OnGiftboxOpened()
	{
		// The meter needs a next reward, a sticker and a positive quantity. For example, progress
		// 8 toward threshold 10 shows 8 / 10 with a fill of 0.8.
		if (this.nextItem != null && this.giftboxItem.ItemType == GachaDataManager.ItemType.Sticker && this.giftboxItem.Quantity > 0)
		{
			int currentProgression = this.gachaManager.CurrentGiftboxProgress[this.giftboxItem.GiftboxId].Progress;
			this.rewardProgress.text = string.Format("{0} / {1}", currentProgression, this.nextItem.Threshold);
			this.rewardFill.fillAmount = (float)currentProgression / (float)this.nextItem.Threshold;
			this.rewardMeterAnim.gameObject.SetActive(true);
			this.rewardMeterAnim.SetTrigger(introTrigger);
			this.StartCoroutine(this.WaitForAnimationComplete(this.rewardMeterAnim, "ambient", this.OnRewardCompleted));
		}
		else
		{
			// Other items are applied with no callback; Collect finishes the screen instead when
			// the giftbox is complete.
			this.gachaManager.ProgressGift(giftboxItem, 0, null);
			BottomHUD bottomHud = this.uiManager.GetUIObjectComponent<BottomHUD>();
			bottomHud.GetComponent<pellaNo.UI.gtCanvas>().IgnoreExclusiveTouch = true;
			if (!this.gachaManager.IsGiftboxComplete(this.giftboxItem.GiftboxId))
			{
				BottomHUD.BottomHubButtonPressed nextCallback = this.CollectGift;
				BottomHUD.UpdateOkButton(true, "Collect", 0, PriceType.None, 0, null, nextCallback);
			}
			else
			{
				BottomHUD.BottomHubButtonPressed nextCallback = this.GTFO;
				BottomHUD.UpdateOkButton(true, "Collect", 0, PriceType.None, 0, null, nextCallback);
			}
		}
	}
	
	private void OnRewardCompleted()
	{
		// Progress is read before ProgressGift applies this item. With progress 8, quantity 3 and
		// threshold 10, the end is 11 and the remainder is 1, so the bar stops at 10. With
		// quantity 1 the remainder is -1 and the bar runs from 8 to 9.
		int startingProgress = this.gachaManager.CurrentGiftboxProgress[this.giftboxItem.GiftboxId].Progress;
		int endingProgress = startingProgress + this.giftboxItem.Quantity;
		
		this.progressionRemainder = endingProgress - this.nextItem.Threshold;
		
		int stillremainingProgress = endingProgress;
		if (this.progressionRemainder >= 0)
		{
			stillremainingProgress = this.nextItem.Threshold;
		}
		
		this.rewardMeterAnim.SetTrigger(meterIncreaseTrigger);
		
		this.StartCoroutine(this.TweenProgressBar(startingProgress, stillremainingProgress, this.nextItem.Threshold, 5f, this.OnItemWon));
	}
	
	/// <summary>
	/// A non-negative remainder means the threshold was reached, so the collection callback
	/// continues the meter.
	/// </summary>
	private void OnItemWon()
	{
		if (this.progressionRemainder >= 0)
		{
			this.gachaManager.ProgressGift(this.giftboxItem, 0, this.OnItemCollected);
		}
		else
		{
			this.gachaManager.ProgressGift(this.giftboxItem, 0, null);
			this.OnProgressionFinished();
		}
	}
	
	private void OnItemCollected()
	{
		// The meter restarts from the old threshold against the new one. With old threshold 10,
		// remainder 1 and new threshold 20, it tweens from 10 to 11 out of 20.
		int startingProgress = this.nextItem.Threshold;
		
		this.nextItem = this.gachaManager.GetNextItem(this.giftboxItem.GiftboxId);
		
		if (this.nextItem != null)
		{
			this.nextItem = gachaManager.GetNextItem(giftboxItem.GiftboxId);
			this.rewardMeterAnim.SetTrigger(meterIncreaseTrigger);
			
			this.StartCoroutine(this.TweenProgressBar(startingProgress, startingProgress + this.progressionRemainder, this.nextItem.Threshold, 5f, this.OnProgressionFinished));
			
			GachaManager.SetGiftboxIcon(this.rewardItem, this.nextItem.ItemId, this.nextItem.ItemIcon, null);
		}
		else
		{
			this.GTFO();
		}
	}
	
	private void OnProgressionFinished()
	{
		// A counter appears only when five or fewer points remain, once its intro reaches the
		// ambient state.
		int progressionRemaining = this.nextItem.Threshold - this.gachaManager.CurrentGiftboxProgress[this.giftboxItem.GiftboxId].Progress;
		
		if (progressionRemaining <= 5)
		{
			this.progressRemaining.text = progressionRemaining.ToString();
			this.textCounterAnim.gameObject.SetActive(true);
			this.textCounterAnim.SetTrigger(introTrigger);
			this.StartCoroutine(this.WaitForAnimationComplete(this.textCounterAnim, "ambient", this.OnCounterCompleted));
		}
		else
		{
			this.OnCounterCompleted();
		}
	}
	
	private void OnCounterCompleted()
	{
		BottomHUD bottomHud = this.uiManager.GetUIObjectComponent<BottomHUD>();
		bottomHud.GetComponent<pellaNo.UI.gtCanvas>().IgnoreExclusiveTouch = true;
		BottomHUD.BottomHubButtonPressed nextCallback = this.CollectGift;
		BottomHUD.UpdateOkButton(true, "Collect", 0, PriceType.None, 0, null, nextCallback);
	}
	
	private void CollectGift()
	{
		this.gameObject.SetActive(false);
		
		this.GiftCollectedCallback();
	}
	
	/// <summary>
	/// Closes the select screen's canvas, not just this overlay, then resets the bottom button and
	/// destroys this object.
	/// </summary>
	private void GTFO()
	{
		this.giftSelectScreen.GetComponent<pellaNo.UI.gtCanvas>().Close();
		
		BottomHUD.UpdateOkButton(false, "OK", 0, PriceType.None, 0, null, null);
		Destroy(this.gameObject);
	}
	#endregion
	
	
	#region Coroutines
	/// <summary>
	/// Polls layer 0 every frame until the named state is current; if that state is never reached,
	/// the callback never runs.
	/// </summary>
	private IEnumerator WaitForAnimationComplete(Animator animator, string stateName, AnimationComplete animCompleteCallback)
	{
		while (!animator.GetCurrentAnimatorStateInfo(0).IsName(stateName))
		{
			yield return new WaitForEndOfFrame();
		}
		
		animCompleteCallback();
	}
	
	/// <summary>
	/// Advances speed units per second, so going from 8 to 10 at speed 5 takes about 0.4 seconds.
	/// The text is truncated, and the last frame can overshoot end. If start is already at or past
	/// end, the callback runs immediately.
	/// </summary>
	private IEnumerator TweenProgressBar(int start, int end, int nextThreshold, float speed, AnimationComplete animCompleteCallback)
	{
		float current = (float)start;
		float percent = (float)current / (float)nextThreshold;
		this.rewardProgress.text = string.Format("{0} / {1}", (int)current, nextThreshold);
		this.rewardFill.fillAmount = percent;
		while (current < end)
		{
			yield return  new WaitForEndOfFrame();
			current += (Time.deltaTime * speed);
			percent = (float)current / (float)nextThreshold;
			this.rewardProgress.text = string.Format("{0} / {1}", (int)current, nextThreshold);
			this.rewardFill.fillAmount = percent;
		}
		
		animCompleteCallback();
	}
	#endregion
}
