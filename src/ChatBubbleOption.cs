using System.Collections.Generic;

/// <summary>
/// A selfie chat bubble: one "Chat" row of the selfie options table gives one option per pointer
/// direction. All of them share the row's id, so they share its sprites, its icon and a single
/// purchase.
/// </summary>
public class ChatBubbleOption : ISelfieCustData
{
	/// <summary>
	/// Where the bubble's pointer sits. The values index SelfieChat's pointer list, so that list
	/// is in this order.
	/// </summary>
	public enum PointerDirection
	{
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		BottomLeft,
		Left,
		TopLeft
	}

	private readonly ISelfieCustData baseData;

	private ChatBubbleOption(ISelfieCustData baseData, PointerDirection pointerDir)
	{
		this.baseData = baseData;
		this.PointerDir = pointerDir;
	}

	/// <summary>
	/// One option for each pointer direction, in PointerDirection order.
	/// </summary>
	public static IEnumerable<ISelfieCustData> GenerateChatBubbleOptions(ISelfieCustData baseData)
	{
		List<ISelfieCustData> options = new List<ISelfieCustData>();
		foreach (PointerDirection direction in System.Enum.GetValues(typeof(PointerDirection)))
		{
			options.Add(new ChatBubbleOption(baseData, direction));
		}
		return options;
	}

	public PointerDirection PointerDir { get; private set; }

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
