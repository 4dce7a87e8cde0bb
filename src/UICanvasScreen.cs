using System;
using System.Collections;
using UnityEngine;
using pellaNo.Manager;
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

    private gtCanvas screenCanvas;
    private bool closing;
    private bool waitForClose;
    private bool canvasClosed;
    private bool shutDownStarted;
    private bool shutDown;
    private bool fullyClosed;

    /// <summary>
    /// Shows the screen on the given canvas, playing the open animation (overrideAnim names
    /// another one).
    /// </summary>
    public virtual void Open(gtCanvas canvas, string overrideAnim = "")
    {
        screenCanvas = canvas;
        screenCanvas.OnStartClose += OnCanvasStartClose;
        if (!screenCanvas.gameObject.activeSelf)
        {
            screenCanvas.Open();
        }

        TweenerAnimationCurve openAnim = FindAnimation(overrideAnim, "open");
        if (openAnim != null)
        {
            openAnim.onFinished = OnOpenAnimFinished;
            openAnim.Play();
        }
        else
        {
            // Without an animation the screen is filled once it has started, as after one.
            StartCoroutine(FinishOpenNextFrame());
        }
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
        Shutdown(false);
    }

    /// <summary>
    /// Shuts the screen down; with waitForClose the close animation plays to its end first.
    /// </summary>
    protected virtual void Shutdown(bool waitForClose)
    {
        if (closing)
        {
            return;
        }

        closing = true;
        this.waitForClose = waitForClose;
        CloseCanvas();
        if (!waitForClose)
        {
            Shutdown();
        }
    }

    /// <summary>
    /// Leaves the UI manager's current screen and the back-key stack, and closes the canvas if
    /// that has not begun yet.
    /// </summary>
    protected override void Shutdown()
    {
        if (shutDownStarted)
        {
            return;
        }

        shutDownStarted = true;
        if (!closing)
        {
            closing = true;
            CloseCanvas();
        }

        base.Shutdown();
        shutDown = true;
        FinishFullClose();
    }

    /// <summary>
    /// Whether the 2x art is used on this device.
    /// </summary>
    protected bool Use2xAssets()
    {
        return gtScreen.Use2xAssets();
    }

    private IEnumerator FinishOpenNextFrame()
    {
        yield return null;
        OnOpenAnimFinished(null);
    }

    private TweenerAnimationCurve FindAnimation(string id, string fallbackId)
    {
        TweenerAnimationCurve anim = string.IsNullOrEmpty(id) ? null : TweenerAnimationCurve.FindTweenerAnimationCurveById(id, tweenerAnimationCurves);
        return anim ?? TweenerAnimationCurve.FindTweenerAnimationCurveById(fallbackId, tweenerAnimationCurves);
    }

    private void CloseCanvas()
    {
        if (screenCanvas != null && screenCanvas.gameObject.activeSelf)
        {
            screenCanvas.Close();
        }
        else
        {
            OnCanvasClosed();
        }
    }

    /// <summary>
    /// The canvas' close: the close animation plays, then the canvas is told it is done.
    /// </summary>
    private void OnCanvasStartClose(gtCanvas.OnFinishCloseCallback finished)
    {
        TweenerAnimationCurve closeAnim = FindAnimation(null, "close");
        if (closeAnim != null)
        {
            closeAnim.onFinished = tweener => { finished(true); OnCanvasClosed(); };
            closeAnim.Play();
        }
        else
        {
            finished(true);
            OnCanvasClosed();
        }
    }

    private void OnCanvasClosed()
    {
        if (canvasClosed)
        {
            return;
        }

        canvasClosed = true;
        // A canvas that another closes for good (GiftboxOpenUI closes GiftSelect's) ends its screen.
        if (waitForClose || !closing && !screenCanvas.ClosingForAWhile)
        {
            closing = true;
            Shutdown();
        }

        FinishFullClose();
    }

    private void FinishFullClose()
    {
        if (!canvasClosed || !shutDown || fullyClosed)
        {
            return;
        }

        fullyClosed = true;
        Destroy(gameObject);
        // Listeners hear the full close once the player is back from the screens: closing into
        // another screen (Promos into Gacha) leaves it to that screen's own full close.
        if (gtGameManager.Instance.GetGtComponent<gtUIManager>().CurrentUIScreen == null)
        {
            OnFullClose();
        }
    }
}
