/// <summary>
/// Device integrity checks reported to analytics and support.
/// </summary>
public static class Integrity
{
	/// <summary>
	/// Whether the device is jailbroken or rooted. The game runs here as a plain desktop process,
	/// which has no such state, so the answer is false.
	/// </summary>
	public static bool IsJailbroken()
	{
		return false;
	}
}
