using System;
using UnityEngine;
using pellaNo.Manager;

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

	public static ChatNodeData CreateDataBreakup(string message, string npcId)
	{
		throw new NotImplementedException();
	}

	public static ChatNodeData CreateDelayProjectData(string projectId, string entityId, uint delayTime)
	{
		throw new NotImplementedException();
	}

	public ChatNodeData GetActiveChatNode()
	{
		throw new NotImplementedException();
	}

	public void AutoOpen()
	{
		throw new NotImplementedException();
	}

	public void Refresh()
	{
		throw new NotImplementedException();
	}

	public void Close()
	{
		throw new NotImplementedException();
	}

	public void ForceClose()
	{
		throw new NotImplementedException();
	}

	public void OnCloseChatOptionsFinished()
	{
		throw new NotImplementedException();
	}
}
