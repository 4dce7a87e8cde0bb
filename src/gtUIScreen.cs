/*
 * Base for screens that register with the UI manager and the back-key stack in Awake, and receive
 * the manager's returned data in Start. Closing runs in two stages. Close stores the callbacks and
 * hands control to the subclass's HandleUICloseEvent, which is expected to end in Shutdown or
 * CancelShutdown. Shutdown unregisters the screen, runs the stored post-shutdown callback (or a
 * player level-up check when there is none), and removes the object from the back stack.
 */
using pellaNo.Manager;
using UnityEngine;

public abstract class gtUIScreen : MonoBehaviour
{
    public delegate void ScreenCallback();

    private ScreenCallback onCancelCallback;
    private object data;

    public abstract string ScreenName { get; }

    protected ScreenCallback PostShutdownCallback { get; private set; }

    protected abstract void HandleUICloseEvent(string openingScreen = "");

    protected virtual void Awake()
    {
        this.PostShutdownCallback = null;

        // The value SetCurrentScreen returns is held until Start passes it to HandleUIOpenEvent,
        // so the open handler runs after every Awake has finished.
        data = gtGameManager.Instance.GetGtComponent<gtUIManager>().SetCurrentScreen(this);

        gtLogger.Log("SEM: Back_2 Adding to the back stack == " + this.gameObject);
        BackKeyManager.Instance.AddToStack(this.gameObject);
    }

    protected virtual void Start()
    {
        HandleUIOpenEvent(data);
    }

    protected virtual void HandleUIOpenEvent(object data) { }

    public virtual void Close(ScreenCallback postShutdown, ScreenCallback onCancelShutdown, string openingScreen = "")
    {
        this.PostShutdownCallback = postShutdown;
        this.onCancelCallback = onCancelShutdown;

        HandleUICloseEvent(openingScreen);
    }

    /// <summary>
    /// Skips HandleUICloseEvent. Shutdown then uses whatever callback an earlier Close stored, or
    /// the level-up check if Close was never called.
    /// </summary>
    public virtual void AndroidClose()
    {
        Shutdown();
    }

    protected virtual void Shutdown()
    {
        gtGameManager.Instance.GetGtComponent<gtUIManager>().ShutdownScreen(this);

        if (PostShutdownCallback != null)
        {
            PostShutdownCallback.Invoke();
        }
        else
        {
            GameManager.Instance.GetGtComponent<Player>().Data.LevelUpCheck(false);
        }

        BackKeyManager.Instance.removeFromStack(this.gameObject);
    }

    protected virtual void CancelShutdown()
    {
        // Clearing the callback means a later Shutdown without a new Close falls back to the
        // level-up check.
        PostShutdownCallback = null;

        if (onCancelCallback != null)
        {
            onCancelCallback.Invoke();
        }

    }
}
