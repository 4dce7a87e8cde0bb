/// <summary>
/// Events that framework objects raise through their gtEventHandler.
/// </summary>
public enum ObjectEventType
{
	/// <summary>Raised while the object is being destroyed.</summary>
	Destroyed
}
