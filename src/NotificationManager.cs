/// <summary>
/// The game's notification component: the local notifications of gtLocalNotification, plus the
/// push token this device was given.
/// </summary>
public class NotificationManager : gtLocalNotification
{
	/// <summary>The device's push token; null while none has been given.</summary>
	public string PushToken { get; private set; }
}
