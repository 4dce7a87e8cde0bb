/*
 * Adds an invite button to a contact row. A press is forwarded to the row's GroupTab along with
 * the friend ID and name from BaseContactUIItem. OnEnable shows the button, and
 * DisableOtherComponentObjects hides the leader, member, join and contact parts so the row takes
 * the invite role.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ContactUI))]
[RequireComponent(typeof(GroupMemberUI))]
[RequireComponent(typeof(BaseContactUIItem))]
[RequireComponent(typeof(GroupJoinUI))]
[RequireComponent(typeof(GroupLeaderUI))]
public class GroupInviteUI : MonoBehaviour 
{
	// gameobject & caching components (UI only)
	[SerializeField] protected Button inviteButton;

	private BaseContactUIItem baseComponent;
	private GroupLeaderUI leaderComponent;
	private GroupMemberUI memberComponent;
	private GroupJoinUI joinComponent;
    private ContactUI contactComponent;

	public BaseContactUIItem Base { get { return baseComponent; } }

    void Awake()
    {
		this.baseComponent = GetComponent<BaseContactUIItem>();
		this.leaderComponent = GetComponent<GroupLeaderUI>();
		this.memberComponent = GetComponent<GroupMemberUI>();
		this.joinComponent = GetComponent<GroupJoinUI>();
        this.contactComponent = GetComponent<ContactUI>();
    }

	private void OnEnable()
    {
		this.inviteButton.gameObject.SetActive(true);
    }

	public void DisableOtherComponentObjects()
    {
		this.leaderComponent.DisableComponentObjects();
		this.memberComponent.DisableComponentObjects();
		this.joinComponent.DisableComponentObjects();
        this.contactComponent.DisableComponentObjects();
    }

	public void DisableComponentObjects()
    {
		this.inviteButton.gameObject.SetActive(false);
    }

    public void OnInviteButton()
    {
        // GroupTab is whatever the base component received in Init, so the row must have been
        // given one for the invite to reach a group.
        this.baseComponent.GroupTab.InviteFriend(this.baseComponent.FriendID, this.baseComponent.ContactName);
    }
}
