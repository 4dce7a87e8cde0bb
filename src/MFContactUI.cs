/*
 * Fills one leaderboard row for a contact. Init writes the follower count, stores the friend id,
 * switches between player and contact styling and shows the row's panels, and SetPositionChange
 * shows one of three position icons. OnPressed passes the row's list index, id and selection
 * circle to the screen held by the sibling MFBaseUI, and the screen calls SetSelected to turn the
 * circle on or off. Awake fetches that MFBaseUI, so it has to run before Init or OnPressed, which
 * both read Base.
 */
using pellaNo.UI;
using UnityEngine;
using UnityEngine.UI;

public class MFContactUI : MonoBehaviour
{
    [SerializeField]
    private gtUIText followersText = null;

    [SerializeField]
    private GameObject followers = null;

    [SerializeField]
    private GameObject positionIncrease = null;

    [SerializeField]
    private GameObject positionDecrease = null;

    [SerializeField]
    private GameObject positionNeutral = null;

    [SerializeField]
    private GameObject selectCircle = null;

    [SerializeField]
    private gtButton button = null;

    /// <summary>
    /// The screen reaches this field directly after Init to tint the backing image's colour.
    /// </summary>
    [SerializeField]
    public GameObject contactBacking;

    [SerializeField]
    private GameObject playerBacking;

    [SerializeField]
    private GameObject contentBody;

    [SerializeField]
    private GameObject rankPanel;

    [SerializeField]
    private GameObject iconPanel;

    /// <summary>
    /// The player and other colours are swapped between text and select circle: player rows get
    /// white text and a black circle, other rows get black text and a white circle.
    /// </summary>
    private readonly Color TextColorPlayer = Color.white;
    private readonly Color TextColorOther = Color.black;

    private readonly Color SelectCircleColorPlayer = Color.black;
    private readonly Color SelectCircleColorOther = Color.white;

    public string FriendId { get; private set; }
    public MFBaseUI Base { get; private set; }

    private void Awake()
    {
        Base = GetComponent<MFBaseUI>();
    }

    public void Init(double followers, string friendId)
    {
        // "N0" gives group separators and no decimals, e.g. 1234567.8 becomes "1,234,568" where
        // the current culture uses commas.
        followersText.text = followers.ToString("N0");
        FriendId = friendId;
        this.followers.gameObject.SetActive(true);

        button.enabled = true;

        // The player's own row is found by comparing this id with the Player component's PlayerId.
        bool isPlayer = friendId == GameManager.Instance.GetGtComponent<Player>().PlayerId;

        playerBacking.SetActive(isPlayer);
        contactBacking.SetActive(!isPlayer);
        followersText.color = isPlayer ? TextColorPlayer : TextColorOther;

        // The title belongs to the sibling MFBaseUI, so Base must already be set by Awake.
        Base.Title.GetComponent<gtUIText>().color = isPlayer ? TextColorPlayer : TextColorOther;

        selectCircle.GetComponent<gtImage>().color = isPlayer ? SelectCircleColorPlayer : SelectCircleColorOther;
        contentBody.SetActive(true);

        iconPanel.SetActive(true);
        rankPanel.SetActive(true);
    }

    public void SetPositionChange(FameLeaderboard.PositionChange positionChange)
    {
        // Any other value changes nothing, so a reused row keeps whichever icon it showed before.
        switch (positionChange)
        {
            case FameLeaderboard.PositionChange.Increase:
                EnablePositionIcon(positionIncrease);
                break;
            case FameLeaderboard.PositionChange.Decrease:
                EnablePositionIcon(positionDecrease);
                break;
            case FameLeaderboard.PositionChange.Neutral:
                EnablePositionIcon(positionNeutral);
                break;
        }
    }

    public void OnPressed()
    {
        // The screen is told first so it can hide the previously selected circle. If this index is
        // already selected, the screen returns early and the circle is just shown again.
        Base.MostFollowedScreen.MFItemSelected(Base.ListIndex, FriendId, selectCircle);
        selectCircle.SetActive(true);
    }

    /// <summary>
    /// The circle is returned so the caller can remember it and hide it on the next selection.
    /// </summary>
    public GameObject SetSelected(bool selected)
    {
        selectCircle.SetActive(selected);
        return selectCircle;
    }

    private void EnablePositionIcon(GameObject positionIcon)
    {
        // All three icons are hidden first, so only the requested one stays visible.
        positionIncrease.SetActive(false);
        positionDecrease.SetActive(false);
        positionNeutral.SetActive(false);
        positionIcon.SetActive(true);
    }
}
