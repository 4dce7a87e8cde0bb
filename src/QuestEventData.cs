using System.Collections.Generic;

/// <summary>
/// A game or outcome event: its type (e.g. "load_scene", "start_project") and its parameters as
/// text. Raised by gtGameManager.HandledGameEvent and by quest and chat outcomes, handled by
/// QuestManager.
/// </summary>
public class QuestEventData
{
	public string eventType;
	public List<string> eventParams = new List<string>();
}
