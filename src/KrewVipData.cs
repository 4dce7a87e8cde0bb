/// <summary>
/// Encapsulates the data from data source.
/// </summary>
public class KrewVipData : ISelfieCustData
{
	/// <summary>
	/// Gets the emotions related to this krew vip.
	/// </summary>
	public KrewVipOption[] Emotions { get; private set; }
	
	#region ISelfieCustData members

	private ISelfieCustData baseData;

	/// <summary>
	/// Initializes a new instance of the <see cref="KrewVipData"/> class.
	/// </summary>
	/// <param name="baseData">Base data.</param>
	/// <param name="emotions">Emotions.</param>
	public KrewVipData(ISelfieCustData baseData, KrewVipOption[] emotions)
	{
		// All ISelfieCustData members except the icon identifier pass straight through to this
		// wrapped option, so the purchase identifier stays the base option's Id.
		this.baseData = baseData;
		this.Emotions = emotions;
	}

	public SelfieCustDataSource.CustType OptionType
	{
		get
		{
			return this.baseData.OptionType;
		}
	}

	public string Id
	{
		get
		{
			return this.baseData.Id;
		}
	}

	public int LevelRequirement
	{
		get
		{
			return this.baseData.LevelRequirement;
		}
	}

	public int SoftCost
	{
		get
		{
			return this.baseData.SoftCost;
		}
	}

	public int HardCost
	{
		get
		{
			return this.baseData.HardCost;
		}
	}

	public string LockedOnVariable
	{
		get
		{
			return this.baseData.LockedOnVariable;
		}
	}

	public string AdditionalInfo
	{
		get
		{
			return this.baseData.AdditionalInfo;
		}
	}

	public string GetPurchaseIdentifier()
	{
		return this.baseData.GetPurchaseIdentifier();
	}
	
	public string GetIconIdentifier()
	{
		// Strips everything from the first underscore on, so "abc_def" gives the icon "krew_abc".
		// An underscore at index 0 is kept, since the cut needs at least one character before it.
		string iconIdStr = this.baseData.GetIconIdentifier();
		int underScoreIdx = iconIdStr.IndexOf('_');
		if (underScoreIdx >= 1)
		{
			iconIdStr = iconIdStr.Substring(0, underScoreIdx);
		}
		return string.Format("krew_{0}", iconIdStr);
	}
	#endregion
}
