namespace pellaNo
{
	/// <summary>
	/// The framework logger under its namespaced name (pellaNo.Logger); the same static logging
	/// calls as gtLogger.
	/// </summary>
	public class Logger : gtLogger
	{
	}
}
