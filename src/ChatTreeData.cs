using System.Collections.Generic;

/// <summary>
/// One chat file: its nodes in file order. The first node is where the chat (or quest) starts.
/// </summary>
public class ChatTreeData
{
	public List<pellaNo.Manager.ChatNodeData> nodes = new List<pellaNo.Manager.ChatNodeData>();
}
