/*
 * Runs a scrollable social feed screen with three filters (global, me, news), pull-to-refresh at
 * the top and pull-for-more at the bottom. A small state machine in feedState tracks whether the
 * feed is uninitialized, filled, empty, dragged past a threshold, or waiting on the server. Filter
 * changes and drag releases go through StartWaitingForPosts, which runs the WaitForGetPosts
 * coroutine. That coroutine asks SocialNetwork for posts, polls until the OnGetPosts event stores
 * them in postsFromServer, then FillFeed filters them into loadedPosts. The scroller reads rows
 * back through GetCount, GetItemHeight and GetItem, which pick one of three pooled prefabs per
 * post. Most members rely on socialNetwork, which Start fetches and subscribes to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using pellaNo;

public class FeedUI : UISceneScreen, gtScrollRectItemCreator
{
	/// <summary>
	/// Feed life cycle. Filled and Empty are resting states, the Dragging states mean a pull has
	/// crossed the refresh threshold and a release will fire a request, and the Waiting states mean
	/// a request is in flight.
	/// </summary>
	private enum FeedState : int
	{
		Unitialized = 0,
		Filled,
		Empty,
		DraggingForNew,
		DraggingForOld,
		WaitingForNew,
		WaitingForOld
	}

	/// <summary>
	/// Refresh reloads the newest posts, More fetches older ones, and Initialize is the first load
	/// after a filter change.
	/// </summary>
	private enum GetFeedType : int
	{
		Refresh = 0,
		More,
		Initialize
	}

	private SocialNetwork socialNetwork;

	/// <summary>
	/// Cast to int to index noFeedMessages, so the order of those three messages must follow the
	/// numeric values of FeedFilter.
	/// </summary>
	private SocialNetwork.FeedFilter currentFilter;

	/// <summary>
	/// Set by OnDragBegin and OnDragEnd. Threshold state changes only happen while it is true, and
	/// the indicator fade-outs stop while it is true.
	/// </summary>
	private bool draggingScroller = false;
	private FeedUI.FeedState feedState = FeedUI.FeedState.Unitialized;
	/// <summary>
	/// State to fall back to when a pull retreats below the refresh threshold before release.
	/// </summary>
	private FeedUI.FeedState prevFeedState = FeedUI.FeedState.Unitialized;

	/// <summary>
	/// Written by the OnGetPosts event handler. A non-null value is what the waiting coroutine
	/// polls for, and it is reset to null after each wait.
	/// </summary>
	private List<SocialPostData> postsFromServer;
	/// <summary>
	/// The running wait coroutine, or null when idle. It is kept so a new request can stop the old
	/// one.
	/// </summary>
	private IEnumerator waitingForPosts;
	/// <summary>
	/// Posts actually displayed, after expired or hidden news items are dropped. This is the
	/// scroller's data source.
	/// </summary>
	private List<SocialPostData> loadedPosts;

	[SerializeField]
	private SocialPost postPrefab;
	[SerializeField]
	private SocialPost imagePostPrefab;
	[SerializeField]
	private SocialPost videoPostPrefab;
	[SerializeField]
	private gtScrollRect feedScroller;
	[SerializeField]
	private pellaNo.UI.gtUIText noFeedText;
	[SerializeField]
	private pellaNo.UI.gtUIText refreshText;
	[SerializeField]
	private pellaNo.UI.gtUIText moreText;
	[SerializeField]
	private GameObject feedContainer;
	[SerializeField]
	private pellaNo.UI.gtToggle newsButton;
	[SerializeField]
	private GameObject newsCallout;
	[SerializeField]
	private GameObject homeCallout;
	[SerializeField]
	private pellaNo.UI.gtUIText homeCalloutText;
	/// <summary>
	/// Pool keys registered in Start. GetItemString returns one of these for each post, and it must
	/// match the prefab that GetItemObject measures.
	/// </summary>
	private const string feedItem = "feedItem";
	private const string selfieItem = "selfieItem";
	private const string videoItem = "videoItem";

	/// <summary>
	/// A friend count of 1 to 9 is shown as the number at this size. Counts above 9 show "9+" at
	/// calloutFontSize10Plus.
	/// </summary>
	[SerializeField]
	private int calloutFontSize1To9 = 30;
	[SerializeField]
	private int calloutFontSize10Plus = 25;
	[SerializeField]
	private TweenPositionTransforms feedTween;

	/// <summary>
	/// Pull distances in content units. Past 30 the indicator appears and fades in linearly across
	/// the next 70 units; past 100 a release fires a request.
	/// </summary>
	private readonly float dragStartThreshold = 30.0f;
	private readonly float dragRefreshThreshold = 100.0f;
	private readonly string[] noFeedMessages = { "No posts yet. Add friends on Facebook to see their posts!",
	                                              "No posts yet. Post a selfie to start filling your feed!",
	                                              "No news right now. Check back soon for the latest Star Sisters news!" };

	/// <summary>
	/// Set when Start opens directly on the news tab. While it is true, choosing the global filter
	/// leaves the home callout and the friend post count alone. The news filter clears it.
	/// </summary>
	private bool openToNewsFeed = false;

    public override string ScreenName
	{
		get
		{
			return "Feed";
		}
	}

	protected override void HandleUICloseEvent(string openingScreen = "")
	{
		Shutdown();
	}

	public override void OnUICanvasScreenClosed(string canvasScreenName)
	{
		base.OnUICanvasScreenClosed(canvasScreenName);
		UpdateBottomHudOkButton();
	}

	/// <summary>
	/// Undoes what Start changed: shows the ad again and re-enables multi-touch.
	/// </summary>
	protected override void Shutdown()
	{
        base.Shutdown();
        AdManager adManager = GameManager.Instance.GetGtComponent<AdManager>();
        adManager.ShowMoPubAd();

        Input.multiTouchEnabled = true;
	}

    /// <summary>
    /// Filter names are matched case-insensitively. An empty or unknown name only logs a warning.
    /// </summary>
    public void OnFeedFilterClicked(string filter)
    {
        if (!string.IsNullOrEmpty (filter)) {
            filter = filter.ToLower ();
            switch (filter) {
                case "global":
                    // Shows the refresh header at full opacity and lays out the scroller with it
                    // included while the new filter loads.
                    refreshText.Alpha = 1.0f;
                    SetFeedFilter (SocialNetwork.FeedFilter.Global);
                    RectTransform[] rects = new RectTransform[] { refreshText.GetComponent<RectTransform> () };
                    feedScroller.RefreshContainer (rects, true);
                    refreshText.gameObject.SetActive (true);
                    // Friend posts count as seen only if the screen was not just opened onto the
                    // news tab.
                    if (!openToNewsFeed) {
                        socialNetwork.NumNewFriendPosts = 0;
                        homeCallout.SetActive (false);
                    }
                    break;
                case "me":
                    refreshText.Alpha = 1.0f;
                    SetFeedFilter (SocialNetwork.FeedFilter.Me);
                    RectTransform[] rectsAgain = new RectTransform[] { refreshText.GetComponent<RectTransform> () };
                    feedScroller.RefreshContainer (rectsAgain, true);
                    refreshText.gameObject.SetActive (true);
                    break;
                case "news":
                    // Stops any in-flight load before switching. The news view hides the refresh
                    // header and lays out without it.
                    if (waitingForPosts != null) {
                        StopCoroutine (waitingForPosts);
                    }
                    newsCallout.SetActive (false);
                    refreshText.Alpha = 0.0f;
                    SetFeedFilter (SocialNetwork.FeedFilter.News);
                    noFeedText.text = noFeedMessages [(int)currentFilter];
                    refreshText.gameObject.SetActive (false);
                    feedScroller.RefreshContainer (null, false);
                    //check to see if one of our news items is new.
                    VariableTable gtComp = GameManager.Instance.GetGtComponent<VariableTable> ();

                    // Each news item that is live and not yet seen is marked seen under its id.
                    // The brand view counter and analytics event fire at most once per click, for
                    // the first featured item found. For example, PostTime 1000 with LifeTime 60
                    // counts as live for times 1000 through 1059.
                    bool brandTracked = false;
                    foreach (SocialPostData post in socialNetwork.NewsItems) {
                        if (post.PostTime <= gtTime.SecondsSince1970 () && (gtTime.SecondsSince1970 () < ((uint)post.PostTime + post.LifeTime))) {
                            // A stored 0 means unseen. Setting it to 1 makes later clicks skip the
                            // item.
                            if (gtComp.GetValue (post.Id) == 0) {
                                gtComp.SetValue (post.Id, 1);
                                if (!brandTracked && post.IsFeaturedNewsItem) {
                                    VariableTable table = GameManager.Instance.GetGtComponent<VariableTable> ();
                                    table.SetValue ("usw_views", table.GetValue ("usw_views") + 1);
                                    AnalyticsManager amComp = GameManager.Instance.GetGtComponent<AnalyticsManager> ();
                                    Dictionary<string, object> dict = new Dictionary<string, object> ();
                                    amComp.AddPlayerData (dict);
                                    amComp.LogEvent ("usw_views", "ECO", "BRAND", null, GameManager.Instance.GetGtComponent<Player> ().Data.CurrentLevel, table.GetValue ("usw_views"), dict);
                                    brandTracked = true;
                                }
                            }
                        }
                    }

                    // Opening the news tab consumes the new-news count.
                    socialNetwork.NumNewNewsItems = 0;
                    openToNewsFeed = false;
                    break;
                default:
                    gtLogger.LogWarning ("Trying to use invalid feed filter: " + filter);
                    break;
            }
        } else {
            gtLogger.LogWarning ("Trying to use invalid feed filter: " + filter);
        }
    }

    /// <summary>
    /// Does nothing unless the filter changes or force is set. The Android share callback runs on
    /// every call regardless.
    /// </summary>
    public void SetFeedFilter (SocialNetwork.FeedFilter filter, bool force = false)
    {
        if (CustomAndroidUtils.Instance != null)
        {
            CustomAndroidUtils.Instance.CallImageShareCallback();
        }

        // Clears rows, jumps to the top (normalized y of 1) and kills momentum. It then sets
        // DraggingForNew so that GetNewestPosts, which runs synchronously on the coroutine's first
        // step, accepts the request.
        if (filter != currentFilter || force) {
            ClearFeed ();
            feedScroller.normalizedPosition = new Vector2 (feedScroller.normalizedPosition.x, 1);
            feedScroller.velocity = Vector2.zero;
			currentFilter = filter;
			feedState = FeedState.DraggingForNew;
			StartWaitingForPosts (true, GetFeedType.Initialize);
        }
	}

	/// <summary>
	/// Subscribes to post delivery and registers the three prefabs as pools. It then picks the
	/// opening tab: news if there are new news items and the feed was opened from the HUD,
	/// otherwise a forced global load.
	/// </summary>
	protected override void Start()
	{
        base.Start();
		socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
		socialNetwork.OnGetPosts += OnGetPostsFromServer;
        GameManager.Instance.GetGtComponent<NPCManager>().UpdateSocialFriends();

        UpdateBottomHudOkButton();

        Dictionary<string, GameObject> uiDictionary = new Dictionary<string, GameObject>();
        uiDictionary.Add(feedItem, postPrefab.gameObject);
        uiDictionary.Add(selfieItem, imagePostPrefab.gameObject);
        uiDictionary.Add(videoItem, videoPostPrefab.gameObject);
        feedScroller.SetItemPools(uiDictionary);

        // On the news path the home callout shows the pending friend count. For example, 4 shows
        // "4" at size 30, and 12 shows "9+" at size 25.
        if (socialNetwork.NumNewNewsItems > 0 && socialNetwork.OpenFeedFromHud)
        {
            if (socialNetwork.NumNewFriendPosts > 0)
            {
                homeCallout.SetActive(true);
                if (socialNetwork.NumNewFriendPosts > 9)
                {
                    homeCalloutText.fontSize = calloutFontSize10Plus;
                    homeCalloutText.SetText("9+");
                }
                else
                {
                    homeCalloutText.fontSize = calloutFontSize1To9;
                    homeCalloutText.SetText(socialNetwork.NumNewFriendPosts.ToString());
                }
            }
            // Selecting the news toggle opens the news tab. openToNewsFeed keeps the friend count
            // intact until that tab is viewed.
            openToNewsFeed = true;
            newsButton.isOn = true;
        }
        else
        {
            SetFeedFilter(SocialNetwork.FeedFilter.Global, true);
            socialNetwork.NumNewFriendPosts = 0;
            homeCallout.SetActive(false);
            if (socialNetwork.NumNewNewsItems>0) {
                newsCallout.SetActive(true);
            }
        }

        // After the first open, later opens take the news path whenever news is pending, unless
        // another part of the program clears this flag.
        socialNetwork.OpenFeedFromHud = true;

        // Multi-touch stays off while the feed is open and is restored in Shutdown.
        Input.multiTouchEnabled = false;
    }

	void OnDestroy()
	{
        // Unsubscribes so SocialNetwork no longer calls into this destroyed screen, then hides the
        // HUD OK button.
        socialNetwork.OnGetPosts -= OnGetPostsFromServer;
        BottomHUD.UpdateOkButton(false, "OK");
    }

    void UpdateBottomHudOkButton()
    {
        // The OK button acts as back, which closes the screen. OnUICanvasScreenClosed reapplies
        // this after an overlaying screen closes.
        BottomHUD.UpdateOkButton(true, "OK", buttonCallback: OnBackClicked);
    }

    public override void AndroidClose()
    {
        OnBackClicked();
    }

    void OnBackClicked()
    {
        HandleUICloseEvent();
    }

	public void OnDragBegin()
	{
		draggingScroller = true;
	}

	/// <summary>
	/// A release starts a request only if OnScrollValueChanged moved the state into a Dragging
	/// state, that is, only if the pull passed the refresh threshold.
	/// </summary>
	public void OnDragEnd()
	{
		draggingScroller = false;
		if (feedState == FeedState.DraggingForNew)
		{
            StartWaitingForPosts(true, GetFeedType.Refresh);
        }
		else if (feedState == FeedState.DraggingForOld)
		{
            StartWaitingForPosts(true, GetFeedType.More);
        }
	}

    /// <summary>
    /// pos is the content's y offset. It goes negative when pulled down past the top and exceeds
    /// posMax when pulled up past the bottom. For example, with content 1000 high and a 600
    /// viewport, posMax is 400, so the more indicator appears past 430 and arms past 500. Waiting
    /// states match neither branch, so indicators freeze during a request.
    /// </summary>
    public void OnScrollValueChanged()
    {
        if (feedState == FeedState.Unitialized)
            return;

        var pos = feedScroller.content.anchoredPosition.y;
        var posMax = feedScroller.content.rect.height - ((RectTransform)feedScroller.transform).rect.height;

        // Top of content is 0, everything below is negative.
        if (feedState == FeedState.DraggingForNew || feedState == FeedState.Filled || feedState == FeedState.Empty)
        {
            // Past minimum threshold?
            if (pos < -dragStartThreshold)
            {
                if (!refreshText.gameObject.activeSelf && draggingScroller)
                {
                    RectTransform[] rects = new RectTransform[] { refreshText.GetComponent<RectTransform>() };
                    feedScroller.RefreshContainer(rects, true);
                    refreshText.gameObject.SetActive(true);
                }

                // Update fade and parenting.
                refreshText.Alpha = Mathf.Clamp01((Mathf.Abs(pos) - dragStartThreshold) / (dragRefreshThreshold - dragStartThreshold));
                // The header tracks the content so it moves with the pull.
                refreshText.rectTransform.anchoredPosition = feedScroller.content.anchoredPosition;

                if (draggingScroller)
                {
                    if (pos < -dragRefreshThreshold)
                    {
                        // The prior state is saved only on entry, so backing off restores Filled
                        // or Empty rather than DraggingForNew.
                        if (feedState != FeedState.DraggingForNew)
                        {
                            prevFeedState = feedState;
                            feedState = FeedState.DraggingForNew;
                        }
                        refreshText.text = "Release to Refresh";
                    }
                    else
                    {
                        if (feedState == FeedState.DraggingForNew)
                        {
                            feedState = prevFeedState;
                        }
                        refreshText.text = "Pull to Refresh";
                    }
                }
            }
            else if (refreshText.gameObject.activeSelf && feedState != FeedState.DraggingForNew)
            {
                refreshText.gameObject.SetActive(false);
                feedScroller.RefreshContainer(null, false);
            }
        }

        // Pull-for-more is only possible from Filled or while already armed, so an empty feed
        // cannot request older posts.
        if (feedState == FeedState.DraggingForOld || feedState == FeedState.Filled)
        {
            if (pos > posMax + dragStartThreshold)
            {
                if (!moreText.gameObject.activeSelf && draggingScroller)
                {
                    moreText.gameObject.SetActive(true);
                }

                // Update fade and parenting.
                moreText.Alpha = Mathf.Clamp01((Mathf.Abs(pos) - dragStartThreshold - posMax) / (dragRefreshThreshold - dragStartThreshold));
                // Places the more indicator just below the bottom edge of the content.
                moreText.rectTransform.anchoredPosition = new Vector2(feedScroller.content.anchoredPosition.x, feedScroller.content.anchoredPosition.y - feedScroller.content.sizeDelta.y);

                if (draggingScroller)
                {
                    if (pos > (posMax + dragRefreshThreshold))
                    {
                        if (feedState != FeedState.DraggingForOld)
                        {
                            prevFeedState = feedState;
                            feedState = FeedState.DraggingForOld;
                        }
                        moreText.text = "Release for More";
                    }
                    else
                    {
                        if (feedState == FeedState.DraggingForOld)
                        {
                            feedState = prevFeedState;
                        }
                        moreText.text = "Pull for More";
                    }
                }
            }
            else if (moreText.gameObject.activeSelf && feedState != FeedState.DraggingForOld)
            {
                moreText.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Accepts a request only from Unitialized or DraggingForNew, and passes true as the second
    /// argument only in the DraggingForNew case. Moving to WaitingForNew blocks repeat requests
    /// until the coroutine settles the state.
    /// </summary>
    public void GetNewestPosts()
    {
        if (feedState != FeedState.Unitialized && feedState != FeedState.DraggingForNew)
            return;

        bool filterNotClean = (feedState == FeedState.DraggingForNew);

        feedState = FeedState.WaitingForNew;
        socialNetwork.GetLatestPosts(currentFilter, filterNotClean);
    }

    /// <summary>
    /// Runs only after a pull past the bottom threshold. WaitingForOld then blocks repeats.
    /// </summary>
    public void GetOlderPosts()
    {
        if (feedState != FeedState.DraggingForOld)
            return;

        feedState = FeedState.WaitingForOld;
        socialNetwork.GetOlderPosts(currentFilter);
    }

    /// <summary>
    /// Only stores the list. WaitForGetPosts polls for it.
    /// </summary>
    void OnGetPostsFromServer(List<SocialPostData> posts)
    {
        postsFromServer = posts;
    }

    /// <summary>
    /// Snapshots the current posts so the result can be compared with them afterwards. An Empty
    /// feed always requests the newest posts, even when More was asked for.
    /// </summary>
    IEnumerator WaitForGetPosts(bool cleanRefresh, GetFeedType getType)
    {
        float timeWaited = 0;
        List<SocialPostData> startingPosts = socialNetwork.GetCurrentFeedPosts(currentFilter);
        noFeedText.gameObject.SetActive(false);
        if (feedState == FeedState.Empty || getType == GetFeedType.Refresh || getType == GetFeedType.Initialize)
        {
            GetNewestPosts();

            if (!refreshText.gameObject.activeSelf)
            {
                refreshText.Alpha = 1.0f;
                refreshText.gameObject.SetActive(true);
            }

            refreshText.text = getType == GetFeedType.Initialize ? "Getting Posts..." : "Refreshing Posts...";
            // Moves the header into the content as its first child at y 0, so it scrolls like a
            // top row.
            refreshText.transform.SetParent(feedScroller.content);
            refreshText.transform.SetAsFirstSibling();
            refreshText.rectTransform.anchoredPosition = new Vector2(refreshText.rectTransform.anchoredPosition.x, 0);

            // On refresh, offsets the content by the header's height. The cleanup at the end of
            // this coroutine subtracts the same amount.
            if (getType == GetFeedType.Refresh)
            {
                feedScroller.content.anchoredPosition = new Vector2(feedScroller.content.anchoredPosition.x,
                                                                    feedScroller.content.anchoredPosition.y + refreshText.rectTransform.rect.height);
            }

        }
        else
        {
            GetOlderPosts();

            moreText.text = "Getting More Posts...";
            moreText.transform.SetParent(feedScroller.content);
            moreText.transform.SetAsLastSibling();
            RectTransform[] rects = new RectTransform[] { moreText.GetComponent<RectTransform>() };
            feedScroller.RefreshContainer(rects, false);
            moreText.gameObject.SetActive(true);
        }

        // Polls once per frame for up to 10 seconds. It exits once posts have arrived and, for
        // Refresh, the content has settled at or above the top; for More, at or below the bottom
        // end; for Initialize, at once. The result therefore waits for the user to let go.
        while (timeWaited < 10.0f)
        {
            timeWaited += Time.deltaTime;
            float yPos = feedScroller.content.anchoredPosition.y;
            float yHeight = feedScroller.content.rect.height - ((RectTransform)feedScroller.transform).rect.height;
            if (postsFromServer != null
                && ((getType == GetFeedType.Refresh && (Mathf.Abs(yPos) < 1 || yPos > 0))
                    || (getType == GetFeedType.More && (Mathf.Abs(yPos - yHeight) < 1 || yPos < yHeight))
                    || getType == GetFeedType.Initialize))
            {
                break;
            }

            yield return null;
        }

        NetworkManager networkManager = GameManager.Instance.GetGtComponent<NetworkManager>();
        // The loop's own cap is 10 seconds. The error path is chosen by comparing the elapsed time
        // with the network manager's normal request timeout.
        if (timeWaited >= networkManager.normalRequestTimeout)
        {
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Error",
                                                                "Request has timed out. Unable to complete request.",
                                                                "Ok", null, "popup_generic", true);
            if (getType == GetFeedType.Refresh)
            {
                refreshText.text = "Error Loading New Posts!";
            }
            else
            {
                moreText.text = "Error Loading More Posts!";
            }

            RenderEmptyFeed();
            postsFromServer = null;
            waitingForPosts = null;
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            // Initialize always redraws and plays the entry tween. Otherwise lists differ if their
            // counts differ or any Id differs at the same index. For example, a snapshot of
            // [a,b,c] against a server list of [x,a,b] differs at index 0 and triggers a fill.
            bool postListsMatch = true;
            if (getType == GetFeedType.Initialize || startingPosts == null)
            {
                postListsMatch = false;
                if (getType == GetFeedType.Initialize)
                {
                    feedTween.Play();
                }
            }
            else if (postsFromServer.Count != startingPosts.Count)
            {
                postListsMatch = false;
            }
            else
            {
                for (int i = 0; i < postsFromServer.Count; ++i)
                {
                    if (postsFromServer[i].Id != startingPosts[i].Id)
                    {
                        postListsMatch = false;
                        break;
                    }
                }
            }

            if (!postListsMatch)
            {
                FillFeed(cleanRefresh);
                if (getType == GetFeedType.Refresh)
                {
                    refreshText.text = "Posts Refreshed!";
                }
                else
                {
                    moreText.text = "Posts Retrieved!";
                    moreText.transform.SetAsLastSibling();
                }
            }
            else
            {
                if (getType == GetFeedType.Refresh)
                {
                    refreshText.text = "No New Posts!";
                }
                else
                {
                    moreText.text = "No More Posts!";
                }
            }


            yield return new WaitForSeconds(0.5f);
        }

        // Fades the indicator by 0.05 per frame, about 20 frames from full, stopping early if a
        // new drag starts. It then returns the indicator to the scroller root with top-center
        // anchors, hides it and lays out again. For refresh, the header offset is also undone.
        if (getType == GetFeedType.Refresh || getType == GetFeedType.Initialize)
        {
            while (refreshText.Alpha > 0 && !draggingScroller)
            {
                refreshText.Alpha -= 0.05f;
                yield return new WaitForEndOfFrame();
            }
            refreshText.transform.SetParent(feedScroller.transform);
            refreshText.transform.SetAsFirstSibling();
            refreshText.rectTransform.anchorMax = new Vector2(0.5f, 1);
            refreshText.rectTransform.anchorMin = new Vector2(0.5f, 1);
            refreshText.gameObject.SetActive(false);
            feedScroller.RefreshContainer(null, false);
            feedScroller.content.anchoredPosition = new Vector2(feedScroller.content.anchoredPosition.x,
                feedScroller.content.anchoredPosition.y - refreshText.rectTransform.rect.height);
        }
        else
        {
            while (moreText.Alpha > 0 && !draggingScroller)
            {
                moreText.Alpha -= 0.05f;
                yield return new WaitForEndOfFrame();
            }

            moreText.transform.SetParent(feedScroller.transform);
            moreText.transform.SetAsLastSibling();
            moreText.rectTransform.anchorMax = new Vector2(0.5f, 1);
            moreText.rectTransform.anchorMin = new Vector2(0.5f, 1);
            moreText.gameObject.SetActive(false);
            feedScroller.RefreshContainer(null, false);
        }

        // The feed counts as Filled if either the new or the snapshot list had posts. Otherwise it
        // shows the empty message.
        if ((postsFromServer != null && postsFromServer.Count > 0) ||
            (startingPosts != null && startingPosts.Count > 0))
        {
            feedState = FeedState.Filled;
        }
        else
        {
            RenderEmptyFeed();
        }

        // Marks the wait idle and discards the response so the next wait cannot read stale posts.
        waitingForPosts = null;
        postsFromServer = null;
    }

    /// <summary>
    /// Clears rows and shows the filter-specific empty message. Setting Empty makes the next
    /// request fetch the newest posts.
    /// </summary>
    void RenderEmptyFeed()
    {
        ClearFeed();
        postsFromServer = null;
        feedState = FeedState.Empty;
        noFeedText.text = noFeedMessages[(int)currentFilter];
        noFeedText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Non-news posts are always kept. A news post is kept only while now lies from PostTime to
    /// PostTime + LifeTime inclusive, and only if it is not hidden for the player's sex:
    /// ShowToGender 0 hides it from boys, 1 hides it from girls, and any other value shows it to
    /// everyone.
    /// </summary>
    void FillFeed(bool clearFeed)
    {
        if (postsFromServer == null || postsFromServer.Count == 0)
        {
            RenderEmptyFeed();
            return;
        }

        if (clearFeed)
        {
            ClearFeed();
        }
        noFeedText.gameObject.SetActive(false);

        // Reuses the list instance, so the scroller keeps reading the same object.
        if (loadedPosts == null)
        {
            loadedPosts = new List<SocialPostData>();
        }
        else
        {
            loadedPosts.Clear();
        }

        foreach (SocialPostData post in postsFromServer)
        {
            if (post.PostType == SocialPostData.PostTypes.NewsMessage)
            {
                //check to see if news items have expired
                if (gtTime.SecondsSince1970() >= post.PostTime &&
                    (gtTime.SecondsSince1970() <= ((uint)post.PostTime + post.LifeTime)))
                {
                    Player.SexType playerSex = GameManager.Instance.GetGtComponent<Player>().Sex;

                    //check to see if this news item is hidden for the player's sex
                    if (!((post.ShowToGender == 0 && playerSex == Player.SexType.boy) ||
                        (post.ShowToGender == 1 && playerSex == Player.SexType.girl)))
                    {
                        loadedPosts.Add(post);
                    }
                }
            }
            else
            {
                loadedPosts.Add(post);
            }
        }

        // If filtering removed every post, the empty text appears, but feedState is left
        // unchanged.
        if (loadedPosts.Count == 0)
        {
            noFeedText.gameObject.SetActive(true);
        }
        // Lays out the scroller with the refresh header included. The coroutine later fades the
        // header and removes it.
        RectTransform[] rects = new RectTransform[] { refreshText.GetComponent<RectTransform>() };
        feedScroller.RefreshContainer(rects, true);
        refreshText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only one wait runs at a time. A running one is stopped, both indicators are returned hidden
    /// to the scroller root, and any received posts are dropped so the new wait does not take the
    /// old response.
    /// </summary>
    void StartWaitingForPosts(bool cleanRefresh, GetFeedType getType)
	{
		if (waitingForPosts != null)
		{
			StopCoroutine(waitingForPosts);

            refreshText.transform.SetParent(feedScroller.transform);
            refreshText.transform.SetAsFirstSibling();
            refreshText.rectTransform.anchorMax = new Vector2(0.5f, 1);
            refreshText.rectTransform.anchorMin = new Vector2(0.5f, 1);
            refreshText.gameObject.SetActive(false);

            moreText.transform.SetParent(feedScroller.transform);
            moreText.transform.SetAsLastSibling();
            moreText.rectTransform.anchorMax = new Vector2(0.5f, 1);
            moreText.rectTransform.anchorMin = new Vector2(0.5f, 1);
            moreText.gameObject.SetActive(false);

            postsFromServer = null;
		}

		waitingForPosts = WaitForGetPosts(cleanRefresh, getType);
		StartCoroutine(waitingForPosts);
	}

    /// <summary>
    /// Cancels pending selfie downloads, then empties the displayed list. No relayout happens here.
    /// </summary>
    void ClearFeed()
    {
        socialNetwork.CancelPendingSelfieLoads();
        if (loadedPosts != null)
        {
            loadedPosts.Clear();
        }
    }

    #region gtScrollRectItemCreator implementation

    /// <summary>
    /// Returns 0 before the first fill.
    /// </summary>
    public int GetCount()
    {
        if (loadedPosts != null)
        {
            return loadedPosts.Count;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Measures from the prefab for the post's type, not from a pooled instance. It adds the
    /// variable parts to the prefab's base height and subtracts rows the post hides. For example,
    /// base 400 with a news image of height 300 against a selfie size of 500 gives 200 before text
    /// is added.
    /// </summary>
    public float GetItemHeight(int index)
    {
        SocialPostData post = loadedPosts[index];
        SocialPost item = GetItemObject(loadedPosts[index]).GetComponent<SocialPost>();

        float containerSpacing = item.GetComponent<VerticalLayoutGroup>().spacing;
        float postSpacing = item.PostLayout.GetComponent<VerticalLayoutGroup>().spacing;
        float totalHeight = item.GetComponent<RectTransform>().rect.height;

        bool hasPostText = !string.IsNullOrEmpty(post.PostText);
        bool hasLink = !string.IsNullOrEmpty(post.ExternalLink);

        // We handle news item images differently since they're not square.
        if (post.PostType == SocialPostData.PostTypes.NewsMessage &&
            !string.IsNullOrEmpty(post.PostImageURL))
        {
            totalHeight +=  (post.NewsItemHeight - item.SelfieImageSize);
        }

        if (hasPostText)
        {
            // Preferred text height at the body rect's width, so wrapped lines are counted.
            var settings = item.BodyText.GetGenerationSettings(new Vector2(item.BodyTextRectSize.x, 0));
            totalHeight += item.BodyText.cachedTextGenerator.GetPreferredHeight(post.PostText, settings);
        }
        if (hasLink)
        {
            // Spacing is added only when another element sits above the link.
            totalHeight += item.UrlButtonHeight + (hasPostText ? postSpacing : 0f);
        }
        if (!string.IsNullOrEmpty(post.SecondaryText))
        {
            var settings = item.SecondaryText.GetGenerationSettings(new Vector2(item.BodyTextRectSize.x, 0));
            float secondaryTextHeight = item.SecondaryText.cachedTextGenerator.GetPreferredHeight(post.SecondaryText, settings);
            totalHeight += secondaryTextHeight + ((hasLink || hasPostText) ? postSpacing : 0f);
        }
        if (post.IsProjectItem)
        {
            totalHeight += item.ProjectStars.GetComponent<RectTransform>().rect.height + containerSpacing;
        }
        if (!item.ShouldShowFollowersText(post))
        {
            totalHeight -= item.FollowersHeight + containerSpacing;
        }
        if (post.PostType == SocialPostData.PostTypes.NewsMessage || post.VideoData != null)
        {
            totalHeight -= item.LikesHeight + containerSpacing;
        }

        return totalHeight;
    }

    /// <summary>
    /// Pooled items are rebound only when they hold a different post. The old post's pending load
    /// is cancelled first, and its image is unloaded only if it was a plain image post, not a video
    /// or news post.
    /// </summary>
    public GameObject GetItem(gtScrollRect scrollRect, int index)
    {
        FameManager fMan = GameManager.Instance.GetGtComponent<FameManager>();
        SocialPostData post = loadedPosts[index];
        SocialPost item = feedScroller.GetPooledItem(GetItemString(post)).GetComponent<SocialPost>();

        if (item.PostData != post)
        {
            if (item.PostData != null)
            {
                socialNetwork.CancelLoad(item.PostData, item.SetSelfieImage);
                if (item.PostImage != null && item.PostData.VideoData == null && item.PostData.PostType != SocialPostData.PostTypes.NewsMessage)
                {
                    socialNetwork.UnloadSelfie(item.PostImage);
                }
            }

            bool isNewsPost = post.PostType == SocialPostData.PostTypes.NewsMessage;
            item.ResetPostImage(!isNewsPost);
            item.Initialize(post, fMan, this);

            bool hasImage = !string.IsNullOrEmpty(post.PostImageURL);
            bool hasVideo = post.VideoData != null;
            // News images come only from the icon cache; nothing is downloaded here. Other image
            // posts without video request their picture asynchronously.
            if (isNewsPost && !hasVideo)
            {
                CustIconCache gtComp = GameManager.Instance.GetGtComponent<CustIconCache>();
                if (gtComp != null && hasImage)
                {
                    // Let's try to get cached news item.
                    Sprite newsCachedTexture = gtComp.GetIconFromCache(post.PostImageURL);
                    if (newsCachedTexture != null)
                    {
                        item.SetNewsImage(newsCachedTexture.texture);
                    }
                }
            }
            else if (hasImage && !hasVideo)
            {
                //get the image from the server
                socialNetwork.LoadSelfie(post, item.SetSelfieImage);
            }
           
        }
        return item.gameObject;
    }

    /// <summary>
    /// Video is checked before image, so a video post with an image URL uses the video pool. The
    /// order must match GetItemObject so that measured heights fit the pooled prefab.
    /// </summary>
    private string GetItemString(SocialPostData post)
    {
        if (IsVideoItem(post)) return videoItem;
        if (IsSelfieItem(post)) return selfieItem;
        return feedItem;
    }

    private GameObject GetItemObject(SocialPostData post)
    {
        if (IsVideoItem(post)) return videoPostPrefab.gameObject;
        if (IsSelfieItem(post)) return imagePostPrefab.gameObject;
        return postPrefab.gameObject;
    }

    /// <summary>
    /// A GigPost uses the image layout even without an image URL.
    /// </summary>
    private bool IsSelfieItem(SocialPostData post)
    {
        if (!string.IsNullOrEmpty(post.PostImageURL)
            || post.PostType == SocialPostData.PostTypes.GigPost) return true;
        return false;
    }

    private bool IsVideoItem(SocialPostData post)
    {
        if (post.VideoData != null) return true;
        return false;
    }

    #endregion
}
