/// <summary>
/// One reward of a project role or date: its name ("cash", "xp", "gems", "fame", "promoEvent",
/// "giftbox_&lt;id&gt;"...), the range it is drawn from and, for giftboxes, the chance of each roll.
/// </summary>
public class ProjectReward
{
	public string Name { get; set; }
	public double Min { get; set; }
	public double Max { get; set; }
	public double Chance { get; set; }
}
