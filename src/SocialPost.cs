using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One post in the feed: author, text, image (selfie, news image or video), likes, followers, a
/// project's stars and a link button. The feed sizes its rows from the parts' sizes.
/// </summary>
public class SocialPost : MonoBehaviour
{
    [SerializeField] private Text bodyText = null;
    [SerializeField] private Text secondaryText = null;
    [SerializeField] private GameObject postLayout = null;
    [SerializeField] private GameObject projectStars = null;
    [SerializeField] private int selfieImageSize = 0;
    [SerializeField] private float followersHeight = 0f;
    [SerializeField] private float likesHeight = 0f;
    [SerializeField] private float urlButtonHeight = 0f;
    [SerializeField] private Text likesText = null;
    [SerializeField] private Text followersText = null;
    [SerializeField] private gtButton likeButton = null;

    /// <summary>The post shown.</summary>
    public SocialPostData PostData { get; private set; }

    /// <summary>The selfie image shown, once loaded.</summary>
    public Texture2D PostImage { get; private set; }

    public Text BodyText
    {
        get { return bodyText; }
    }

    public Text SecondaryText
    {
        get { return secondaryText; }
    }

    /// <summary>The size of the body text's area.</summary>
    public Vector2 BodyTextRectSize
    {
        get { return bodyText.rectTransform.rect.size; }
    }

    /// <summary>The object laying out the post's parts.</summary>
    public GameObject PostLayout
    {
        get { return postLayout; }
    }

    public GameObject ProjectStars
    {
        get { return projectStars; }
    }

    /// <summary>The height the post's image takes.</summary>
    public int SelfieImageSize
    {
        get { return selfieImageSize; }
    }

    public float FollowersHeight
    {
        get { return followersHeight; }
    }

    public float LikesHeight
    {
        get { return likesHeight; }
    }

    public float UrlButtonHeight
    {
        get { return urlButtonHeight; }
    }

    /// <summary>
    /// Shows the post with its likes (and the followers the player's own post brought), and its
    /// like button as liked or not.
    /// </summary>
    public void Initialize(SocialPostData post, FameManager fameManager, FeedUI feed)
    {
        PostData = post;
        bodyText.text = post.PostText;
        secondaryText.text = post.SecondaryText;
        secondaryText.gameObject.SetActive(!string.IsNullOrEmpty(post.SecondaryText));
        projectStars.SetActive(post.IsProjectItem);
        // News and videos show no likes (FeedUI.GetItemHeight leaves their likes line out).
        bool showLikes = post.PostType != SocialPostData.PostTypes.NewsMessage && post.VideoData == null;
        likesText.gameObject.SetActive(showLikes);
        likeButton.gameObject.SetActive(showLikes);
        likesText.text = string.Format("{0:N0} Likes", Math.Floor(post.TotalLikes));
        likeButton.interactable = !post.IsLiked;
        followersText.gameObject.SetActive(ShouldShowFollowersText(post));
        followersText.text = string.Format("+{0:N0} Followers", post.FollowersAwarded);
    }

    private void Awake()
    {
        likeButton.onClick.AddListener(OnLikeButtonPressed);
    }

    /// <summary>
    /// The like button: likes the post through the social network the feed shows.
    /// </summary>
    public void OnLikeButtonPressed()
    {
        GameManager.Instance.GetGtComponent<SocialNetwork>().LikePost(PostData);
    }

    /// <summary>
    /// Clears the image before the post is reused; showImage says whether an image area is shown.
    /// </summary>
    public void ResetPostImage(bool showImage)
    {
        PostImage = null;
    }

    /// <summary>
    /// Shows a loaded selfie (SocialNetwork.LoadSelfie's callback).
    /// </summary>
    public void SetSelfieImage(Texture2D selfie)
    {
        PostImage = selfie;
    }

    public void SetNewsImage(Texture2D image)
    {
        PostImage = image;
    }

    /// <summary>
    /// Whether the post shows its followers line.
    /// </summary>
    public bool ShouldShowFollowersText(SocialPostData post)
    {
        // Only the player's own posts bring followers.
        return post.PostType == SocialPostData.PostTypes.PlayerPost && post.FollowersAwarded > 0;
    }
}
