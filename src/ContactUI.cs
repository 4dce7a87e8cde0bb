/*
 * Fills the fame and relationship parts of a contact row from an NPC: the follower count, the club
 * sticker, the romantic or business icon, and a relationship progress bar shown only for those
 * contact types. It sits on the same object as BaseContactUIItem and the four group role
 * components, which RequireComponent keeps present, and caches them in Awake. OnEnable shows the
 * sticker, the follower count and the bar, and DisableComponentObjects hides them when a group
 * role uses the row.
 */
using UnityEngine;
using UnityEngine.UI;
using pellaNo.UI;

[RequireComponent(typeof(GroupInviteUI))]
[RequireComponent(typeof(GroupMemberUI))]
[RequireComponent(typeof(BaseContactUIItem))]
[RequireComponent(typeof(GroupJoinUI))]
[RequireComponent(typeof(GroupLeaderUI))]
public class ContactUI : MonoBehaviour 
{
    // sticker objects
    [SerializeField] protected gtImage clubSticker;
    [SerializeField] protected gtImage romanticIcon;
    [SerializeField] protected gtImage businessIcon;
    [SerializeField] protected gtUIText followers;

    // group objects
    [SerializeField] protected gtUIText progressText;
    [SerializeField] protected GameObject progressBar;
    [SerializeField] protected gtImage progressBarFill;

    // romantic icon toggle
    [SerializeField] protected Sprite brokenUpSticker;
    [SerializeField] protected Sprite brokenUpSticker2x;
    [SerializeField] protected Sprite normalRomanceSticker;
    [SerializeField] protected Sprite normalRomanceSticker2x;

    private BaseContactUIItem baseComponent;
	private GroupLeaderUI leaderComponent;
    private GroupJoinUI joinComponent;
    private GroupInviteUI inviteComponent;

    public BaseContactUIItem Base { get { return baseComponent; } }

    void Awake()
    {
        this.baseComponent = GetComponent<BaseContactUIItem>();
		this.leaderComponent = GetComponent<GroupLeaderUI>();
		this.joinComponent = GetComponent<GroupJoinUI>();
        this.inviteComponent = GetComponent<GroupInviteUI>();
    }

    private void OnEnable()
    {
        this.clubSticker.gameObject.SetActive(true);
        this.followers.gameObject.SetActive(true);
        this.progressBar.SetActive(true);
    }

    public void Init(NPC npc)
    {
        double numFollowers = GameManager.Instance.GetGtComponent<FameManager>().GetFollowers(npc.Fame);
        // The follower value is cast to long before formatting, so any fractional part is dropped.
        this.followers.text = gtHelpers.FormatNumber((long)numFollowers);
        this.clubSticker.sprite = GameManager.Instance.GetGtComponent<FameManager>().GetContactClubSprite(npc.Fame);

        // determine if romantic or professional and show appropriate icon
        bool isRomantic = npc.isRomanticContact();
        bool isBusiness = npc.isProfessionalContact();
        
        this.romanticIcon.gameObject.SetActive(isRomantic);
        // A relationship status of -1 switches to the broken-up sprite, using the 2x art when the
        // screen asks for it. Init never switches back; ResetRomanticIcon restores the normal
        // sprite.
        if (npc.RelationshipStatus == -1) { romanticIcon.sprite = gtScreen.Use2xAssets() ? brokenUpSticker2x : brokenUpSticker; }
        
        this.businessIcon.gameObject.SetActive(isBusiness);

        // The bar, text and fill share one condition, so a contact that is neither romantic nor
        // business shows no progress at all.
        this.progressBar.gameObject.SetActive(isRomantic || isBusiness);
        this.progressText.gameObject.SetActive(isRomantic || isBusiness);
        this.progressBarFill.gameObject.SetActive(isRomantic || isBusiness);
        if (isRomantic || isBusiness)
        {
            this.progressText.text = npc.RelationshipPoints.ToString() + "/" + npc.RelationshipPointsTillLevel.ToString();
            // The fill is points over points needed. For example, 30 of 120 gives a fill of 0.25
            // and the text 30/120.
            this.progressBarFill.fillAmount = (float)npc.RelationshipPoints / (float)npc.RelationshipPointsTillLevel;
        }
    }

    public void ResetRomanticIcon()
    {
        this.romanticIcon.sprite = gtScreen.Use2xAssets() ? normalRomanceSticker2x : normalRomanceSticker;
    }

    public void DisableOtherComponentObjects()
    {
        // Hides the leader title edit control and the join and invite buttons, so the row shows
        // its contact content.
        this.leaderComponent.DisableComponentObjects();
        this.joinComponent.DisableComponentObjects();
        this.inviteComponent.DisableComponentObjects();
    }

    public void DisableComponentObjects()
    {
        this.clubSticker.gameObject.SetActive(false);
        this.followers.gameObject.SetActive(false);
        this.progressBar.SetActive(false);
    }
}
