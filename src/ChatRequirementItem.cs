using System.Collections.Generic;

/// <summary>
/// A condition for a chat node to be offered: the variable it reads and the allowed value range
/// (ranges[0] is the lowest value that passes).
/// </summary>
public class ChatRequirementItem
{
	public string requirementName = string.Empty;
	public List<int> ranges = new List<int>();
}
