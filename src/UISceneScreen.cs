using System;

/// <summary>
/// A UI screen that is a scene of its own (Customization, Feed, Selfie). Canvas screens can open
/// over it; it is told when one of them closes.
/// </summary>
public abstract class UISceneScreen : gtUIScreen
{
    /// <summary>
    /// Called when a canvas screen opened over this scene screen has closed.
    /// </summary>
    public virtual void OnUICanvasScreenClosed(string canvasScreenName)
    {
        throw new NotImplementedException();
    }
}
