/// <summary>
/// One reward of a project role or date: its name ("cash", "xp", "gems", "fame", "promoEvent",
/// "giftbox_&lt;id&gt;"...), the range it is drawn from and, for giftboxes, the chance of each roll.
/// </summary>
[System.Serializable]
public class ProjectReward
{
	public string Name;
	public double Min;
	public double Max;
	public double Chance;
}
