using UnityEngine;
using System.Collections;
using pellaNo.UI;

/// <summary>
/// Defines the base behavior for a gameObject that represents a user interface
/// popup window. Includes standard behavior like open and close.
/// </summary>
public class Popup : MonoBehaviour
{
    public delegate void CloseAnimFinishedCallback();
    public event CloseAnimFinishedCallback OnCloseAnimFinished = delegate { };
    public event CloseAnimFinishedCallback OnOpenAnimFinished = delegate { };

    [SerializeField] private Animator animator;
    [SerializeField] private gtCanvas canvas;

    private pellaNo.UI.gtCanvas.OnFinishCloseCallback FinishedClose;

    /// <summary>
    /// Static, so it reflects the most recent popup to open or finish closing, shared across all
    /// popups.
    /// </summary>
    private static bool popupIsActive = false;
    public static bool PopupIsActive
    {
        get { return popupIsActive; }
    }

    private bool skipCloseChats = false;
    public bool SkipCloseChats
    {
        set
        {
            skipCloseChats = value;
        }
    }

    /// <summary>
    /// Called by Android when the Back button is pressed on the Popup. Subclasses need to implement their
    /// own version of this if they can have an interruptive box pop up (e.g. exiting game) where they'll
    /// want to close that box rather than this Popup. In that case they should call back OnCloseButton
    /// here on the base to close these settings, too (after the box is canceled.)
    /// </summary>
    public virtual void OnCloseButton()
    {
        // Closing waits for any running open animation to finish before telling the canvas to
        // close, so a close pressed mid-open does not cut the open animation.
        if (waitOpenAnimCompleteCoroutine != null)
        {
            StopCoroutine(waitOpenAnimCompleteCoroutine);
        }
        waitOpenAnimCompleteCoroutine = StartCoroutine(WaitForOpenAnimationComplete(true));
    }

    /// <summary>
    /// Move the options popup out from the bottom of the screen
    /// to the top of the screen and fade in.
    /// </summary>
    protected virtual void Open()
    {
        // Set SkipCloseChats before the canvas opens if chat windows must stay up.
        if (!skipCloseChats)
        {
            GameManager.Instance.GetGtComponent<QuestManager>().CloseAllChatWindows();
        }
        //make sure the options are hidden
        OptionsHandler options = GameManager.Instance.GetGtComponent<UIManager>().GetUIObjectComponent<OptionsHandler>();
        if(options)
        {
            options.CloseOptions();
        }
        animator.SetTrigger("open");
        popupIsActive = true;
        if (waitOpenAnimCompleteCoroutine != null)
        {
            StopCoroutine(waitOpenAnimCompleteCoroutine);
        }
        waitOpenAnimCompleteCoroutine = StartCoroutine(WaitForOpenAnimationComplete(false));
    }

    /// <summary>
    /// Move the option popup out of the screen down towards the bottom and fade out.
    /// </summary>
    protected virtual void Close(pellaNo.UI.gtCanvas.OnFinishCloseCallback cb)
    {
        // Ignores a repeated close while the close animation is already playing, but always
        // removes this popup from the back-key stack.
        if (!IsClosing())
        {
            FinishedClose = cb;
            animator.SetTrigger("close");
            if (waitCloseAnimCompleteCoroutine != null)
            {
                StopCoroutine(waitCloseAnimCompleteCoroutine);
            }
            waitCloseAnimCompleteCoroutine = StartCoroutine(WaitForCloseAnimationComplete());
        }
        BackKeyManager.Instance.removeFromStack(this.gameObject);
    }

    /// <summary>
    /// Registers with the back-key stack on creation; Close removes it again.
    /// </summary>
    protected virtual void Awake()
    {
        canvas.OnStartOpen += Open;
        canvas.OnStartClose += Close;
        BackKeyManager.Instance.AddToStack(this.gameObject);
    }

    public virtual void AndroidClose()
    {
        OnCloseButton();
    }

    protected virtual void OnDestroy()
    {
        canvas.OnStartOpen -= Open;
        canvas.OnStartClose -= Close;
    }

    private Coroutine waitOpenAnimCompleteCoroutine = null;
    private IEnumerator WaitForOpenAnimationComplete(bool doClose)
    {
        // Polls once per frame until the animator leaves the "open" state.
        while (IsOpening())
        {
            yield return new WaitForEndOfFrame();
        }
        OnOpenAnimFinished();
        
       
        if (doClose)
        {
            // Cleared before canvas.Close so the flag drops as soon as the close is requested.
            popupIsActive = false;
            canvas.Close();
        }
    }

    private Coroutine waitCloseAnimCompleteCoroutine = null;
    private IEnumerator WaitForCloseAnimationComplete()
    {
        // Waits for the "close_idle" state, then notifies listeners and destroys the whole popup
        // object.
        while (!IsClosed())
        {
            yield return new WaitForEndOfFrame();
        }
        OnCloseAnimFinished();
        if (FinishedClose != null)
        {
            FinishedClose(true);
        }
        
        popupIsActive = false;
        Destroy(gameObject);
    }

    /// <summary>
    /// State checks read only animator layer 0 and depend on the state names in the controller.
    /// </summary>
    protected bool IsClosing()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("close");
    }

    protected bool IsClosed()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("close_idle");
    }

    protected bool IsOpening()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("open");
    }

    protected  bool IsOpened()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("open_idle");
    }
}
