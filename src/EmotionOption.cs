/// <summary>
/// A selfie emotion (the player's pose), wrapping the "Emotion" row of the selfie options table.
/// The same rows are also offered as every NPC's Krew VIP emotions.
/// </summary>
public class EmotionOption : ISelfieCustData
{
	private readonly ISelfieCustData baseData;

	public EmotionOption(ISelfieCustData baseData)
	{
		this.baseData = baseData;
	}

	#region ISelfieCustData members

	public SelfieCustDataSource.CustType OptionType
	{
		get { return this.baseData.OptionType; }
	}

	public string Id
	{
		get { return this.baseData.Id; }
	}

	public int LevelRequirement
	{
		get { return this.baseData.LevelRequirement; }
	}

	public int SoftCost
	{
		get { return this.baseData.SoftCost; }
	}

	public int HardCost
	{
		get { return this.baseData.HardCost; }
	}

	public string LockedOnVariable
	{
		get { return this.baseData.LockedOnVariable; }
	}

	public string AdditionalInfo
	{
		get { return this.baseData.AdditionalInfo; }
	}

	public string GetPurchaseIdentifier()
	{
		return this.baseData.GetPurchaseIdentifier();
	}

	public string GetIconIdentifier()
	{
		return this.baseData.GetIconIdentifier();
	}

	#endregion
}
