using pellaNo.Objects;

/// <summary>
/// Schedules and removes the device's local notifications, by name.
/// </summary>
public class gtLocalNotification : gtComponent
{
    /// <summary>
    /// Schedules the notification called name to show message after delaySeconds; one already
    /// scheduled under that name is replaced.
    /// </summary>
    public virtual void ScheduleNotification(string name, int delaySeconds, string message)
    {
        ANotification_Wrapper.Instance.ScheduleNotification(name, delaySeconds, message);
    }

    /// <summary>
    /// Removes the scheduled notification called name.
    /// </summary>
    public virtual void RemoveNotification(string name)
    {
        ANotification_Wrapper.Instance.CancelNotification(name);
    }
}
