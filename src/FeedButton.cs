/*
 * Extends the feed button so that, after the base class shows the shared callout and saves its
 * visibility flag, the callout shows either a count of new friend posts or a plain marker.
 */
using pellaNo.UI;
using UnityEngine;

public class FeedButton : BottomHUDButton
{
    [SerializeField]
    private GameObject counterCallout;
    [SerializeField]
    private GameObject normalCallout;
    [SerializeField]
    private gtUIText counterText;
    [SerializeField]
    private int calloutFontSize1To9 = 30;
    [SerializeField]
    private int calloutFontSize10Plus = 25;
    public override void ShowCallout()
    {
        base.ShowCallout();
        if (counterCallout == null || normalCallout == null || counterText == null)
        {
            gtLogger.LogError("feed button", "Missing reference for counterCallout/normalCallout/counterText!");
            return;
        }
        var socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
        int numberOfPosts = socialNetwork.NumNewFriendPosts;
        // Exactly one of the two is active: the counter only when there are new friend posts and
        // no new news items. For example, 3 posts and 0 news shows "3", while 3 posts and 1 news
        // shows the plain marker.
        counterCallout.SetActive(numberOfPosts > 0 && socialNetwork.NumNewNewsItems == 0);
        normalCallout.SetActive(numberOfPosts == 0 || socialNetwork.NumNewNewsItems > 0);

        // Counts above 9 are capped at "9+" with the smaller font.
        if (numberOfPosts > 9)
        {
            counterText.fontSize = calloutFontSize10Plus;
            counterText.SetText("9+");
        }
        else
        {
            counterText.fontSize = calloutFontSize1To9;
            counterText.SetText(numberOfPosts.ToString());
        }
    }
}
