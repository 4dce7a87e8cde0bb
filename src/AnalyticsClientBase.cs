using System.Collections.Generic;

/// <summary>
/// Base for an analytics client that the game reports events and revenue to. Both calls do
/// nothing here; a client overrides the ones its service supports.
/// </summary>
public abstract class AnalyticsClientBase
{
	public virtual void LogEvent(string eventName, string st1, string st2, string st3, int level, int v, Dictionary<string, object> additionalParams)
	{
	}

	/// <summary>
	/// Revenue in cents.
	/// </summary>
	protected virtual void TrackRevenue(int val)
	{
	}
}
