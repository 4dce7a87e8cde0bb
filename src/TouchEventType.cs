/// <summary>
/// Touch events raised through gtEvent (chat options raise Click with the chosen option's data).
/// </summary>
public enum TouchEventType
{
	Click
}
