/*
 * Adds a join button to a contact row and sends the row's friend ID, name and krew text to
 * GroupTab.AskToJoin when it is pressed. OnEnable shows the button and DisableComponentObjects
 * hides it. DisableOtherComponentObjects hides the leader, member, invite and contact parts so the
 * row takes the join role.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GroupLeaderUI))]
[RequireComponent(typeof(GroupInviteUI))]
[RequireComponent(typeof(ContactUI))]
[RequireComponent(typeof(BaseContactUIItem))]
[RequireComponent(typeof(GroupMemberUI))]
public class GroupJoinUI : MonoBehaviour 
{
	// gameobject & caching components (UI only)
	[SerializeField] protected Button joinButton;

	private BaseContactUIItem baseComponent;
	private GroupLeaderUI leaderComponent;
	private GroupMemberUI memberComponent;
	private GroupInviteUI inviteComponent;
    private ContactUI contactComponent;

	public BaseContactUIItem Base { get { return baseComponent; } }

    void Awake()
    {
		this.baseComponent = GetComponent<BaseContactUIItem>();
		this.leaderComponent = GetComponent<GroupLeaderUI>();
		this.memberComponent = GetComponent<GroupMemberUI>();
		this.inviteComponent = GetComponent<GroupInviteUI>();
        this.contactComponent = GetComponent<ContactUI>();
	}

	private void OnEnable()
	{
		this.joinButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Each sibling's hide method turns off only its own controls, so the base row and this join
	/// button stay visible.
	/// </summary>
	public void DisableOtherComponentObjects()
	{
		this.leaderComponent.DisableComponentObjects();
		this.memberComponent.DisableComponentObjects();
		this.inviteComponent.DisableComponentObjects();
        this.contactComponent.DisableComponentObjects();
    }

	public void DisableComponentObjects()
	{
		this.joinButton.gameObject.SetActive(false);
	}

    public void OnJoinButton()
    {
		// The row's krew text, set in Init, names the krew the request is for.
		this.baseComponent.GroupTab.AskToJoin(this.baseComponent.FriendID, this.baseComponent.ContactName, this.baseComponent.KrewText.text);
    }
}
