/// <summary>
/// One cost of a chat option: a cost name the game manager can check and spend ("gems", "cash",
/// "energy", ...) and how much of it.
/// </summary>
public class ChatCostItem
{
	public string costName = string.Empty;
	public int costValue;
}
