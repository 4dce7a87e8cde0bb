/// <summary>
/// A follower club: the follower count that reaches it, its name, popup and share texts, and the one-off
/// reward given when the player joins it (if ShouldReward).
/// </summary>
public class Club
{
	public string ClubName { get; set; }

	/// <summary>Followers needed to be in this club.</summary>
	public double Followers { get; set; }

	public string PopupBodyText { get; set; }

	/// <summary>Text the player can share about reaching this club.</summary>
	public string SocialBodyText { get; set; }

	public bool ShouldReward { get; set; }

	public int CashReward { get; set; }

	public int GemsReward { get; set; }

	public int EnergyReward { get; set; }
}
