/*
 * Feed notification showing an author headshot, the post text, animated like or follower counts,
 * and hot, trending and viral stickers. Initialize must run before Start, because Start reads the
 * fame info to choose a gain, loss or neutral sound. Update then pushes the latest counts from
 * that shared fame info into the tickers each frame. The headshot texture is requested from
 * HeadshotStudio, released when replaced or destroyed, and any pending load is cancelled on
 * destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using pellaNo.Manager;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.UI;

public class SocialPostNotification : MonoBehaviour
{
	/// <summary>
	/// Object passed in by the caller; Update reads it and writes lastNotifLikeCount back into it.
	/// </summary>
	private FameManager.PostFameInfo postFameInfo;

    [SerializeField]
	private RawImage headshot;

	[SerializeField]
    private gtUIText postContent;

	[SerializeField]
	private ValueTicker likesTicker;

	[SerializeField]
	private ValueTicker followersTicker;

    [SerializeField]
    private GameObject hotSticker;

	[SerializeField]
	private GameObject trendingSticker;

	[SerializeField]
	private GameObject viralSticker;

    private string headshotId;
    private FameManager fameMan;

	// Use this for initialization
	void Start()
	{
		fameMan = GameManager.Instance.GetGtComponent<FameManager>();

		AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
		// Sound plays only while the likes ticker is shown, that is when Initialize was not told
		// to show followers instead.
		if (audioManager != null && likesTicker.gameObject.activeInHierarchy)
		{
            if (postFameInfo.fameAwarded > 0)
            {
                audioManager.PlaySoundById("fame_gain");
            }
            else if (postFameInfo.fameAwarded < 0)
            {
                audioManager.PlaySoundById("fame_loss");
            }
            else
            {
                audioManager.PlaySoundById("feed_update");
            }
		}
	}
	
	// Update is called once per frame
	void Update()
	{
        if (postFameInfo != null)
        {
            // The likes target includes friend likes: 40 awarded plus 5 friends gives 45.
            likesTicker.End = postFameInfo.likesAwarded + postFameInfo.numFriendsLiked;
            followersTicker.End = postFameInfo.followersAwarded;
            if (postFameInfo.likesAwarded != postFameInfo.lastNotifLikeCount)
            {
                postFameInfo.lastNotifLikeCount = postFameInfo.likesAwarded + postFameInfo.numFriendsLiked;
            }

            // Stickers test likesAwarded alone, each against its own threshold, so a count past
            // several thresholds shows each of those stickers.
            hotSticker.SetActive(postFameInfo.likesAwarded >= fameMan.HotThreshold);
			trendingSticker.SetActive(postFameInfo.likesAwarded >= fameMan.TrendingThreshold);
			viralSticker.SetActive(postFameInfo.likesAwarded >= fameMan.ViralThreshold);
        }
	}

    void OnDestroy()
    {
        if (headshot != null)
        {
            ReleaseHeadshotTexture();
        }

        HeadshotStudio headshots = GameManager.Instance.GetGtComponent<HeadshotStudio>();
        if (headshots != null)
        {
            // Cancelling the pending request stops SetHeadshot from being called back after this
            // object is gone.
            headshots.CancelLoadHeadshot(headshotId, SetHeadshot);
        }
    }

	public void Initialize(string headshotId, string postContent, double oldLikes, FameManager.PostFameInfo postFameInfo, bool replaceWithFollowers=false )
	{
		this.postFameInfo = postFameInfo;

		this.headshotId = headshotId;
		// Hidden until SetHeadshot receives a non-null texture.
		headshot.gameObject.SetActive(false);
		if (!string.IsNullOrEmpty(this.headshotId) && headshot != null)
		{
			HeadshotStudio headshots = GameManager.Instance.GetGtComponent<HeadshotStudio>();
            headshots.LoadHeadshot(this.headshotId, SetHeadshot);
		}

		this.postContent.text = postContent;
		// Counts up from oldLikes; Update then moves the end value to include friend likes.
		likesTicker.Initialize(oldLikes, postFameInfo.likesAwarded);
		followersTicker.Initialize(0, postFameInfo.followersAwarded);
		likesTicker.gameObject.SetActive(!replaceWithFollowers);
		followersTicker.gameObject.SetActive(replaceWithFollowers);
	}

	public void HandleNotificationClicked()
	{
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		uiManager.OpenScreen("Feed", null, string.Empty);
	}

    /// <summary>
    /// The old texture is released before the new one is assigned, and a null texture hides the
    /// image.
    /// </summary>
    private void SetHeadshot(Texture2D headshot)
    {
        ReleaseHeadshotTexture();

        if (this.headshot != null)
        {
            this.headshot.texture = headshot;
            if (this.headshot.gameObject != null)
            {
                this.headshot.gameObject.SetActive(headshot != null);
            }
        }
    }

    private void ReleaseHeadshotTexture()
    {
        HeadshotStudio headshotStudio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
        if (headshotStudio != null)
        {
            headshotStudio.ReleaseHeadshot(headshot.texture as Texture2D);
        }
    }
};
