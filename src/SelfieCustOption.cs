/// <summary>
/// Selfie custom option, for store items in mode "Selfie"
/// </summary>
public class SelfieCustOption : ISelfieCustData
{
	/// <summary>
	/// Holds one plain table row. The purchase and icon identifiers are both the Id.
	/// </summary>
	public SelfieCustOption(
		SelfieCustDataSource.CustType optionType, 
		string id,
		int levelReq, 
		int softCost, 
		int hardCost,
		string lockedOnVariable,
		string additionalInfo)
	{
		this.OptionType = optionType;
		this.Id = id;
		this.LevelRequirement = levelReq;
		this.SoftCost = softCost;
		this.HardCost = hardCost;
		this.LockedOnVariable = lockedOnVariable;
		this.AdditionalInfo = additionalInfo;
	}
	
	public SelfieCustDataSource.CustType OptionType { get; private set; }

	public string Id { get; private set; }

	public int LevelRequirement { get; private set; }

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
	/// Gets the item identifier.
	/// </summary>
	/// <returns>The item identifier.</returns>
	public string GetPurchaseIdentifier()
	{
		// Plain options are bought under their raw Id, so two options with the same Id share one
		// purchase.
		return this.Id;
	}

	/// <summary>
	/// Gets the get icon identifier.
	/// </summary>
	/// <returns>The get icon identifier.</returns>
	public string GetIconIdentifier()
	{
		// The icon asset name is the Id itself, so renaming an Id in the table also needs the
		// matching icon renamed.
		return this.Id;
	}
	
	/// <summary>
	/// Returns a <see cref="System.String"/> that represents the current <see cref="SelfieCustOption"/>.
	/// </summary>
	/// <returns>A <see cref="System.String"/> that represents the current <see cref="SelfieCustOption"/>.</returns>
	public override string ToString()
	{
		return string.Format("[SelfieCustOption: OptionType={0}, Id={1}, LevelRequirement={2}, SoftCost={3}, HardCost={4}, LockedOnVariable={5}]", OptionType, Id, LevelRequirement, SoftCost, HardCost, LockedOnVariable);
	}

}
