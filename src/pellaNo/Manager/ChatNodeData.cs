using System.Collections.Generic;

namespace pellaNo.Manager
{
	/// <summary>
	/// One step of a chat: who speaks (entityName), the lines shown (text, list keys or plain
	/// text), the replies the player can pick, the sound played when it opens, the chat tree it
	/// belongs to, and where and when it can start (the location, the scene marker the speaker
	/// stands on when any, and the variable requirements of a tree's first node).
	/// </summary>
	public class ChatNodeData
	{
		public string chatTreeName = string.Empty;

		public string entityName = string.Empty;

		public string startSoundId = string.Empty;

		public List<string> text = new List<string>();

		public List<ChatOptionData> options = new List<ChatOptionData>();

		public string locationName = string.Empty;

		public string markerName = string.Empty;

		public List<ChatRequirementItem> requirements = new List<ChatRequirementItem>();
	}
}
