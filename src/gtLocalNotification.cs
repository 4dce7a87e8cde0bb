using System;
using pellaNo.Objects;

/// <summary>
/// Schedules and removes the device's local notifications, by name.
/// </summary>
public class gtLocalNotification : gtComponent
{
    /// <summary>
    /// Schedules the notification called name to show message after delaySeconds.
    /// </summary>
    public virtual void ScheduleNotification(string name, int delaySeconds, string message)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Removes the scheduled notification called name.
    /// </summary>
    public virtual void RemoveNotification(string name)
    {
        throw new NotImplementedException();
    }
}
