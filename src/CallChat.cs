/*
 * Runs a phone-style chat popup for one chat node. First a notification banner slides in, waits,
 * and slides out. Then a background panel grows to show the caller's bubble, and after that the
 * pooled option buttons. Init holds the opening back until scene loads or another canvas screen
 * finish, through ReInit subscriptions, and the canvas then calls CanvasOpening to fill in text
 * and headshots. The isAnimating flag blocks page clicks and option picks while a step is running.
 * The closing flag stops option handlers from growing the window again after CloseChatUI has
 * started. Option UserData strings send a choice to delayed-project, paid random-chat, charm or
 * break-up handlers, and any other choice goes to the base chat window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.UI;
using pellaNo;
using pellaNo.GameSystems;
using UnityEngine.UI;
using pellaNo.Manager;

/// <summary>
/// Awake reads the required gtCanvas, and its Open and Close calls mark the start and end of each
/// showing of the window.
/// </summary>
[RequireComponent(typeof(gtCanvas))]
public class CallChat : gtBaseChatWindow
{
    /// <summary>
    /// The banner is tweened to anchored Y 0 to show it and to minus its own height to hide it.
    /// </summary>
    [SerializeField]
    private gtImage incomingCallNotification;
    [SerializeField]
    private gtImage backgroundImage;
    [SerializeField]
    private NotificationPlate notificationPlate;
    [SerializeField]
    private CallerPlate callerPlate;
    [SerializeField]
    private RectTransform optionList;
    /// <summary>
    /// Placed below the caller bubble at minus (bubble height + 2 × paddingSize) in OpenChatUI and
    /// ProgressWindow.
    /// </summary>
    [SerializeField]
    private RectTransform recieverPlate;
    [SerializeField]
    private RawImage playerHeadshot;
    /// <summary>
    /// In seconds. WaitForSeconds uses it directly between option reveals, and Awake converts it to
    /// milliseconds for the tweener.
    /// </summary>
    [SerializeField]
    private float animTime = 0.25f;
    [SerializeField]
    private TweenRectTransformSize sizeTween;

    [SerializeField]
    private CallChatOption optionPrefab;
    /// <summary>
    /// Built from optionPrefab in Awake. FillWindow takes option buttons from it, and ClearWindow
    /// only deactivates them again.
    /// </summary>
    private gtObjectPooler optionPool;

    /// <summary>
    /// Holds the buttons shown for the current last page. Its Count feeds GetOptionsHeight, and
    /// OnPageClick refuses to advance while it is non-zero.
    /// </summary>
    private List<CallChatOption> options = new List<CallChatOption>();
    private ChatWindow.ChatType chatWindowType;
    private Animator animator = null;

    private int animTimeMilliseconds = 0;
    /// <summary>
    /// Spacing used twice around the caller bubble and once per option row in the height sums.
    /// </summary>
    private readonly float paddingSize = 15.0f;

    /// <summary>
    /// An empty value means a fresh call, so the notification banner plays first. A non-empty value
    /// means the chat is being resumed at a page, and CanvasOpening goes straight to OpenChatUI.
    /// </summary>
    private string currentPage = string.Empty;
    /// <summary>
    /// GetOptionsHeight uses its preferredHeight for each option row. If the prefab has no
    /// LayoutElement, option height counts as 0.
    /// </summary>
    private LayoutElement optionPrefabLayout;

    /// <summary>
    /// CloseChatUI sets it and OpenChatUI clears it. The option handlers check it before calling
    /// ProgressWindow, so a closing window is not tweened open again.
    /// </summary>
    private bool closing = false;

    public ChatWindow.ChatType ChatType
    {
        get
        {
            return this.chatWindowType;
        }
        set
        {
            this.chatWindowType = value;
        }
    }

    /// <summary>
    /// When true, OpenNotification plays no sound and no slide, and OnNotificationClosed does not
    /// go on to open the chat UI.
    /// </summary>
    private bool notificationDisabled = false;
    public bool NotificationDisabled
    {
        get
        {
            return this.notificationDisabled;
        }
        set
        {
            this.notificationDisabled = value;
        }
    }

    private void Awake()
    {
        this.optionPool = new gtObjectPooler(2, this.optionPrefab.gameObject, true, true, false);

        optionPrefabLayout = this.optionPrefab.GetComponent<LayoutElement>();
        // For example, the default 0.25 s becomes 250 ms. The cast truncates any fraction of a
        // millisecond.
        this.animTimeMilliseconds = (int)(this.animTime * 1000.0f);
        this.animator = this.GetComponent<Animator>();
        this.canvas = this.GetComponent<gtCanvas>();
    }

    private void OnDestroy()
    {
        // Frees the player headshot and the caller avatar. The NPC headshot callback gives the
        // notification avatar the same texture as the caller avatar.
        HeadshotStudio studio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
        if (studio != null)
        {
            studio.ReleaseHeadshot(this.playerHeadshot.texture as Texture2D);
            studio.ReleaseHeadshot(this.callerPlate.avatar.texture as Texture2D);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Makes repeated Init calls do nothing until OnChatUIClosed resets it.
    /// </summary>
    private bool alreadyInitted = false;
    /// <summary>
    /// Stores the node and starting page, then picks one way to open. It either waits for a scene
    /// change, waits for flash scenes to load, waits for an open canvas screen to close, or opens
    /// now. If there is no SceneManager and no open canvas screen, no branch runs and the window
    /// stays unopened with alreadyInitted true.
    /// </summary>
    public void Init(ChatNodeData chatNode, string currentPage = "")
    {
        if (alreadyInitted)
        {
            return;
        }

        SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();

        ActiveChatNode = chatNode;
        this.currentPage = currentPage;

        alreadyInitted = true;

        UIManager manager = GameManager.Instance.GetGtComponent<UIManager>();
        // The ReInit handlers do not unsubscribe themselves. These subscriptions are removed only
        // in CloseChatUI and LastChatOptionSelected.
        if (sceneManager != null && sceneManager.IsChangingScenes)
        {
            sceneManager.OnScenesFinishedChanging += ReInit;
        }
        else if (sceneManager != null && !sceneManager.IsFlashScenesFinishedLoading)
        {
            sceneManager.OnFlashScenesFinishedLoading += ReInit;
        }
        else if (manager != null && manager.IsCanvasScreenOpen())
        {
            manager.OnUIScreenClosed += ReInit;
        }
        else if (sceneManager != null)
        {
            // Assigning instead of adding replaces any earlier OnStartOpen handler, so opening
            // runs CanvasOpening once.
            this.canvas.OnStartOpen = this.CanvasOpening;
            this.canvas.Open();
        }
    }

    /// <summary>
    /// Reopens the canvas for the stored node, and does nothing if no node is set. Unlike the
    /// direct path in Init, it also sets exclusiveTouch, which OnChatUIClosed clears.
    /// </summary>
    public void ReInit()
    {
        if (ActiveChatNode != null)
        {
            this.canvas.OnStartOpen = this.CanvasOpening;
            this.canvas.Open();
            this.canvas.exclusiveTouch = true;
        }
    }

    /// <summary>
    /// Matches the signature of the OnUIScreenClosed event. The screen name is ignored.
    /// </summary>
    private void ReInit(string screenName)
    {
        ReInit();
    }

    /// <summary>
    /// RefreshUI and FillNextPage run first, so the body text and option list exist before any
    /// height is measured. On a fresh call the banner is activated, but it only slides in if no
    /// other canvas screen is open. On a resumed call the method ends by opening the chat UI
    /// directly.
    /// </summary>
    private void CanvasOpening()
    {
        RefreshUI(ActiveChatNode);
        FillNextPage(CurrentWindow.GetCurrentPage());
        if (string.IsNullOrEmpty(this.currentPage))
        {
            this.incomingCallNotification.gameObject.SetActive(true);
            if (!GameManager.Instance.GetGtComponent<UIManager>().IsCanvasScreenOpen())
            {
                OpenNotification();
            }
        }

        NPCManager mgr = GameManager.Instance.GetGtComponent<NPCManager>();

        NPC charObj = null;
        if (!string.IsNullOrEmpty(ActiveChatNode.entityName))
        {
            charObj = mgr.GetNPCByUniqueId(ActiveChatNode.entityName);
        }
        HeadshotStudio studio = GameManager.Instance.GetGtComponent<HeadshotStudio>();

        // Used in the texts when the node has no entityName or NPCManager finds no NPC with that
        // id.
        string name = "--NoName--";
        if (charObj != null)
        {
            name = charObj.Name;
        }

        this.notificationPlate.text.text = string.Format("New text from {0}...", name);

        this.callerPlate.nameText.text = name;
        // Shows the local time at the moment the window opens.
        this.callerPlate.timeText.text = "Sent " + DateTime.Now.ToShortTimeString();
        // Copies whatever the notification avatar holds at this point. The NPC headshot callback
        // replaces it on both avatars.
        this.callerPlate.avatar.texture = notificationPlate.avatar.texture;

        // All three avatars stay hidden until a headshot callback delivers a texture. Each
        // callback shows an avatar only if the texture is non-null.
        playerHeadshot.gameObject.SetActive(false);
        notificationPlate.avatar.gameObject.SetActive(false);
        callerPlate.avatar.gameObject.SetActive(false);

        if (studio != null && playerHeadshot != null)
        {
            if (this.playerHeadshot != null)
            {
                studio.LoadHeadshot(
                    GameManager.Instance.GetGtComponent<Player>().PlayerId,
                    (Texture2D headshot) =>
                    {
                        // The callback checks the fields again before using them instead of
                        // relying on the checks made when the request was sent.
                        if (this.playerHeadshot != null)
                        {
                            this.playerHeadshot.texture = headshot;

                            if (this.playerHeadshot.gameObject != null)
                            {
                                this.playerHeadshot.gameObject.SetActive(headshot != null);
                            }
                        }
                    }
                );
            }

            // The NPC headshot is requested only when an NPC was found. Otherwise both avatars
            // stay hidden.
            if (notificationPlate.avatar != null && this.callerPlate.avatar != null && charObj != null)
            {
                // NPC
                studio.LoadHeadshot(
                    charObj.UniqueId,
                    (Texture2D headshot) =>
                    {
                        if (this.notificationPlate != null && this.notificationPlate.avatar != null)
                        {
                            this.notificationPlate.avatar.texture = headshot;

                            if (this.notificationPlate.avatar.gameObject != null)
                            {
                                this.notificationPlate.avatar.gameObject.SetActive(headshot != null);
                            }
                        }

                        if (this.callerPlate != null && this.callerPlate.avatar != null)
                        {
                            this.callerPlate.avatar.texture = headshot;

                            if (this.callerPlate.avatar.gameObject != null)
                            {
                                this.callerPlate.avatar.gameObject.SetActive(headshot != null);
                            }
                        }
                    }
                );
            }
        }

        if (!string.IsNullOrEmpty(this.currentPage))
        {
            OpenChatUI();
        }
    }

    /// <summary>
    /// Advances one page only when this is not the last page, no option buttons are shown, and no
    /// animation is running. FillWindow adds options only on the last page, so the option check
    /// matters when the page has been reached by other means.
    /// </summary>
    public void OnPageClick()
    {
        if (!CurrentWindow.OnLastPage() && options.Count == 0 && !this.isAnimating)
        {
            string newPage = CurrentWindow.NextPage();
            ClearWindow();
            FillWindow(newPage);
            ProgressWindow();
        }
    }

    /// <summary>
    /// Only the scene events are unsubscribed here. CloseChatUI removes them again along with the
    /// UI-screen subscription, and removing a handler that is not subscribed does nothing.
    /// </summary>
    public override void LastChatOptionSelected()
    {
        SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
        if (sceneManager != null)
        {
            sceneManager.OnScenesFinishedChanging -= ReInit;
            sceneManager.OnFlashScenesFinishedLoading -= ReInit;
        }

        CloseChatUI();
    }

    bool isAnimating = false;

    /// <summary>
    /// Kept so CloseNotification can stop the ring timer when the banner closes early.
    /// </summary>
    IEnumerator waitingFornotification = null;
    /// <summary>
    /// A VIP NPC gets the celeb_text sound. Every other case gets npc_text, including a missing
    /// entityName or an id with no NPC. The slide-in then starts the ring timer in
    /// OnNotificationOpened.
    /// </summary>
    public void OpenNotification()
    {
        if (!NotificationDisabled)
        {
            AudioManager audioMan = GameManager.Instance.GetGtComponent<AudioManager>();
            if (audioMan != null)
            {
                if (!string.IsNullOrEmpty(ActiveChatNode.entityName))
                {
                    NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(ActiveChatNode.entityName);
                    if (npc != null && npc.isVip)
                    {
                        audioMan.PlaySoundById("celeb_text", false);
                    }
                    else
                    {
                        audioMan.PlaySoundById("npc_text", false);
                    }
                }
                else
                {
                    audioMan.PlaySoundById("npc_text", false);
                }
            }

            // Any running tween on the target is removed before the new one is added. Every tween
            // in this class follows the same pattern.
            if (gtTweener.HasTween(this.incomingCallNotification))
            {
                gtTweener.RemoveTween(this.incomingCallNotification);
            }

            gtTweener.AddTween(
                this.incomingCallNotification,
                this.animTimeMilliseconds,
                gtTweener.ProgressStyle.EaseInOut,
                false).TweenAnchoredY(0.0f).WithCallback(OnNotificationOpened, null);
        }
    }

    /// <summary>
    /// Called by the ring timer or from outside. It stops the timer, then slides the banner to
    /// minus its height, so a 120-high banner ends at Y -120. OnNotificationClosed then opens the
    /// chat UI.
    /// </summary>
    public void CloseNotification()
    {
        if (waitingFornotification != null)
        {
            StopCoroutine(waitingFornotification);
            waitingFornotification = null;
        }

        // Read before the tween starts, because the target depends on the banner's current height.
        float yPos = -this.incomingCallNotification.rectTransform.sizeDelta.y;
        if (gtTweener.HasTween(this.incomingCallNotification))
        {
            gtTweener.RemoveTween(this.incomingCallNotification);
        }

        gtTweener.AddTween(
            this.incomingCallNotification,
            this.animTimeMilliseconds,
            gtTweener.ProgressStyle.EaseInOut,
            false).TweenAnchoredY(yPos).WithCallback(OnNotificationClosed, null);
    }

    /// <summary>
    /// Points the size tween at the current bubble height before playing it, so the target follows
    /// the text that is loaded.
    /// </summary>
    public void StartHeightSizeTween()
    {
        this.sizeTween.toSize.y = GetChatBubbleHeight();
        this.sizeTween.Play();
    }

    /// <summary>
    /// If notifications were disabled while the banner slid in, it slides straight back. Otherwise
    /// it stays for notificationWaitTime seconds before closing.
    /// </summary>
    private void OnNotificationOpened(gtEvent e)
    {
        if (NotificationDisabled)
        {
            CloseNotification();
        }
        else
        {
            this.waitingFornotification = WaitForNotificationToRing();
            StartCoroutine(this.waitingFornotification);
        }
    }

    private void OnNotificationClosed(gtEvent e)
    {
        if (!NotificationDisabled)
        {
            this.incomingCallNotification.gameObject.SetActive(false);
            OpenChatUI();
        }
    }

    /// <summary>
    /// Sets isAnimating, which OpenChatBubbleAnim or OpenChatOptionsAnim clears later. The caller
    /// texts are hidden here so the bubble animation can reveal them. With a bubble height of 140,
    /// the background is sized to 170, the receiver plate is placed at Y -170, and the background
    /// slides up to Y 170.
    /// </summary>
    private void OpenChatUI()
    {
        this.isAnimating = true;
        this.closing = false;
        this.backgroundImage.gameObject.SetActive(true);
        this.callerPlate.parentTransform.gameObject.SetActive(true);
        this.callerPlate.nameText.gameObject.SetActive(false);
        this.callerPlate.timeText.gameObject.SetActive(false);
        this.callerPlate.bodyText.gameObject.SetActive(false);
        this.recieverPlate.gameObject.SetActive(true);
        // The bubble stays disabled until OpenChatBubbleAnim finishes.
        this.callerPlate.chatBubble.interactable = false;

        this.recieverPlate.anchoredPosition = new Vector2(this.recieverPlate.anchoredPosition.x, -(GetChatBubbleHeight() + paddingSize * 2.0f));
        this.backgroundImage.rectTransform.sizeDelta = new Vector2(this.backgroundImage.rectTransform.sizeDelta.x, GetChatBubbleHeight() + paddingSize * 2.0f);

        if (gtTweener.HasTween(this.backgroundImage))
        {
            gtTweener.RemoveTween(this.backgroundImage);
        }

        gtTweener.AddTween(
            this.backgroundImage,
            this.animTimeMilliseconds,
            gtTweener.ProgressStyle.EaseInOut,
            false).TweenAnchoredY(this.backgroundImage.rectTransform.sizeDelta.y).WithCallback(OpenChatBubble, null);
    }

    /// <summary>
    /// Removes all three ReInit subscriptions so no later scene or screen event reopens the window.
    /// It then slides the background down to Y 0, and OnChatUIClosed finishes the close.
    /// </summary>
    public void CloseChatUI()
    {
        UIManager manager = GameManager.Instance.GetGtComponent<UIManager>();
        if (manager != null)
        {
            manager.OnUIScreenClosed -= ReInit;
        }

        SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
        if (sceneManager != null)
        {
            sceneManager.OnScenesFinishedChanging -= ReInit;
            sceneManager.OnFlashScenesFinishedLoading -= ReInit;
        }

        this.closing = true;
        this.isAnimating = true;

        if (gtTweener.HasTween(this.backgroundImage))
        {
            gtTweener.RemoveTween(this.backgroundImage);
        }

        gtTweener.AddTween(
            this.backgroundImage,
            this.animTimeMilliseconds,
            gtTweener.ProgressStyle.EaseInOut,
            false).TweenAnchoredY(0).WithCallback(OnChatUIClosed, null);
    }

    /// <summary>
    /// Resetting alreadyInitted lets Init run again for a later call. The chat windows are
    /// refreshed before the canvas closes.
    /// </summary>
    private void OnChatUIClosed(gtEvent e)
    {
        this.isAnimating = false;
        this.alreadyInitted = false;

        GameManager.Instance.GetGtComponent<QuestManager>().RefreshAllChatWindows();
        canvas.exclusiveTouch = false;
        this.canvas.Close();
    }

    /// <summary>
    /// Resizes for the page that was just filled. For example, a bubble of 140 with two options of
    /// preferred height 60 gives 140 + (60 + 15) × 2 + 30 = 320 for both the background size and
    /// its Y. The bubble then tweens to 140 and the receiver plate to -170. The callback runs the
    /// option reveal even with no options, which then only clears isAnimating.
    /// </summary>
    private void ProgressWindow()
    {
        this.isAnimating = true;

        if (gtTweener.HasTween(this.backgroundImage))
        {
            gtTweener.RemoveTween(this.backgroundImage);
        }

        gtTweener.AddTween(
            this.backgroundImage,
            this.animTimeMilliseconds,
            gtTweener.ProgressStyle.EaseInOut,
            false).TweenSizeDeltaY(GetChatBubbleHeight() + GetOptionsHeight() + paddingSize * 2.0f);

        // A second tween on backgroundImage is added right after the size tween without removing
        // it, so both run together.
        gtTweener.AddTween(
            this.backgroundImage,
            this.animTimeMilliseconds,
            gtTweener.ProgressStyle.EaseInOut,
            false).TweenAnchoredY(GetChatBubbleHeight() + GetOptionsHeight() + paddingSize * 2.0f).WithCallback(OnOptionsOpened, null);

        if (gtTweener.HasTween(callerPlate.chatBubble))
        {
            gtTweener.RemoveTween(callerPlate.chatBubble);
        }

        gtTweener.AddTween(
            callerPlate.chatBubble,
            this.animTimeMilliseconds,
            gtTweener.ProgressStyle.EaseInOut,
            false).TweenSizeDeltaY(GetChatBubbleHeight());

        if (gtTweener.HasTween(this.recieverPlate.GetComponent<gtImage>()))
        {
            gtTweener.RemoveTween(this.recieverPlate.GetComponent<gtImage>());
        }

        gtTweener.AddTween(
            this.recieverPlate.GetComponent<gtImage>(),
            this.animTimeMilliseconds,
            gtTweener.ProgressStyle.EaseInOut,
            false).TweenAnchoredY(-GetChatBubbleHeight() - paddingSize * 2.0f);
    }

    IEnumerator WaitForNotificationToRing()
    {
        yield return new WaitForSeconds(this.notificationPlate.notificationWaitTime);
        CloseNotification();
    }

    private void OpenChatBubble(gtEvent e)
    {
        StartCoroutine(OpenChatBubbleAnim());
    }

    /// <summary>
    /// Fires OpenCaller, then waits a frame so the animator has entered the new state. Only after
    /// that are the texts shown and normalizedTime polled until it reaches 1. Without an Animator
    /// the wait is skipped. Afterwards it either reveals the options or clears isAnimating, and the
    /// bubble becomes interactable in both cases.
    /// </summary>
    private IEnumerator OpenChatBubbleAnim()
    {
        callerPlate.parentTransform.gameObject.SetActive(true);

        if (animator)
        {
            animator.SetTrigger("OpenCaller");
            yield return new WaitForEndOfFrame();

            callerPlate.nameText.gameObject.SetActive(true);
            callerPlate.timeText.gameObject.SetActive(true);
            callerPlate.bodyText.gameObject.SetActive(true);

            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        if (!string.IsNullOrEmpty(ActiveChatNode.startSoundId))
        {
            GameManager.Instance.GetGtComponent<AudioManager>().PlaySoundById(ActiveChatNode.startSoundId, false);
        }

        if (options.Count > 0)
        {
            OpenChatOptions();
        }
        else
        {
            this.isAnimating = false;
        }

        this.callerPlate.chatBubble.interactable = true;
    }

    /// <summary>
    /// The background height is set at once to make room for the options, and only the Y position
    /// is tweened.
    /// </summary>
    private void OpenChatOptions()
    {
        this.backgroundImage.rectTransform.sizeDelta = new Vector2(this.backgroundImage.rectTransform.sizeDelta.x, GetChatBubbleHeight() + GetOptionsHeight() + paddingSize * 2.0f);

        if (gtTweener.HasTween(this.backgroundImage))
        {
            gtTweener.RemoveTween(this.backgroundImage);
        }

        gtTweener.AddTween(
            this.backgroundImage,
            this.animTimeMilliseconds,
            gtTweener.ProgressStyle.EaseInOut,
            false).TweenAnchoredY(this.backgroundImage.rectTransform.sizeDelta.y).WithCallback(OnOptionsOpened, null);
    }

    private void OnOptionsOpened(gtEvent e)
    {
        StartCoroutine(OpenChatOptionsAnim());
    }

    /// <summary>
    /// Each option is forced to startclosed and disabled, given one frame, triggered to open, and
    /// given animTime seconds before the next. Three options take about 0.75 s at the default.
    /// Every option is enabled only after all of them have opened, and isAnimating is cleared last.
    /// </summary>
    private IEnumerator OpenChatOptionsAnim()
    {
        for (int i = 0; i < options.Count; i++)
        {
            CallChatOption chatOption = options[i];
            chatOption.GetComponent<Animator>().Play("startclosed");
            chatOption.GetComponent<gtButton>().interactable = false;

            yield return new WaitForEndOfFrame();

            chatOption.GetComponent<Animator>().SetTrigger("animateOpen");
            yield return new WaitForSeconds(this.animTime);
        }

        for (int i = 0; i < options.Count; i++)
        {
            CallChatOption chatOption = options[i];
            chatOption.GetComponent<gtButton>().interactable = true;
        }

        this.isAnimating = false;
    }

    /// <summary>
    /// Measures the body text at its current width with no height limit, then divides by the screen
    /// scale factor. For example, a name height of 30 and a text height of 80 give 30 + 10 + 80 +
    /// 10 + 10 = 140.
    /// </summary>
    private float GetChatBubbleHeight()
    {
        float padding = 10.0f;
        float height = 0.0f;

        TextGenerationSettings settings = this.callerPlate.bodyText.GetGenerationSettings(new Vector2(callerPlate.bodyText.rectTransform.sizeDelta.x, 0.0f));
        float textHeight = this.callerPlate.bodyText.cachedTextGenerator.GetPreferredHeight(this.callerPlate.bodyText.text, settings) / gtScreen.ScreenScaleFactor(true, true, true);

        height += this.callerPlate.nameText.rectTransform.sizeDelta.y + padding;
        height += textHeight + padding;
        height += padding;

        return height;
    }

    /// <summary>
    /// For example, a preferred height of 60 with 15 padding and 3 options gives 225. With no
    /// options it gives 0.
    /// </summary>
    private float GetOptionsHeight()
    {
        if (this.optionPrefabLayout)
        {
            return (this.optionPrefabLayout.preferredHeight + this.paddingSize) * this.options.Count;
        }

        return 0.0f;
    }

    /// <summary>
    /// Sets the page text, and adds option buttons only when this is the last page. Each option's
    /// CallbackData is cast to ChatOptionData to read its costs.
    /// </summary>
    private void FillWindow(string pageText)
    {
        this.callerPlate.bodyText.text = pageText;

        if (CurrentWindow.OnLastPage())
        {
            for (int i = 0; i < CurrentWindow.Options.Count; i++)
            {
                gtBaseChatWindow.Option chatOption = CurrentWindow.Options[i];
                CallChatOption optionObj = this.optionPool.GetPooledObject().GetComponent<CallChatOption>();
                optionObj.GetComponent<gtButton>().interactable = false;

                optionObj.gameObject.SetActive(true);
                optionObj.transform.SetParent(this.optionList.transform);
                optionObj.optionText.text = chatOption.Text;
                optionObj.optionTextOff.text = chatOption.Text;
                optionObj.transform.localScale = Vector3.one;

                optionObj.SetupCosts(((ChatOptionData)chatOption.CallbackData).costs);

                gtEvent eventObj = new gtEvent(TouchEventType.Click, chatOption.CallbackData);
                // Listeners are cleared first so a reused button fires only this option's
                // callback.
                optionObj.GetComponent<gtButton>().onClick.RemoveAllListeners();
                // chatOption and eventObj are declared inside the loop, so each lambda captures
                // its own option.
                optionObj.GetComponent<gtButton>().onClick.AddListener(() => { chatOption.Callback(eventObj); });

                this.options.Add(optionObj);
            }
        }
    }

    /// <summary>
    /// Sends an option to a handler in this class by exact, case-sensitive UserData match.
    /// RandomChatDecline and any unmatched value fall through to the base window's callback.
    /// </summary>
    protected override gtEventHandler.CallbackFunction GetOptionCallBack(ChatNodeData workingNode, int optionIndex)
    {
        if (workingNode.options[optionIndex].UserData == "DelayProjectAccept")
        {
            return AcceptDelayed;
        }

        if (workingNode.options[optionIndex].UserData == "DelayProjectDecline")
        {
            return DeclineDelayed;
        }

        if (workingNode.options[optionIndex].UserData == "DelayProjectDecline2")
        {
            return DeclinePartTwo;
        }

        if (workingNode.options[optionIndex].UserData == "DelayProjectAccept2")
        {
            return AcceptPartTwo;
        }

        if (workingNode.options[optionIndex].UserData == "RandomChatAccept")
        {
            return RandomProjectSpend;
        }

        if (workingNode.options[optionIndex].UserData == "RandomChatDecline")
        {
            return base.GetOptionCallBack(workingNode, optionIndex);
        }

        if (workingNode.options[optionIndex].UserData == "DatingCharm")
        {
            return Charm;
        }
        if (workingNode.options[optionIndex].UserData == "DatingBreakUp")
        {
            return BreakUp;
        }

        return base.GetOptionCallBack(workingNode, optionIndex);
    }

    /// <summary>
    /// Deactivates the shown buttons and empties the list, so GetOptionsHeight drops to 0 until
    /// FillWindow adds more.
    /// </summary>
    private void ClearWindow()
    {
        foreach (CallChatOption option in this.options)
        {
            option.gameObject.SetActive(false);
        }
        this.options.Clear();
    }

    private void FillNextPage(string nextPage)
    {
        ClearWindow();
        FillWindow(nextPage);
    }

    /// <summary>
    /// Ignored while a tween or reveal is running. The base class applies the choice, and the
    /// window is refilled. It grows only if it is still active and not closing, since the choice
    /// may have closed it.
    /// </summary>
    public override void ChatOptionSelected(gtEvent e)
    {
        if (!this.isAnimating)
        {
            base.ChatOptionSelected(e);
            FillNextPage(CurrentWindow.GetCurrentPage());

            if (this.gameObject.activeInHierarchy && !this.closing)
            {
                ProgressWindow();
            }
        }
    }

    /// <summary>
    /// On the first cost named gems, shows a confirmation popup, passes ConfirmDelaySelect as its
    /// callback, and returns. With no gems cost it confirms at once.
    /// </summary>
    private void AcceptDelayed(gtEvent e)
    {
        ChatOptionData optionSelected = (ChatOptionData)e.UserData;
        for (int i = 0; i < optionSelected.costs.Count; i++)
        {
            if (optionSelected.costs[i].costName == "gems")
            {
                GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Are you sure?", string.Format("This costs {0} K-Gems. Touch the OK button to use them.", optionSelected.costs[i].costValue), "OK", "Cancel",
                    (Alert popup) =>
                    {
                        ConfirmDelaySelect(optionSelected);
                    });
                return;
            }
        }

        ConfirmDelaySelect(optionSelected);
    }

    /// <summary>
    /// On success, marks the delayed project whose id matches the chat tree as paid and logs each
    /// gems cost. It then builds a local follow-up node with a random accept line and two options,
    /// which GetOptionCallBack sends to AcceptPartTwo and DeclinePartTwo. newNode is not used. On
    /// failure, CannotAffordOption may close the window, and the closing flag then skips
    /// ProgressWindow.
    /// </summary>
    public void ConfirmDelaySelect(ChatOptionData optionData)
    {
        ChatNodeData newNode = null;
        bool success = gtChatDataManager.Instance.ChatOptionSelected(optionData, out newNode);
        if (success)
        {
            List<QuestManager.DelayedProject> delProjList = GameManager.Instance.GetGtComponent<QuestManager>().DelayedProjects;
            for (int i = 0; i < delProjList.Count; i++)
            {
                if (delProjList[i].delayedProjectId == ActiveChatNode.chatTreeName)
                {
                    for (int j = 0; j < optionData.costs.Count; j++)
                    {
                        if (optionData.costs[j].costName == "gems")
                        {
                            GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(optionData.costs[j].costValue, Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, delProjList[i].delayedProjectId, "Skiptime");
                        }
                    }

                    delProjList[i].paidToll = true;

                    // Stops at the first matching project, so only one entry is marked.
                    break;
                }
            }
            ChatNodeData node = new ChatNodeData();
            node.text.Add(GameManager.Instance.GetGtComponent<ListManager>().GetRandomItem("agent1_unique_accept:agent_accept".Hash()));
            node.entityName = ActiveChatNode.entityName;
            node.chatTreeName = ActiveChatNode.chatTreeName;

            ChatOptionData option = new ChatOptionData();
            option.text = "I'm Ready";
            option.UserData = "DelayProjectAccept2";
            node.options.Add(option);

            ChatOptionData option2 = new ChatOptionData();
            option2.text = "No Thanks.";
            option2.UserData = "DelayProjectDecline2";
            node.options.Add(option2);
            chatWindowType = ChatWindow.ChatType.ProjectDelayAccept;
            RefreshUI(node);
        }
        else
        {
            CannotAffordOption(optionData);
        }
        FillNextPage(CurrentWindow.GetCurrentPage());

        if (this.gameObject.activeInHierarchy && !this.closing)
        {
            ProgressWindow();
        }
    }

    /// <summary>
    /// Fires the start_delayed_&lt;tree&gt; trigger goal, removes the pending delay call, starts
    /// the project audition, refreshes scene entrances, and closes the chat.
    /// </summary>
    private void AcceptPartTwo(gtEvent e)
    {
        QuestManager qm = GameManager.Instance.GetGtComponent<QuestManager>();

        string goalId = string.Format("start_delayed_{0}", ActiveChatNode.chatTreeName);
        qm.Data.GoalProgressCheck("trigger".Hash(), goalId.Hash(), 0, 0);
        qm.RemoveDelayProjectCall(ActiveChatNode.chatTreeName);
        GameManager.Instance.GetGtComponent<ProjectManager>().StartProjectAudition(ActiveChatNode.chatTreeName, string.Empty);
        GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
        CloseChatUI();
    }

    /// <summary>
    /// Replaces the page with a random decline line and a single Okay option that leads to
    /// DeclinePartTwo. There is no cost check.
    /// </summary>
    private void DeclineDelayed(gtEvent e)
    {
        ChatNodeData node = new ChatNodeData();
        node.text.Add(GameManager.Instance.GetGtComponent<ListManager>().GetRandomItem("agent1_unique_decline:agent_decline".Hash()));
        node.entityName = ActiveChatNode.entityName;
        node.chatTreeName = ActiveChatNode.chatTreeName;

        ChatOptionData option = new ChatOptionData();
        option.text = "Okay";
        option.UserData = "DelayProjectDecline2";
        node.options.Add(option);
        chatWindowType = ChatWindow.ChatType.ProjectDelayDecline;
        RefreshUI(node);
        FillNextPage(CurrentWindow.GetCurrentPage());
        ProgressWindow();
    }

    /// <summary>
    /// Schedules the delayed-project call again through QuestManager, then closes.
    /// </summary>
    private void DeclinePartTwo(gtEvent e)
    {
        GameManager.Instance.GetGtComponent<QuestManager>().AddProjectDelayCallTime(ActiveChatNode.chatTreeName);
        CloseChatUI();
    }

    /// <summary>
    /// Only asks for confirmation. BreakupConfirm looks the NPC up again when the answer comes
    /// back.
    /// </summary>
    private void BreakUp(gtEvent e)
    {
        NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(ActiveChatNode.entityName);
        GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Are you sure?", "Are you sure you want to break up with " + npc.Name + "?", "Yes", "No", BreakupConfirm);
    }

    /// <summary>
    /// Logs the decision, sets the NPC to SINGLE, resets NextBreakup to 0, and closes the chat. If
    /// the NPC is not found, it only closes.
    /// </summary>
    private void BreakupConfirm(Alert popup)
    {
        NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(ActiveChatNode.entityName);
        if (npc != null)
        {
            GameManager.Instance.GetGtComponent<AnalyticsManager>().LogBreakupDecision(true, 0, npc.RelationshipStatus);
            npc.NextBreakup = 0;
            npc.RelationshipStatus = NPC.Relationship.SINGLE;
        }
        CloseChatUI();
    }

    /// <summary>
    /// The fee is Fame / 10 rounded up, so Fame 95 costs 10 and Fame 90 costs 9. CharmConfirm
    /// recomputes it, so both match while Fame is unchanged.
    /// </summary>
    private void Charm(gtEvent e)
    {
        NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(ActiveChatNode.entityName);
        if (npc != null)
        {
            int charmFee = (int)Math.Ceiling(npc.Fame / 10.0);
            GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Are you sure?", "That costs " + charmFee.ToString() + " k-gems.", "Yes", "No", CharmConfirm);
        }
    }

    private void CharmConfirm(Alert popup)
    {
        NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(ActiveChatNode.entityName);
        if (npc != null)
        {
            int charmFee = (int)Math.Ceiling(npc.Fame / 10.0);
            if (GameManager.Instance.CheckCost("gems", charmFee))
            {

                AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                analytics.LogBreakupDecision(false, charmFee, npc.RelationshipStatus);
                analytics.LogCurrencySink(charmFee, Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, "pay_charm", "Charm");

                GameManager.Instance.SpendCost("gems", charmFee);
                // Sets NextBreakup to the current seconds since 1970 plus 129,600.
                npc.NextBreakup = (int)gtTime.SecondsSince1970(false) + 1296 * 100;
                CloseChatUI();
            }
            else
            {
                // Passes ReInit as the popup callback, the parameterless overload of it.
                GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency("gems", charmFee, string.Empty, ReInit);
            }
        }
    }

    /// <summary>
    /// Logs and returns if the cast option data is null. Unlike AcceptDelayed, only a gems cost
    /// above 0 asks for confirmation. Zero or non-gem costs go straight to ConfirmNodeSelect.
    /// </summary>
    public virtual void RandomProjectSpend(gtEvent e)
    {
        ChatOptionData optionSelected = (ChatOptionData)e.UserData;

        if (optionSelected == null)
        {
            gtLogger.LogError("CallChat", "The optionData is null in RandomProjectSpend.");
            return;
        }

        for (int i = 0; i < optionSelected.costs.Count; i++)
        {
            if (optionSelected.costs[i].costName == "gems" && optionSelected.costs[i].costValue > 0)
            {
                GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Are you sure?", string.Format("This costs {0} K-Gems. Touch the OK button to use them.", optionSelected.costs[i].costValue), "OK", "Cancel",
                    (Alert popup) =>
                    {
                        ConfirmNodeSelect(optionSelected);
                    });
                return;
            }
        }
        ConfirmNodeSelect(optionSelected);
    }

    /// <summary>
    /// On success, flags the call cost as paid and logs each gems cost. It then closes when the
    /// option leads nowhere, or shows the next node. The page refill always runs, and
    /// ProgressWindow is skipped once closing has begun.
    /// </summary>
    private void ConfirmNodeSelect(ChatOptionData optionData)
    {
        ChatNodeData newNode = null;
        bool success = gtChatDataManager.Instance.ChatOptionSelected(optionData, out newNode);
        if (success)
        {
            GameManager.Instance.GetGtComponent<QuestManager>().PaidCallChatCost = true;

            for (int i = 0; i < optionData.costs.Count; i++)
            {
                if (optionData.costs[i].costName == "gems")
                {
                    GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(optionData.costs[i].costValue, Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, "Random", "Skiptime");
                }
            }

            if (newNode == null)
            {
                LastChatOptionSelected();
            }
            else
            {
                RefreshUI(newNode);
            }
        }
        else
        {
            CannotAffordOption(optionData);
        }

        FillNextPage(CurrentWindow.GetCurrentPage());

        if (this.gameObject.activeInHierarchy && !this.closing)
        {
            ProgressWindow();
        }
    }

    /// <summary>
    /// Passes straight through to the base implementation.
    /// </summary>
    public override void RefreshUI(ChatNodeData chatNode)
    {
        base.RefreshUI(chatNode);
    }

    /// <summary>
    /// Acts on the first cost the player cannot cover. It closes the chat and saves the current
    /// page, then shows a not-enough-currency popup. One popup callback restores the page and calls
    /// ReInit, so CanvasOpening skips the banner. The other asks QuestManager to open the call chat
    /// again at that page. If every cost can be covered, or there is no PopupManager, nothing
    /// happens here.
    /// </summary>
    public override void CannotAffordOption(ChatOptionData optionData)
    {
        PopupManager manager = GameManager.Instance.GetGtComponent<PopupManager>();
        if (manager)
        {
            foreach (ChatCostItem item in optionData.costs)
            {
                //Make sure there is enough
                if (!GameManager.Instance.CheckCost(item.costName, item.costValue))
                {
                    CloseChatUI();
                    // Read after CloseChatUI starts, but the close is an animation, so the window
                    // still holds the same page.
                    string thisCurrentPage = CurrentWindow.GetCurrentPage();
                    manager.PopupNotEnoughCurrency(item.costName, item.costValue,
                        string.Empty,
                        () =>
                        {
                            this.currentPage = thisCurrentPage;
                            this.ReInit();
                        },
                        () =>
                        {
                            QuestManager qm = GameManager.Instance.GetGtComponent<QuestManager>();
                            qm.OpenCallChat(ActiveChatNode, ChatType, thisCurrentPage);
                        }, null);

                    break;
                }
            }
        }
    }

    /// <summary>
    /// notificationWaitTime is how many seconds the banner stays before WaitForNotificationToRing
    /// closes it.
    /// </summary>
    [Serializable]
    public class NotificationPlate
    {
        public gtUIText text;
        public RawImage avatar;
        public float notificationWaitTime = 2.0f;
    }

    /// <summary>
    /// OpenChatUI activates parentTransform. chatBubble stays non-interactable from OpenChatUI
    /// until OpenChatBubbleAnim ends.
    /// </summary>
    [Serializable]
    public class CallerPlate
    {
        public RectTransform parentTransform;
        public gtUIText nameText;
        public gtUIText timeText;
        public RawImage avatar;
        public gtUIText bodyText;
        public gtButton chatBubble;
    }
}
