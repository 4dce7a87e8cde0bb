/*
 * Gives a contact row the group member role, with a leave button that OnEnable shows and
 * DisableComponentObjects hides. DisableOtherComponentObjects hides the leader title edit control,
 * the invite and join buttons, and the contact stickers and progress. This leaves the base row and
 * the leave button visible.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BaseContactUIItem))]
[RequireComponent(typeof(ContactUI))]
[RequireComponent(typeof(GroupLeaderUI))]
[RequireComponent(typeof(GroupJoinUI))]
[RequireComponent(typeof(GroupInviteUI))]
public class GroupMemberUI : MonoBehaviour 
{
	// gameobject & caching components (UI only)
	[SerializeField] protected Button leaveButton;

	private BaseContactUIItem baseComponent;
	private GroupLeaderUI leaderComponent;
    private GroupInviteUI inviteComponent;
	private GroupJoinUI joinComponent;
    private ContactUI contactComponent;

	public BaseContactUIItem Base { get { return baseComponent; } }

    void Awake()
    {
		this.baseComponent = GetComponent<BaseContactUIItem>();
		this.leaderComponent = GetComponent<GroupLeaderUI>();
        this.inviteComponent = GetComponent<GroupInviteUI>();
		this.joinComponent = GetComponent<GroupJoinUI>();
        this.contactComponent = GetComponent<ContactUI>();
    }

	private void OnEnable()
    {
		this.leaveButton.gameObject.SetActive(true);
    }

	public void DisableOtherComponentObjects()
    {
		this.leaderComponent.DisableComponentObjects();
		this.inviteComponent.DisableComponentObjects();
		this.joinComponent.DisableComponentObjects();
        this.contactComponent.DisableComponentObjects();
    }

	/// <summary>
	/// The invite and join roles call this from their DisableOtherComponentObjects, so the leave
	/// button disappears when the row takes either of those roles.
	/// </summary>
	public void DisableComponentObjects()
    {
		this.leaveButton.gameObject.SetActive(false);
    }
}
