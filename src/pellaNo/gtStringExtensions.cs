/// <summary>
/// Extension methods on string used across the game.
/// </summary>
public static class gtStringExtensions
{
	/// <summary>
	/// The framework hash of the string, the same value gtHelpers.Hash gives (quest triggers and
	/// list ids are looked up by it).
	/// </summary>
	public static int Hash(this string str)
	{
		return gtHelpers.Hash(str);
	}
}
