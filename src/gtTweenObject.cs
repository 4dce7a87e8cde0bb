/// <summary>
/// A running tween of gtTweener.
/// </summary>
public class gtTweenObject
{
    /// <summary>
    /// Called when a tween finishes. A method taking a gtEvent fits as well.
    /// </summary>
    public delegate void TweenCallbackFunction(gtTweenEvent tweenEvent);
}
