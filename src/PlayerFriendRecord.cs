/// <summary>
/// The player's own public record, in the same form as a friend's (Player.FriendRecord).
/// </summary>
public class PlayerFriendRecord : Friend
{
}
