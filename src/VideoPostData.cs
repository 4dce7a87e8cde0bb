/*
 * Holds a video post's settings, set once through the constructor and read-only afterwards;
 * SocialPostData keeps a reference and serializes only VideoId.
 */
using pellaNo.Manager;

public class VideoPostData
{
	/// <summary>
	/// Each argument is stored in the property of the same name.
	/// </summary>
	public VideoPostData(string VideoId, bool Skippable, string Trigger, int PostLife, bool ForceTop, string NpcId, string BodyText, string NotificationText, bool CheckPlatform)
    {
        this.VideoId = VideoId;
        this.Skippable = Skippable;
        this.Trigger = Trigger;
        this.PostLife = PostLife;
        this.ForceTop = ForceTop;
        this.NpcId = NpcId;
        this.BodyText = BodyText;
        this.NotificationText = NotificationText;
        this.CheckPlatform = CheckPlatform;
	}

	public string VideoId { get; private set;}

	public bool Skippable { get; private set; }

	public string Trigger { get; private set; }

	public int PostLife { get; private set; }

	public bool ForceTop { get; private set; }

	public string NpcId { get; private set; }

	public string BodyText { get; private set; }

	public string NotificationText { get; private set; }

	public bool CheckPlatform { get; private set; }
}
