/// <summary>
/// An item placed in a selfie that reacts to being tapped (SelfieChat, SelfieKrewVip, SelfieSticker).
/// </summary>
public interface ISelfieClickListener
{
}
