/// <summary>
/// A HUD element whose state is kept across scene loads (FollowersHUD, FollowersPopIn).
/// </summary>
public interface IPersistentUI
{
}
