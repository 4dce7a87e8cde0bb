using UnityEngine;
using pellaNo.Manager;

/// <summary>
/// Picks the art scale for the screen. 1x art is drawn for a screen 640 pixels high and 2x art
/// for one 1280 high. A screen between the two uses the game manager's inBetweenScaleFix: 2x art
/// drawn smaller (ScaleDown2x) or 1x art drawn larger (ScaleUp1x); a screen lower than 640 is
/// below 1x and shrinks 1x art. A screen whose height is not known counts as exactly 1x.
/// </summary>
public static class gtScreen
{
    /// <summary>
    /// What a screen between the 1x and the 2x height uses.
    /// </summary>
    public enum ScaleFixTypes
    {
        ScaleDown2x,
        ScaleUp1x
    }

    /// <summary>
    /// The art scale of the screen; the value is the scale (below 1x counts as 0).
    /// </summary>
    public enum ScreenScales
    {
        BelowOneX = 0,
        OneX = 1,
        TwoX = 2
    }

    const float referenceHeight1x = 640f;

    #region Scale

    /// <summary>
    /// The art scale for this screen.
    /// </summary>
    public static ScreenScales GetScreenScale()
    {
        float height = Screen.height;
        if (height <= 0f || height == referenceHeight1x)
        {
            return ScreenScales.OneX;
        }

        if (height < referenceHeight1x)
        {
            return ScreenScales.BelowOneX;
        }

        if (height >= referenceHeight1x * 2f)
        {
            return ScreenScales.TwoX;
        }

        ScaleFixTypes fix = gtGameManager.Instance != null ? gtGameManager.Instance.inBetweenScaleFix : ScaleFixTypes.ScaleDown2x;
        return fix == ScaleFixTypes.ScaleDown2x ? ScreenScales.TwoX : ScreenScales.OneX;
    }

    /// <summary>
    /// True when the 2x sprites are to be shown.
    /// </summary>
    public static bool Use2xAssets()
    {
        return GetScreenScale() == ScreenScales.TwoX;
    }

    /// <summary>
    /// The screen's height against the 1x height (0.75 for a 480-high screen, 2 for 1280). The
    /// result is at least 1 unless allowBelowOne, at most 2 unless allowAboveTwo.
    /// </summary>
    public static float GetVirtualScreenScaleFactor(bool allowBelowOne, bool allowAboveTwo)
    {
        float height = Screen.height;
        float factor = height > 0f ? height / referenceHeight1x : 1f;
        if (!allowBelowOne && factor < 1f)
        {
            factor = 1f;
        }

        if (!allowAboveTwo && factor > 2f)
        {
            factor = 2f;
        }

        return factor;
    }

    /// <summary>
    /// How many screen pixels one unit of 1x art takes. With fromScreenHeight, the screen's own
    /// factor (GetVirtualScreenScaleFactor); otherwise the art's: 2 when the 2x sprites are shown,
    /// else 1.
    /// </summary>
    public static float ScreenScaleFactor(bool fromScreenHeight, bool allowBelowOne = false, bool allowAboveTwo = false)
    {
        if (fromScreenHeight)
        {
            return GetVirtualScreenScaleFactor(allowBelowOne, allowAboveTwo);
        }

        return Use2xAssets() ? 2f : 1f;
    }

    #endregion
}
