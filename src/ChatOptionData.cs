using System.Collections.Generic;

/// <summary>
/// One reply the player can pick on a chat node: its text, its costs, where it leads and what it
/// sets off. UserData tags options built in code so the chat window can route them ("DelayProjectAccept",
/// "RandomChatAccept", ...); style and time mark project/date offers ("professional", "romantic")
/// and their duration in seconds.
/// </summary>
public class ChatOptionData
{
	public string text = string.Empty;
	public string UserData = string.Empty;
	public string style = string.Empty;
	public uint time;
	public List<ChatCostItem> costs = new List<ChatCostItem>();
	public QuestOutcomeData onSelectOutcome = new QuestOutcomeData();
	public pellaNo.Manager.ChatNodeData targetNode;
	public int targetNodeIndex = -1;
}
