/// <summary>
/// Option for Krew Vip. Contains both Emotion and Emoticon data.
/// Impements the ISelfieCustData interface
/// </summary>
public class KrewVipOption : ISelfieCustData
{
	/// <summary>
	/// Gets the emotion name.
	/// </summary>
	public string Emotion { get; private set; }

	/// <summary>
	/// Gets the emoticon.
	/// </summary>
	public string Emoticon { get; private set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="KrewVipOption"/> class.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="emotion">Emotion.</param>
	/// <param name="emoticon">Emoticon.</param>
	/// <param name="levelReq">Level req.</param>
	/// <param name="softCost">Soft cost.</param>
	/// <param name="hardCost">Hard cost.</param>
	/// <param name="lockedOnVariable">Locked on variable.</param>
	/// <param name="additionalInfo">Additional info.</param>
	public KrewVipOption(string id, string emotion, string emoticon,
		int levelReq, int softCost, int hardCost, string lockedOnVariable, string additionalInfo)
	{
		// The Id is shared by every emotion of one krew member, which is why the purchase
		// identifier also carries the emotion name.
		this.Id = id;
		this.Emotion = emotion;
		this.Emoticon = emoticon;
		this.LevelRequirement = levelReq;
		this.SoftCost = softCost;
		this.HardCost = hardCost;
		this.LockedOnVariable = lockedOnVariable;
		this.AdditionalInfo = additionalInfo;
	}

	#region ISelfieCustData members

	/// <summary>
	/// Identifies this option as a Krew Vip.
	/// </summary>
	public SelfieCustDataSource.CustType OptionType
	{
		get
		{
			// Always reports KrewVIP, even for the NPC emotion options built from plain Emotion
			// rows.
			return SelfieCustDataSource.CustType.KrewVIP;
		}
	}
	
	/// <summary>
	/// Gets the identifier.
	/// </summary>
	public string Id { get; private set; }

	/// <summary>
	/// Gets the level requirement.
	/// </summary>
	public int LevelRequirement { get; private set; }

	/// <summary>
	/// Gets the identifier for the icon.
	/// </summary>
	/// <value>The get icon identifier.</value>
	public string GetIconIdentifier()
	{
		// The icon is keyed on the emoticon, not the emotion, so two options with one emoticon
		// share an icon while still being bought separately.
		return string.Format("emoticon_{0}", this.Emoticon);
	}

	/// <summary>
	/// Gets the soft cost.
	/// </summary>
	/// <value>The soft cost.</value>
	public int SoftCost { get; private set; }

	/// <summary>
	/// Gets the hard cost.
	/// </summary>
	/// <value>The hard cost.</value>
	public int HardCost { get; private set; }

	/// <summary>
	/// If this is a streaming variable, specifies the variable that this is locked on.
	/// </summary>
	/// <value>The locked on variable.</value>
	public string LockedOnVariable { get; private set; }

	/// <summary>
	/// Miscellaneous additional info.
	/// </summary>
	/// <value>Additional info.</value>
	public string AdditionalInfo { get; private set; }

	/// <summary>
	/// Gets the purchase identifier.
	/// </summary>
	/// <value>The get purchase identifier.</value>
	public string GetPurchaseIdentifier()
	{
		// "Id_Emotion" makes each emotion of the same krew member a separate purchase; for example
		// Id "abc" and emotion "happy" give "abc_happy".
		return string.Format("{0}_{1}", this.Id, this.Emotion);
	}

	#endregion
}
