using pellaNo.Manager;

/// <summary>
/// A UI screen that is a scene of its own (Customization, Feed, Selfie). Canvas screens can open
/// over it; it is told when one of them closes.
/// </summary>
public abstract class UISceneScreen : gtUIScreen
{
    /// <summary>
    /// Called when a canvas screen opened over this scene screen has closed: this screen is the
    /// current one again.
    /// </summary>
    public virtual void OnUICanvasScreenClosed(string canvasScreenName)
    {
        gtLogger.Log("ui", "{0} closed over {1}", canvasScreenName, ScreenName);
        gtGameManager.Instance.GetGtComponent<gtUIManager>().SetCurrentScreen(this);
    }
}
