using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;

/// <summary>
/// The chat bubble shown over a character in a scene (the "chat_bubble_canvas" prefabs). The
/// character factory that places it fills in where it stands, whom it speaks for and what kind of
/// chat it offers; the quest manager keeps the open ones and opens, refreshes and closes them.
/// </summary>
public class ChatWindow : gtBaseChatWindow
{
	public enum ChatType
	{
		Trigger,
		Quest,
		RandomNpcChat,
		ProjectAudition,
		FanMeetAndGreet,
		ProjectDate,
		ProjectDateActive,
		ProjectDelayed,
		ProjectDelayAccept,
		ProjectDelayDecline,
		Breakup
	}

	/// <summary>
	/// The sticker shown on an option whose emotion matches styleName.
	/// </summary>
	[Serializable]
	public class StyleSprite
	{
		public string styleName;
		public Sprite sprite;
		public Sprite sprite2x;
	}

	public StyleSprite[] styleSprites = new StyleSprite[0];

	/// <summary>
	/// Raised once the window has closed.
	/// </summary>
	public event Action OnWindowClosed = delegate { };

	/// <summary>Location id of the scene the bubble was placed in.</summary>
	public string ChatLocation { get; set; }

	/// <summary>Name of the marker object the bubble hangs from.</summary>
	public string ChatAnchor { get; set; }

	/// <summary>Unique id of the NPC (or entity) the chat belongs to.</summary>
	public string ChatEntity { get; set; }

	/// <summary>Chat data id for NPC encounter chats ("dating_encounter", "intro", ...); "none" once used.</summary>
	public string Type { get; set; }

	public ChatType ChatWindowType { get; set; }

	public CharacterFactory SpeakerFactory { get; set; }

	/// <summary>The project an audition, date or meet-and-greet bubble offers.</summary>
	public ProjectManager.ProjectDefinition AuditionProjDef { get; set; }

	/// <summary>The bubble shown while the chat is closed, tapped to open it.</summary>
	[SerializeField] private GameObject bubble;

	/// <summary>The page of the chat being read, shown while it is open.</summary>
	[SerializeField] private gtUIText chatText;

	/// <summary>Where the options of the last page are shown, one ChatUIOption each.</summary>
	[SerializeField] private Transform optionList;

	[SerializeField] private ChatUIOption optionPrefab;

	readonly List<ChatUIOption> shownOptions = new List<ChatUIOption>();

	/// <summary>Whether the chat node has been looked up since the bubble was set up or refreshed.</summary>
	bool chatLookedUp;

	bool isOpen;

	#region Phone chats

	/// <summary>
	/// The breakup call of the NPC: the message, then charming them (its fee in gems: fame / 10,
	/// rounded up) or breaking up, which CallChat routes by their UserData.
	/// </summary>
	public static ChatNodeData CreateDataBreakup(string message, string npcId)
	{
		ChatNodeData node = new ChatNodeData();
		node.entityName = npcId;
		node.chatTreeName = "breakup";
		node.text.Add(message);

		NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(npcId);
		ChatOptionData charm = new ChatOptionData();
		charm.text = "Don't go! Let me make it up to you.";
		charm.UserData = "DatingCharm";
		ChatCostItem fee = new ChatCostItem();
		fee.costName = "gems";
		fee.costValue = npc != null ? (int)Math.Ceiling(npc.Fame / 10.0) : 0;
		charm.costs.Add(fee);
		node.options.Add(charm);

		ChatOptionData breakUp = new ChatOptionData();
		breakUp.text = "Fine. We're through.";
		breakUp.UserData = "DatingBreakUp";
		node.options.Add(breakUp);
		return node;
	}

	/// <summary>
	/// The call about a delayed project (the chat tree is the project's id): it is ready when
	/// delayTime (the time it is ready, seconds since 1970) has come or is 0; before then skipping
	/// the wait costs a gem for each hour started. Accepting and declining are routed by UserData.
	/// </summary>
	public static ChatNodeData CreateDelayProjectData(string projectId, string entityId, uint delayTime)
	{
		uint now = gtTime.SecondsSince1970(false);
		uint waitLeft = delayTime > now ? delayTime - now : 0u;
		VariableTable variables = GameManager.Instance.GetGtComponent<VariableTable>();

		ChatNodeData node = new ChatNodeData();
		node.entityName = entityId;
		node.chatTreeName = projectId;

		ChatOptionData accept = new ChatOptionData();
		accept.UserData = "DelayProjectAccept";
		ChatOptionData decline = new ChatOptionData();
		decline.UserData = "DelayProjectDecline";
		if (waitLeft > 0)
		{
			node.text.Add(variables.FillInString(string.Format("%project_name% at %project_location% starts in {0}. Want to skip the wait?", gtHelpers.SecondsAsClockString(waitLeft))));
			accept.text = "Skip the wait";
			ChatCostItem toll = new ChatCostItem();
			toll.costName = "gems";
			toll.costValue = (int)((waitLeft + 3599) / 3600);
			accept.costs.Add(toll);
			decline.text = "I'll wait";
		}
		else
		{
			node.text.Add(variables.FillInString("%project_name% at %project_location% is ready for you!"));
			accept.text = "Let's go!";
			decline.text = "Not now";
		}

		node.options.Add(accept);
		node.options.Add(decline);
		return node;
	}

	#endregion

	#region Unity messages

	void Awake()
	{
		canvas = GetComponent<gtCanvas>();
		GameManager.Instance.GetGtComponent<QuestManager>().AddChatWindow(this);
	}

	void Start()
	{
		Refresh();
	}

	new void OnDestroy()
	{
		if (GameManager.Instance != null)
		{
			QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
			if (questManager != null)
			{
				questManager.RemoveChatWindow(this);
				if (questManager.ActiveChat == this)
				{
					questManager.ActiveChat = null;
				}
			}
		}

		base.OnDestroy();
	}

	#endregion

	#region Chat

	/// <summary>
	/// The chat the bubble offers (looked up once its speaker is set up): null when it has none.
	/// </summary>
	public ChatNodeData GetActiveChatNode()
	{
		if (!chatLookedUp)
		{
			chatLookedUp = true;
			ActiveChatNode = FindChatNode();
		}

		return ActiveChatNode;
	}

	/// <summary>
	/// The chat for the bubble's kind: an NPC met at random has the chat tree its encounter names
	/// (Type; "none" once told not to come back); a quest, audition or date bubble the chat its
	/// speaker has in this scene; a date going on, or a phone call, none.
	/// </summary>
	ChatNodeData FindChatNode()
	{
		switch (ChatWindowType)
		{
			case ChatType.RandomNpcChat:
			{
				ChatTreeData tree = string.IsNullOrEmpty(Type) || Type == "none" ? null : gtChatDataManager.Instance.GetChatTree(Type);
				return tree != null && tree.nodes.Count > 0 ? tree.nodes[0] : null;
			}
			case ChatType.Trigger:
			case ChatType.Quest:
			case ChatType.ProjectAudition:
			case ChatType.FanMeetAndGreet:
				return gtChatDataManager.Instance.GetChatNodeForEntity(ChatLocation, ChatEntity, ChatAnchor, 0);
			case ChatType.ProjectDate:
				// Whoever the date is, the date's chat is the scene's.
				return gtChatDataManager.Instance.GetChatNodeForEntity(ChatLocation, string.Empty, ChatAnchor, 0);
			default:
				return null;
		}
	}

	/// <summary>
	/// Looks the chat up again (the quests or variables changed); the bubble shows while there is
	/// one. An open chat is left as it is.
	/// </summary>
	public void Refresh()
	{
		if (isOpen)
		{
			return;
		}

		chatLookedUp = false;
		ChatNodeData chatNode = GetActiveChatNode();
		if (bubble != null)
		{
			bubble.SetActive(chatNode != null);
		}

		if (chatText != null)
		{
			chatText.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The speaker talks at the player as the scene fades in: an audition's or meet-and-greet's
	/// chat opens by itself.
	/// </summary>
	public void AutoOpen()
	{
		if (ChatWindowType == ChatType.ProjectAudition || ChatWindowType == ChatType.FanMeetAndGreet)
		{
			Open();
		}
	}

	/// <summary>
	/// A tap on the bubble: opens the chat, or turns to its next page.
	/// </summary>
	public void OnClicked()
	{
		if (!isOpen)
		{
			Open();
		}
		else if (!CurrentWindow.OnLastPage())
		{
			CurrentWindow.NextPage();
			ShowPage();
		}
	}

	void Open()
	{
		QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
		ChatNodeData chatNode = GetActiveChatNode();
		if (chatNode == null || isOpen || (questManager.ActiveChat != null && questManager.ActiveChat != this))
		{
			return;
		}

		isOpen = true;
		questManager.ActiveChat = this;
		if (bubble != null)
		{
			bubble.SetActive(false);
		}

		if (!string.IsNullOrEmpty(chatNode.startSoundId))
		{
			GameManager.Instance.GetGtComponent<AudioManager>().PlaySoundById(chatNode.startSoundId, false);
		}

		RefreshUI(chatNode);
		ShowPage();
	}

	/// <summary>
	/// Shows the page being read and, on the last page, the options.
	/// </summary>
	void ShowPage()
	{
		ClearOptions();
		if (chatText != null)
		{
			chatText.gameObject.SetActive(true);
			chatText.text = CurrentWindow.GetCurrentPage();
		}

		if (!CurrentWindow.OnLastPage() || optionPrefab == null)
		{
			return;
		}

		foreach (Option option in CurrentWindow.Options)
		{
			ChatUIOption optionObj = Instantiate(optionPrefab);
			optionObj.transform.SetParent(optionList != null ? optionList : transform, false);
			optionObj.gameObject.SetActive(true);
			optionObj.InitOption(option, this, "open");
			shownOptions.Add(optionObj);
		}
	}

	void ClearOptions()
	{
		foreach (ChatUIOption option in shownOptions)
		{
			if (option != null)
			{
				option.Clear();
				Destroy(option.gameObject);
			}
		}

		shownOptions.Clear();
	}

	public override void ChatOptionSelected(gtEvent e)
	{
		if (!isOpen)
		{
			return;
		}

		base.ChatOptionSelected(e);
		// The option's outcome may have closed the chat (a scene change); else the next node shows.
		if (isOpen && ActiveChatNode != null)
		{
			ShowPage();
		}
	}

	public override void LastChatOptionSelected()
	{
		base.LastChatOptionSelected();
		Close();
	}

	public override void CannotAffordOption(ChatOptionData optionData)
	{
		base.CannotAffordOption(optionData);
		foreach (ChatCostItem cost in optionData.costs)
		{
			if (!GameManager.Instance.CheckCost(cost.costName, cost.costValue))
			{
				GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency(cost.costName, cost.costValue);
				break;
			}
		}
	}

	/// <summary>
	/// Closes the chat: the options play their closing animation and go.
	/// </summary>
	public void Close()
	{
		if (!isOpen)
		{
			return;
		}

		foreach (ChatUIOption option in shownOptions)
		{
			if (option != null && option.OptionAnimator != null)
			{
				option.OptionAnimator.Play("close");
			}
		}

		OnCloseChatOptionsFinished();
	}

	/// <summary>
	/// Closes the chat at once (the scene is about to change).
	/// </summary>
	public void ForceClose()
	{
		if (isOpen)
		{
			OnCloseChatOptionsFinished();
		}
	}

	/// <summary>
	/// The options have closed: the chat ends and the bubble shows the speaker's next chat, if any.
	/// </summary>
	public void OnCloseChatOptionsFinished()
	{
		if (!isOpen)
		{
			return;
		}

		isOpen = false;
		ClearOptions();
		ActiveChatNode = null;
		QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
		if (questManager.ActiveChat == this)
		{
			questManager.ActiveChat = null;
		}

		OnWindowClosed();
		questManager.RefreshAllChatWindows();
	}

	#endregion
}
