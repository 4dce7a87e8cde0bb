namespace Zenmetor
{
	/// <summary>
	/// Types of the platform plugin wrappers that the game refers to by name.
	/// </summary>
	public class Plugins
	{
		public class ASocial
		{
			public class Facebook
			{
				/// <summary>
				/// The parts of a Facebook app request (invite) the game fills in.
				/// </summary>
				public enum AppRequestType
				{
					Message,
					Title
				}
			}
		}
	}
}
