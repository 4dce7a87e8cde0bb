using System;
using UnityEngine;
using pellaNo.UI;

/// <summary>
/// A full-screen UI screen on its own canvas (Contacts, Gacha, GiftSelect, IAP, MostFollowed,
/// Promo, Quest). It opens with its canvas' open animation, closes back to the scene, and tells
/// listeners once it has fully closed (PopupManager shows the popups it held back meanwhile).
/// </summary>
public abstract class UICanvasScreen : gtUIScreen
{
    /// <summary>
    /// The object holding this screen's TweenerAnimationCurve animations, found by id.
    /// </summary>
    [SerializeField] protected GameObject tweenerAnimationCurves = null;

    /// <summary>
    /// Raised once the screen has closed completely.
    /// </summary>
    public event Action OnFullClose = delegate { };

    /// <summary>
    /// Shows the screen on the given canvas, playing the open animation (overrideAnim names
    /// another one).
    /// </summary>
    public virtual void Open(gtCanvas canvas, string overrideAnim = "")
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Called when the open animation has finished; the screen fills its content here.
    /// </summary>
    protected virtual void OnOpenAnimFinished(TweenerAnimationCurve tweener)
    {
    }

    /// <summary>
    /// The back button (and the Android back key) closes the screen.
    /// </summary>
    public virtual void OnBackButton()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Shuts the screen down; with waitForClose the close animation plays to its end first.
    /// </summary>
    protected virtual void Shutdown(bool waitForClose)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Whether the 2x art is used on this device.
    /// </summary>
    protected bool Use2xAssets()
    {
        return gtScreen.Use2xAssets();
    }
}
