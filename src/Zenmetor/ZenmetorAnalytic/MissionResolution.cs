namespace Zenmetor.ZenmetorAnalytic
{
	/// <summary>
	/// How a logged mission (quest) ended, or that it started.
	/// </summary>
	public enum MissionResolution
	{
		MISSION_STARTED,
		MISSION_COMPLETED,
		MISSION_FAILED
	}
}
