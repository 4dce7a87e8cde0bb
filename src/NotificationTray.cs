/*
 * Shows queued UI items one at a time in an animated tray. QueueItem creates an instance of a
 * configured prefab in one of two priority-sorted queues, then opens the tray, or closes it so a
 * more urgent item can replace the current one. Canvas open and close events trigger the animator,
 * and coroutines wait for the idle states before OnTrayOpened and OnTrayClosed update the state. A
 * Notification item leaves its queue once shown and closes after DisplayTime through Update. A Hud
 * item stays queued and is reused by name. Each close tries to reopen, so the tray keeps cycling
 * while items remain and it isn't disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using pellaNo.Objects;
using pellaNo.Manager;

public class NotificationTray : gtComponent
{
    [System.Serializable]
    public class TrayItem
    {
        public string Name = string.Empty;
        public GameObject Prefab;
        /// <summary>
        /// Added to the Unix-seconds clock once a notification finishes opening. Hud items ignore
        /// it.
        /// </summary>
        public int DisplayTime = 3; // in seconds
        public QueueType QueueType;
        /// <summary>
        /// Lower values sort earlier in a queue and can displace the active item.
        /// </summary>
        public float Priority;
    }

    private class QueuedItem
    {
        public GameObject Obj;
        public TrayItem TrayItem;
    }

    public enum QueueType
    {
        Notification,
        Hud
    }

    public enum OpenState
    {
        Open,
        Opening,
        Close,
        Closing
    }

    public static NotificationTray Instance { get { return GameManager.Instance.GetGtComponent<NotificationTray>(); } }

    [SerializeField]
    private pellaNo.UI.gtCanvas canvas;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private GameObject itemContainer;

    [SerializeField]
    private List<string> hiddenInScenes;

    [SerializeField]
    private List<TrayItem> trayItems;

    /// <summary>
    /// The Unix second at which Update closes the tray. -1 means no timer is running.
    /// </summary>
    private int activeCloseTime = -1;

    /// <summary>
    /// Stored from OnStartClose and invoked with true when the close animation ends.
    /// </summary>
    private pellaNo.UI.gtCanvas.OnFinishCloseCallback finishedClose;

    private QueuedItem activeQueueItem;
    /// <summary>
    /// Tracks the animation phase. Open, Close and the canvas callbacks use it to ignore repeated
    /// requests.
    /// </summary>
    private OpenState currentState = OpenState.Close;

    /// <summary>
    /// Set when a close arrives while the tray is opening. OnTrayOpened then runs the deferred
    /// close.
    /// </summary>
    private bool closeOnOpen = false;
    private bool disabled = false;

    private List<QueuedItem> notificationQueue;
    private List<QueuedItem> hudQueue;

    SceneManager sceneManager;
    #region Initialization
    public void Awake()
    {
        notificationQueue = new List<QueuedItem>();
        hudQueue = new List<QueuedItem>();
        // The canvas events are hooked here, before any open or close can go through the canvas.
        canvas.OnStartOpen += OnStartOpen;
        canvas.OnStartClose += OnStartClose;
    }

    public void Start()
    {
        sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
    }

    public void Update()
    {
        // Whole seconds are compared, so the tray closes on the first frame at or after the
        // deadline.
        if(activeCloseTime != -1 && activeCloseTime <= pellaNo.gtTime.SecondsSince1970())
            Close();
    }
    #endregion

    #region Queue management
    public GameObject QueueItem(string name)
    {
        // Queuing outside the in-scene stage disables the tray, so the item waits until Enable
        // runs during or after fade-in.
        if( sceneManager.TransitionStage != SceneManager.TransitionType.InScene )
            Disable();

        for( int i = 0; i < trayItems.Count; ++i)
        {
            if(name == trayItems[i].Name)
            {
                QueuedItem item = null;

                // A Hud item with the same name reuses the queued instance, whose object is
                // returned again. Notifications always get a new instance.
                if(trayItems[i].QueueType == QueueType.Hud)
                    item = GetQueuedHudItem(name);

                if(item == null)
                {
                    GameObject qObj = GameObject.Instantiate(trayItems[i].Prefab);
                    // New objects start inactive, and QueueNextItem activates the one being shown.
                    qObj.SetActive(false);
                    qObj.transform.SetParent( itemContainer.transform, false );

                    item = new QueuedItem();
                    item.Obj = qObj;
                    item.TrayItem = trayItems[i];

                    switch(trayItems[i].QueueType)
                    {
                        case QueueType.Notification:
                            AddToQueue(item, notificationQueue);
                            break;
                        case QueueType.Hud:
                            AddToQueue(item, hudQueue);
                            break;
                    }
                }

                QueuedItem nextItem = null;
                if(notificationQueue.Count > 0)
                    nextItem = notificationQueue[0];

                if(nextItem == null && hudQueue.Count > 0)
                    nextItem = hudQueue[0];

                // we have to show an item
                if(activeQueueItem == null || (nextItem != null && ((long) activeQueueItem.TrayItem.QueueType > (long)nextItem.TrayItem.QueueType ||
                    activeQueueItem.TrayItem.Priority > nextItem.TrayItem.Priority)))
                {
                    // Open it up, or show the new trayitem
                    if(!disabled && currentState == OpenState.Close)
                        Open();
                    else
                        Close();
                }

                // Returns the queued object so the caller can fill it in. The result is null when
                // no configured TrayItem has this name.
                return item.Obj;
            }
        }

        return null;
    }

    /// <summary>
    /// Removes items from the queue
    /// </summary>
    /// <param name="name">The type of item being queued</param>
    /// <param name="predicate">if null, all or indescriminately removes items, else verifies a certain condition before removing them</param>
    public void RemoveItems(string name, System.Predicate<GameObject> predicate = null)
    {
        // A matching active item is closed here, not destroyed. OnTrayClosed destroys it, since it
        // is no longer in its queue by then.
        if(activeQueueItem != null && activeQueueItem.TrayItem.Name == name && (predicate == null || predicate(activeQueueItem.Obj)))
            Close();
        RemoveItems(name, predicate, notificationQueue);
        RemoveItems(name, predicate, hudQueue);
    }

    public bool IsQueued(string name, System.Predicate<GameObject> predicate = null)
    {
        if(activeQueueItem != null && activeQueueItem.TrayItem.Name == name)
        {
            if(predicate == null || predicate(activeQueueItem.Obj))
                return true;
        }

        for(int i = 0; i < notificationQueue.Count; ++i)
        {
            if(notificationQueue[i].TrayItem.Name == name)
            {
                if(predicate == null || predicate(notificationQueue[i].Obj))
                    return true;
            }
        }

        for(int i = 0; i < hudQueue.Count; ++i)
        {
            if(hudQueue[i].TrayItem.Name == name)
            {
                if(predicate == null || predicate(hudQueue[i].Obj))
                    return true;
            }
        }

        return false;
    }
    #endregion


    #region gtSceneResponder Methods

    public override void OnPreSceneChange(gtLocationData sceneData)
    {
        Disable();
    }

    public override void OnPreFadeIn(gtLocationData sceneData)
    {
        // During fade-in, only a location notification at the head of the notification queue
        // re-enables the tray early. Other items wait for OnPostFadeIn.
        if( notificationQueue.Count > 0 )
        {
            // Only open the location notification...
            QueuedItem qItem = notificationQueue[0];
            if(!hiddenInScenes.Contains(sceneData.assetFileName) && !sceneData.isUIScreen && qItem.TrayItem.Name == "LocationNotif")
                Enable();
        }
    }

    public override void OnPostFadeIn(gtLocationData sceneData)
    {
        if( !hiddenInScenes.Contains(sceneData.assetFileName) && !sceneData.isUIScreen )
        {
            // The tray is enabled after fade-in unless a location notification is already active.
            if( activeQueueItem == null || (activeQueueItem != null && activeQueueItem.TrayItem.Name != "LocationNotif" ) )
            {
                // Open it up, otherwise the new screen has to handle the tray opening
                Enable();
            }
        }
    }
    #endregion

    #region Getters and Setters
    public void Disable()
    {
        // This guard, and the one in Enable, keep repeated calls from triggering Close or Open
        // again.
        if( disabled )
            return;

        disabled = true;
        Close();
    }

    public void Enable()
    {
        if( !disabled )
            return;

        disabled = false;
        Open();
    }
    #endregion

    #region Helpers
    private void Open()
    {
        // Open is a no-op while the tray is disabled or already opening or open. The canvas open
        // event does the real work in OnStartOpen.
        if( disabled || currentState == OpenState.Open || currentState == OpenState.Opening )
            return;

        canvas.Open();
    }

    private void Close()
    {
        if(currentState == OpenState.Close || currentState == OpenState.Closing)
            return;

        // Clearing the timer stops Update from calling Close again while the close animation
        // plays.
        activeCloseTime = -1;
        canvas.Close();
    }

    /// <summary>
    /// Hides the current object, then activates the head of the notification queue, or else the Hud
    /// queue. If both queues are empty, activeQueueItem stays as it was.
    /// </summary>
    private void QueueNextItem()
    {
        if(activeQueueItem != null)
        {
            activeQueueItem.Obj.SetActive(false);
        }

        if(notificationQueue.Count > 0)
        {
            activeQueueItem = notificationQueue[0];
            activeQueueItem.Obj.SetActive(true);
        }
        else if(hudQueue.Count > 0)
        {
            activeQueueItem = hudQueue[0];
            activeQueueItem.Obj.SetActive(true);
        }
    }

    private void AddToQueue(QueuedItem queueItem, List<QueuedItem> queue)
    {
        // The item goes before the first item with a strictly greater priority, so equal
        // priorities keep arrival order. For example, [1,3,3] plus a new 3 gives [1,3,3,3].
        for( int i = 0; i < queue.Count; ++i)
        {
            if(queueItem.TrayItem.Priority < queue[i].TrayItem.Priority)
            {
                queue.Insert(i, queueItem);
                return;
            }
        }
        queue.Insert(queue.Count, queueItem);
    }

    private QueuedItem GetQueuedHudItem(string name)
    {
        for(int i = 0; i < hudQueue.Count; ++i)
        {
            if(name == hudQueue[i].TrayItem.Name)
                return hudQueue[i];
        }

        return null;
    }

    private void RemoveItems(string name, System.Predicate<GameObject> predicate, List<QueuedItem> listToRemove)
    {
        List<QueuedItem> toRemove = new List<QueuedItem>();

        for(int i = 0; i < listToRemove.Count; ++i)
        {
            QueuedItem item = listToRemove[i];
            if(item.TrayItem.Name == name && (predicate == null || predicate(item.Obj)))
                toRemove.Add(listToRemove[i]);
        }

        for(int i = 0; i < toRemove.Count; ++i)
        {
            listToRemove.Remove(toRemove[i]);
            // The active item is only taken out of the list. OnTrayClosed destroys it after the
            // close animation, because it is no longer found in its queue.
            if(toRemove[i] != activeQueueItem) // let our current tray destroy itself
                Destroy(toRemove[i].Obj);
        }
    }
    #endregion

    #region Callbacks
    private void OnStartOpen()
    {
        // Opening is ignored while already open or opening, or while a scene manager exists and
        // its stage is neither InScene nor Loading. The null check covers the time before Start
        // has fetched the scene manager.
        if(currentState == OpenState.Open || currentState == OpenState.Opening || (sceneManager &&
            (sceneManager.TransitionStage != SceneManager.TransitionType.InScene && sceneManager.TransitionStage != SceneManager.TransitionType.Loading)))
            return;

        // A fresh open drops any pending deferred close and its stored callback.
        closeOnOpen = false;
        finishedClose = null;

        QueueNextItem();

        if(activeQueueItem != null)
        {
            // A location notification jumps straight to the idle-open trigger without setting
            // Opening. The coroutine still marks the state Open once "open_idle" is reached.
            if(activeQueueItem.TrayItem.Name == "LocationNotif")
                animator.SetTrigger("OpenIdle");
            else // show open animation
            {
                animator.SetTrigger("Open");
                currentState = OpenState.Opening;
            }

            // enable game object (carry around inactive notifications after a queued item is destroyed
            if(!gameObject.activeSelf)
            {
                // it is possible this is inactive due to a disable call
                gameObject.SetActive(true);
            }

            // The state becomes Open, and OnTrayOpened runs, only after the animator reports the
            // idle-open state.
            StartCoroutine(WaitForOpenAnimationComplete());
        }
    }

    private void OnStartClose(pellaNo.UI.gtCanvas.OnFinishCloseCallback cb)
    {
        // The callback is stored even when the close is ignored or deferred, so OnTrayClosed or
        // the deferred close can still call it.
        finishedClose = cb;
        if(currentState == OpenState.Closing || currentState == OpenState.Close)
            return;
        
        if(IsOpening())
        {
            // if we are currently opening the tray it has to finish playing the
            // open animation before closing
            closeOnOpen = true;
            return;
        }

        animator.SetTrigger("Close");
        currentState = OpenState.Closing;

        StartCoroutine(WaitForCloseAnimationComplete());
    }

    private void OnTrayOpened()
    {
        activeCloseTime = -1;
        if(activeQueueItem == null || activeQueueItem.TrayItem == null)
        {
            gtLogger.LogError("notifTray", "Tray opened, but not displaying anything!");
        }
        else if(activeQueueItem.TrayItem.QueueType == QueueType.Notification)
        {
            // A notification leaves its queue once shown, so OnTrayClosed destroys it later. Hud
            // items stay queued and are only hidden.
            notificationQueue.Remove(activeQueueItem);
            // For example, opening at second 1000 with a DisplayTime of 3 closes the tray at
            // second 1003.
            activeCloseTime = (int)pellaNo.gtTime.SecondsSince1970() + activeQueueItem.TrayItem.DisplayTime;
        }

        if(closeOnOpen)
        {
            closeOnOpen = false;
            OnStartClose(finishedClose);
        }
    }

    private void OnTrayClosed()
    {
        if(finishedClose != null)
            finishedClose(true);

        List<QueuedItem> curQueue = null;
        if(activeQueueItem != null)
        {
            switch(activeQueueItem.TrayItem.QueueType)
            {
                case QueueType.Notification:
                    curQueue = notificationQueue;
                    break;
                case QueueType.Hud:
                    curQueue = hudQueue;
                    break;
            }

            // Items still in their queue, such as Hud items, are hidden for reuse. Items already
            // removed, such as shown notifications or those passed to RemoveItems, are destroyed.
            if(curQueue.Contains(activeQueueItem))
                activeQueueItem.Obj.SetActive(false);
            else
                Destroy(activeQueueItem.Obj);

            activeQueueItem = null;
        }

        // Reopens to show the next queued item. With both queues empty, OnStartOpen finds nothing
        // to show and triggers no animation.
        Open();
    }

    /// <summary>
    /// Polls at the end of each frame until layer 0 of the animator is in "open_idle". These state
    /// names must match the animator controller.
    /// </summary>
    private IEnumerator WaitForOpenAnimationComplete()
    {
        while( !IsOpened() )
        {
            yield return new WaitForEndOfFrame();
            continue;
        }

        currentState = OpenState.Open;
        OnTrayOpened();
    }

    /// <summary>
    /// Same polling as the open wait, until "close_idle" is reached, then OnTrayClosed runs.
    /// </summary>
    private IEnumerator WaitForCloseAnimationComplete()
    {
        while( !IsClosed() )
        {
            yield return new WaitForEndOfFrame();
            continue;
        }

        currentState = OpenState.Close;
        OnTrayClosed();
    }

    private bool IsOpened()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("open_idle");
    }

    private bool IsClosed()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("close_idle");
    }

    private bool IsOpening()
    {
        // IsOpening lets OnStartClose defer a close until the "open" state has played out.
        return animator.GetCurrentAnimatorStateInfo(0).IsName("open");
    }

    private bool IsClosing()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("close");
    }
    #endregion
}
