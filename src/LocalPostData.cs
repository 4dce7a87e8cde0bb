/// <summary>
/// A post the player made, kept on the device (SocialNetwork.PlayerPosts).
/// </summary>
public class LocalPostData : SocialPostData
{
}
