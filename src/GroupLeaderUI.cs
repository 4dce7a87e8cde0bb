/*
 * Shows the group title on the leader's row. Init passes the row's GroupTab and the group name to
 * GroupTitleUI and then reveals the title, so BaseContactUIItem.Init must already have set the
 * GroupTab. OnEnable shows the title edit control and OnDisable hides the title object.
 * DisableOtherComponentObjects hides the invite, join and contact parts.
 */
using UnityEngine;

[RequireComponent(typeof(GroupMemberUI))]
[RequireComponent(typeof(GroupJoinUI))]
[RequireComponent(typeof(ContactUI))]
[RequireComponent(typeof(BaseContactUIItem))]
[RequireComponent(typeof(GroupInviteUI))]
public class GroupLeaderUI : MonoBehaviour 
{
	// gameobject & caching components (UI only)
	[SerializeField] protected GameObject groupTitleObject;
	[SerializeField] protected GameObject groupTitleEdit;
	[SerializeField] protected GroupTitleUI groupTitle;

	private BaseContactUIItem baseComponent;
	private GroupInviteUI inviteComponent;
	private GroupJoinUI joinComponent;
    private ContactUI contactComponent;

	public BaseContactUIItem Base { get { return baseComponent; } }

    void Awake()
    {
		this.baseComponent = GetComponent<BaseContactUIItem>();
		this.inviteComponent = GetComponent<GroupInviteUI>();
		this.joinComponent = GetComponent<GroupJoinUI>();
        this.contactComponent = GetComponent<ContactUI>();
	}

	private void OnEnable()
    {
		this.groupTitleEdit.SetActive(true);
    }

	private void OnDisable()
    {
		// Hiding the title when the row is disabled means a reused row shows no title until Init
		// runs again.
		this.groupTitleObject.SetActive(false);
    }

	public void Init(string groupName)
	{
		this.groupTitle.Init(this.baseComponent.GroupTab, groupName);
		this.groupTitleObject.SetActive(true);
	}

	public void DisableOtherComponentObjects()
    {
		this.inviteComponent.DisableComponentObjects();
		this.joinComponent.DisableComponentObjects();
        this.contactComponent.DisableComponentObjects();
    }

	public void DisableComponentObjects()
    {
		this.groupTitleEdit.SetActive(false);
    }
}
