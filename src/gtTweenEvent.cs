using System;
using pellaNo;

/// <summary>
/// The event a tween hands to its callback when it finishes: UserData is the data given with
/// WithCallback, Target the tweened object.
/// </summary>
public class gtTweenEvent : gtEvent
{
    public gtTweenEvent(Enum eventType, object userData) : base(eventType, userData)
    {
    }
}
