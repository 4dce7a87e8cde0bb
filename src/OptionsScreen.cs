/// <summary>
/// The options menu that the top bar's menu button opens and closes (TopHUD.ToggleOptions): a
/// canvas screen closed with the bottom bar's Done button or the back key.
/// </summary>
public class OptionsScreen : UICanvasScreen
{
    public override string ScreenName
    {
        get { return "Options"; }
    }

    protected override void HandleUIOpenEvent(object data)
    {
        BottomHUD.UpdateOkButton(true, "Done", 0, 0, 0, null, OnBackButton);
    }

    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        BottomHUD.UpdateOkButton(false);
        Shutdown(false);
    }

    public override void AndroidClose()
    {
        OnBackButton();
    }

    public override void OnBackButton()
    {
        BottomHUD.UpdateOkButton(false);
        base.OnBackButton();
    }
}
