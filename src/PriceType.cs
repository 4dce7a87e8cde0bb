/// <summary>
/// Price values handed to the bottom HUD's OK button (BottomHUD.UpdateOkButton).
/// </summary>
public static class PriceType
{
	/// <summary>No price: the button shows no old price.</summary>
	public const int None = 0;
}
