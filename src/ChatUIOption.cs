/*
 * Drives one selectable chat option. InitOption fills its text, cost badges, style timer, backing
 * colour and sticker from an option record and hides its button; Update then starts the requested
 * animation and shows the button once the animator is in the "open" state. A press outside the
 * close animations sends a click event with the option's callback data to its callback, and
 * OnCloseFinished tells the owning ChatWindow once the "close" state is reached.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using pellaNo;
using pellaNo.UI;
using pellaNo.GameSystems;
using pellaNo.Manager;

public class ChatUIOption : MonoBehaviour
{
	public gtButton OptionButton;
	public gtUIText OptionText;
	public gtImage stickerIcon;

	[Serializable]
	public class CostItemUI
	{
		public GameObject costBacking;
		public gtUIText costText;
	}
	
	public CostItemUI cashBacking;
	public CostItemUI starsBacking;
	public CostItemUI energyBacking;
	
	public gtImage optionBacking;
	public Color projectColour;
	public Color dateColour;
	
	public GameObject projectTime;
	public gtUIText projectTimeText;

	ChatWindow chatWindow;

	Animator optionAnimator;
	public Animator OptionAnimator
	{
		get { return optionAnimator; }
	}

	/// <summary>
	/// Keeps the 2x text enlargement in OnOpenFinished to a single run, since Update calls it every
	/// frame while open.
	/// </summary>
	bool setSize2x = false;

	string playAnim = string.Empty;

	// Only contains options found on the watch
	gtBaseChatWindow.Option optionInfo;

	/// <summary>
	/// Maps cost names to UI slots; "gems" uses the stars slot.
	/// </summary>
	Dictionary<string, CostItemUI> backingMap = new Dictionary<string, CostItemUI>(3);

	Color defaultBackingColour;

	public void Awake()
	{
		optionAnimator = gameObject.GetComponent<Animator>();
		defaultBackingColour = optionBacking.color;
		backingMap["gems"] = starsBacking;
		backingMap["cash"] = cashBacking;
		backingMap["energy"] = energyBacking;
		
		OptionButton.onClick.AddListener(HandleButtonPressed);
	}
	
	public void Update()
	{
		if(!string.IsNullOrEmpty(playAnim))
		{
			// Play is repeated each frame until the animator reports the state, then the request
			// is cleared.
			if(!optionAnimator.GetCurrentAnimatorStateInfo(0).IsName(playAnim))
			{
				OptionAnimator.Play(playAnim);
			}
			else
			{
				playAnim = string.Empty;
			}
		}

		if(optionAnimator.GetCurrentAnimatorStateInfo(0).IsName("open"))
		{
			OptionButton.gameObject.SetActive(true);
			OnOpenFinished();
		}
	}

	public void InitOption(gtBaseChatWindow.Option optionInfo, ChatWindow chatWindow, string playAnim = "")
	{
		this.optionInfo = optionInfo;		

		this.chatWindow = chatWindow;

		OptionText.SetText(optionInfo.Text);

		foreach(KeyValuePair<string, CostItemUI> kvp in backingMap)
		{
			kvp.Value.costBacking.SetActive(false);
		}
		
		// CallbackData must be a ChatOptionData and every cost name a key of backingMap, as the
		// indexer throws otherwise; two costs with one name share a slot and the later value
		// shows.
		ChatOptionData data = (ChatOptionData)optionInfo.CallbackData;
		List<ChatCostItem> costs = data.costs;
		for(int i = 0; i < costs.Count; i++)
		{
			CostItemUI ui = backingMap[costs[i].costName];
			ui.costBacking.SetActive(true);
			ui.costText.text = costs[i].costValue.ToString();
		}
		
		if(costs.Count > backingMap.Count)
		{
			gtLogger.LogWarning("chat", "More chat option costs defined than space available in the UI.");
		}
		
		projectTime.gameObject.SetActive(false);
		optionBacking.color = defaultBackingColour;
		// A non-empty style shows data.time as a clock; "professional" and "romantic" tint the
		// backing, other styles keep the default colour set just above.
		if(!string.IsNullOrEmpty(data.style))
		{
			projectTime.gameObject.SetActive(true);
			projectTimeText.text = gtHelpers.SecondsAsClockString(data.time);
			if(data.style == "professional")
			{
				optionBacking.color = projectColour;
			}
			else if(data.style == "romantic")
			{
				optionBacking.color = dateColour;
			}
		}
		
		SetStickerIcon(optionInfo, chatWindow);

		this.playAnim = playAnim;
		OptionButton.gameObject.SetActive(false);
	}

	public void Clear()
	{
		optionInfo = null;
	}

	public void OnCloseFinished()
	{
		if(OptionAnimator != null)
		{
			if(OptionAnimator.GetCurrentAnimatorStateInfo(0).IsName("close"))
			{
				chatWindow.OnCloseChatOptionsFinished();
			}
		}
	}

	public void OnOpenFinished()
	{
		// Each edge of the text rect moves out by the parent's size over the factor: a 200 by 50
		// parent with factor 2 shifts offsets by 100 and 25, making the text 200 wider and 50
		// taller.
		if(!setSize2x && gtScreen.Use2xAssets() && OptionText.canvas && OptionText.canvas.renderMode == RenderMode.WorldSpace)
		{
			float factor = gtScreen.ScreenScaleFactor(false, true, true);
		
			RectTransform rectTransform = OptionText.GetComponent<RectTransform>();
            rectTransform.offsetMax += new Vector2(rectTransform.transform.parent.GetComponent<RectTransform>().rect.width / factor, rectTransform.transform.parent.GetComponent<RectTransform>().rect.height / factor);
            rectTransform.offsetMin -= new Vector2(rectTransform.transform.parent.GetComponent<RectTransform>().rect.width / factor, rectTransform.transform.parent.GetComponent<RectTransform>().rect.height / factor);

			setSize2x = true;
		}
	}
	
	void SetStickerIcon(gtBaseChatWindow.Option optionInfo, ChatWindow chatWindow)
	{
		if(stickerIcon != null)
		{
			stickerIcon.gameObject.SetActive(false);
		}
		
		if(stickerIcon == null || optionInfo == null || string.IsNullOrEmpty(optionInfo.emotion))
		{
			return;
		}
		
		// Only the first style named like the emotion is used; with no match the icon stays
		// hidden.
		for(int i = 0; i < chatWindow.styleSprites.Length; i++)
		{
			if(chatWindow.styleSprites[i].styleName == optionInfo.emotion)
			{
				if(gtScreen.Use2xAssets() && chatWindow.styleSprites[i].sprite2x)
				{
					stickerIcon.sprite = chatWindow.styleSprites[i].sprite2x;
                    stickerIcon.sprite2x = chatWindow.styleSprites[i].sprite2x;
				}
				else if(chatWindow.styleSprites[i].sprite)
				{
					stickerIcon.sprite = chatWindow.styleSprites[i].sprite;
				}
				
				if(stickerIcon.sprite)
				{
					stickerIcon.SetNativeSize();
					stickerIcon.gameObject.SetActive(true);
				}
				
				return;
			}
		}
	}
	
	void HandleButtonPressed()
	{
		AnimatorStateInfo currentState = optionAnimator.GetCurrentAnimatorStateInfo(0);
		// Presses during either close animation are dropped, so a closing option fires no
		// callback.
		if(currentState.IsName("close_bounce") || currentState.IsName("close"))
		{
			return;
		}
		
		if(optionInfo != null && optionInfo.Callback != null)
		{
			gtEvent evt = new gtEvent(TouchEventType.Click, optionInfo.CallbackData);
			optionInfo.Callback.Invoke(evt);
		}
	}
}
