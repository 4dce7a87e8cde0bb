/*
 * Drives the group tab of the social screen through three pages: friends' groups to ask to join,
 * the current group's roster, and friends to invite. currentPage selects the page.
 * UpdateGroupPage, called by SetupDisplay and subscribed in Start to the group manager's update
 * event, falls back to the pre-group page whenever no group is joined and otherwise redraws the
 * current page. The friend lists are rebuilt into contactList and drawn through the contacts
 * screen scroller, with HandleOnContactSetActive filling each row object by position. The roster
 * is drawn from pooled objects under groupContent. Join, rename, invite and remove actions each
 * confirm with a popup before calling the group manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroupTab : MonoBehaviour
{
    public enum GroupPage
    {
        PreGroup,
        Group,
        Invite
    }

    /// <summary>
    /// One row of the contacts scroller: the friend's display name, id and group name.
    /// </summary>
    public struct ContactData
    {
        public string name;
        public string id;
        public string groupName;
    }

    [SerializeField]
    private ContactsScreen contactsScreen;
    [SerializeField]
    private GameObject startKrewButton;
    [SerializeField]
    private GroupInviteButton groupInviteButtonPrefab;
    [SerializeField]
    private GameObject gigCountIcon;
    [SerializeField]
    private pellaNo.UI.gtUIText gigCount;
    [SerializeField]
    private Transform groupContent;
    [SerializeField]
    private GameObject groupScroller;

    private SocialManager socialManager;
    private NPCManager npcManager;
    private GroupManager groupManager;
    private GroupPage currentPage;

    private gtObjectPooler contactPool;
    private gtObjectPooler invitePool;

    /// <summary>
    /// Pooled objects currently shown in the roster, tracked so ShowGroup can deactivate them
    /// before redrawing.
    /// </summary>
    private List<GameObject> contactPoolList = new List<GameObject>();
    private List<GameObject> invitePoolList = new List<GameObject>();

    /// <summary>
    /// Rows for the pre-group and invite pages. Row positions passed to HandleOnContactSetActive
    /// index into this list.
    /// </summary>
    private List<ContactData> contactList = new List<ContactData>();

    string PlayerId
    {
        get
        {
            return GameManager.Instance.GetGtComponent<Player>().PlayerId;
        }
    }

    string PlayerName
    {
        get
        {
            return GameManager.Instance.GetGtComponent<Player>().FriendRecord.Name;
        }
    }

    public List<ContactData> ContactList { get { return contactList; } }

    void Start()
    {
        socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
        npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
        groupManager = GameManager.Instance.GetGtComponent<GroupManager>();

        // The handler is removed again in OnDestroy, so a destroyed tab stops receiving group
        // updates.
        if (groupManager != null)
        {
            groupManager.OnGroupUpdatedEvent += UpdateGroupPage;
        }
        
        // Both pools are created here, so the roster can only be drawn after Start has run.
        contactPool = new gtObjectPooler(1, contactsScreen.ContactObject, keep: true);
        invitePool = new gtObjectPooler(2, groupInviteButtonPrefab.gameObject, keep: true); 
    }

    void OnDestroy()
    {
        if (groupManager != null)
        {
            groupManager.OnGroupUpdatedEvent -= UpdateGroupPage;
        }
    }

    public void ClearScreen()
    {
        groupScroller.SetActive(false);
        startKrewButton.SetActive(false);
        gigCountIcon.SetActive(false);
    }

    public void SetupDisplay()
    {
        UpdateGroupPage();
    }

    //callbacks

    public void OnStartButton()
    {
        currentPage = GroupPage.Group;
        // currentPage is set before StartGroup so that the next group update draws the roster
        // page.
        groupManager.StartGroup();
    }

    public void AskToJoin(string id,string leaderName,string groupName)
    {
        // The join request is sent only when OK is pressed; Cancel does nothing.
        GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Join Group", "Send a request to " + leaderName + " to join " + groupName + "?", "OK", "Cancel", (Alert popup) => 
        {
            groupManager.RequestGroupInvite(id);
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Join Group", "Your request to " + groupName + " has been sent.", "OK", null);
        }, null);
    }

    public void RenameGroup(string text, GroupTitleUI titleUI)
    {
        // OK renames the group and commits the typed title in the title field; Cancel restores the
        // previous title.
        GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Are You Sure?", "Rename your group to " +text + "?", "OK", "Cancel", (Alert popup) =>
        {
            GameManager.Instance.GetGtComponent<GroupManager>().RenameGroup(text);
            titleUI.CommitGroupTitle();
        }, (Alert popup) =>
        {
            titleUI.RevertGroupTitle();
        });
    }

    public void RemoveGroupMember(string id,string name)
    {
        // An id with a cancellable invitation gets a cancel-invite prompt. Any other id is handled
        // as a member, and the wording depends on whether the player is leaving or removing
        // someone else.
        if (groupManager.CanCancelInviteByID(id))
        {
            GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Are you sure?", "Are you sure you want to cancel your invitation to " + name + " to join your group?", "OK", "Cancel", (Alert popup) =>
            {
                groupManager.CancelGroupInvite(id);
            }, null);
        }
        else
        {
            string message = string.Empty;
            if (id == PlayerId)
            {
                message = "Are you sure you want to leave the group";
            }
            else
            {
                message = "Are you sure you want to remove " + name + " from your group? (You can invite them back at any time.)";
            }
            GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Remove From Group", message, "OK", "Cancel", (Alert popup) =>
            {
                bool groupDisbanded = groupManager.RemoveGroupMember(id);
                // When the removal disbands the group, the tab returns to the friends' groups
                // list.
                if (groupDisbanded)
                {
                    currentPage = GroupPage.PreGroup;
                    ShowFriendGroups();
                }
            }, null);
        }
    }

	public void OnInviteButton()
	{
	    currentPage = GroupPage.Invite;
        ShowFriendInvites();
	}

	public void InviteFriend(string id,string name)
	{
        GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Group Invitation", "Would you like to invite " + name + " to your group?", "OK", "Cancel", (Alert popup) =>
        {
    	        // After the invite is sent, the tab returns to the roster page.
    	        groupManager.SendGroupInvite(id);
                currentPage = GroupPage.Group;
                ShowGroup();
        }, null);
	}

    public void HandleOnContactSetActive(int position, GameObject obj)
    {
        // position indexes contactList, so it must fall within the list built by the last
        // ShowFriendGroups or ShowFriendInvites call. The Group page has no case here because its
        // rows come from the roster pools.
        var contactData = contactList[position];
        switch (currentPage)
        {
            case GroupPage.PreGroup:
                var joinUI = obj.GetComponent<GroupJoinUI>();
                joinUI.Base.Init(contactData.name, contactData.id, string.Empty, contactData.groupName, this);
                joinUI.DisableOtherComponentObjects();
                break;

            case GroupPage.Invite:
                var inviteUI = obj.GetComponent<GroupInviteUI>();
                inviteUI.Base.Init(contactData.name, contactData.id, string.Empty, contactData.groupName, this);
                inviteUI.DisableOtherComponentObjects();
                break;
        }
    }

    void UpdateGroupPage()
    {
        // With no joined group, the tab is forced to the pre-group page whatever page it was on
        // before.
        if (groupManager.JoinedGroup == null)
        {
            currentPage = GroupPage.PreGroup;
            ShowFriendGroups();
        }

        switch (currentPage)
        {
            case GroupPage.PreGroup:
                // Once a group exists while the tab is on the pre-group page, the tab switches to
                // the roster.
                if (groupManager.JoinedGroup != null)
                {
                    ShowGroup();
                    currentPage = GroupPage.Group;
                }
                else
                {
                    ShowFriendGroups();
                }
                break;
            case GroupPage.Group:
                ShowGroup();
                break;
            case GroupPage.Invite:
                ShowFriendInvites();
                break;
        }
    }
    void ShowGroup()
    {
        if (groupManager.JoinedGroup == null)
        {
            return;
        }

        // An empty roster clears the group in the manager and draws nothing.
        if (groupManager.JoinedGroup.Members == null || groupManager.JoinedGroup.Members.Count == 0)
        {
            groupManager.ClearGroup();
            return;
        }

        //Clean Up contact pools
        foreach (GameObject contact in contactPoolList)
        {
            contact.SetActive(false);
        }
        // The tracking lists are emptied after deactivation, so the next redraw tracks only the
        // objects it takes.
        contactPoolList.Clear();

        foreach (GameObject invite in invitePoolList)
        {
            invite.SetActive(false);
        }
        invitePoolList.Clear();

        contactsScreen.SetScrollerActive(false);
        groupScroller.SetActive(true);

        gigCountIcon.SetActive(true);
        startKrewButton.SetActive(false);

        // The first member is treated as the leader, and the remaining members follow from index
        // 1.
        SocialGroupMember leader = groupManager.JoinedGroup.Members[0];
        string leaderName = string.Empty;

        // Names come from the friend list when the id belongs to a friend, and from the NPC
        // manager otherwise. The player's own entry uses the player's record name.
        if (leader.FriendId != PlayerId)
        {
            var leaderFriend = socialManager.GetFriend(leader.FriendId);
            if (leaderFriend != null)
            {
                leaderName = socialManager.GetFriend(leader.FriendId).Name;
            }
            else
            {
                leaderName = npcManager.GetNPCName(leader.FriendId);
            }
        }
        else
        {
            leaderName = PlayerName;
        }

        var objLeader = GetContactUIObject().GetComponent<GroupLeaderUI>();
        objLeader.Base.Init(leaderName, leader.FriendId, string.Empty, "Leader",this);
        objLeader.Init(groupManager.JoinedGroup.Name);
        objLeader.DisableOtherComponentObjects();

        // When the player is not the leader, the controls on the leader row are disabled.
        if (leader.FriendId != PlayerId)
        {
            objLeader.GetComponent<GroupLeaderUI>().DisableComponentObjects();
            objLeader.GetComponent<GroupMemberUI>().DisableComponentObjects();
        }

        for (int i = 1; i <  groupManager.JoinedGroup.Members.Count; ++i)
        {
            var member = groupManager.JoinedGroup.Members[i];
            var memberName = string.Empty;
            if (member.FriendId != PlayerId)
            {
                var memberFriend = socialManager.GetFriend(member.FriendId);
                if (memberFriend != null)
                {
                    memberName = memberFriend.Name;
                }
                else
                {
                    memberName = npcManager.GetNPCName(member.FriendId);
                }
            }
            else
            {
                memberName = PlayerName;
            }

            var objMember = GetContactUIObject().GetComponent<GroupMemberUI>();
            objMember.Base.Init(memberName, member.FriendId, string.Empty, string.Empty, this);
            objMember.DisableOtherComponentObjects();

            // Member controls stay enabled on every row when the player leads, and otherwise only
            // on the player's own row.
            if ((leader.FriendId != PlayerId) && (member.FriendId != PlayerId))
            {
                objMember.GetComponent<GroupMemberUI>().DisableComponentObjects();
            }
        }

        foreach (var invitee in groupManager.JoinedGroup.Invitations)
        {
            var friend = socialManager.GetFriend(invitee.FriendId);
            var inviteeName = string.Empty;
            if (friend != null)
            {
                inviteeName = friend.Name;
            }
            else
            {
                inviteeName = npcManager.GetNPCName(invitee.FriendId);
            }
            var objMember = GetContactUIObject().GetComponent<GroupMemberUI>();
            objMember.Base.Init(inviteeName, invitee.FriendId, "pending...", string.Empty, this);
            objMember.DisableOtherComponentObjects();

            // Invitee rows keep their controls only when the player leads and can cancel that
            // invitation.
            if ( (leader.FriendId == PlayerId && !groupManager.CanCancelInviteByID(invitee.FriendId)) || leader.FriendId != PlayerId)
            {
                objMember.GetComponent<GroupMemberUI>().DisableComponentObjects();
            }
        }

        if (leader.FriendId == PlayerId)
        {
            // Free slots are the member cap minus members and pending invites. For example, a cap
            // of 6 with 3 members and 1 invite gives 2 invite buttons, and a zero or negative
            // count gives none. Only the leader sees these buttons.
            int availableInvites = groupManager.JoinedGroup.MaxMembers - (groupManager.JoinedGroup.Members.Count + groupManager.JoinedGroup.Invitations.Count);
            for (int i = 0; i < availableInvites; ++i)
            {
                var objInvite = invitePool.GetPooledObject().GetComponent<GroupInviteButton>();
                invitePoolList.Add(objInvite.gameObject);

                objInvite.Init(this);
                objInvite.gameObject.SetActive(true);
                objInvite.transform.SetParent(groupContent);
                objInvite.transform.localScale = Vector3.one;
                objInvite.transform.SetAsLastSibling();
            }
        }

        // Counts the gigs left until the next multiple of ten. For example, 23 completed gives 23
        // % 10 = 3, so 7 more; 20 completed gives 0, so the count stays at 10.
        int tempCount = 10;
        var gigCounter = groupManager.JoinedGroup.GigsCompleted % 10;

        if (gigCounter != 0)
        {
            tempCount = 10 - gigCounter;
        }

        gigCount.text = "Complete " + tempCount + " more Krew Gigs to add 2 more friends";
    }

    void ShowFriendGroups()
    {
        contactsScreen.SetScrollerActive(true);
        groupScroller.SetActive(false);

        startKrewButton.SetActive(true);
        gigCountIcon.SetActive(false);

        contactList.Clear();
        // Only friends with a group name are listed, so each row is a group the player can ask to
        // join.
        if (socialManager.Friends != null)
        {
            foreach (Friend friend in socialManager.Friends)
            {
                if (friend.GroupName != string.Empty)
                {
                    var item = new ContactData();
                    item.name = friend.Name;
                    item.id = friend.Id;
                    item.groupName = friend.GroupName;

                    contactList.Add(item);
                }
            }
        }
        contactsScreen.GtScrollRect.RefreshContainer();
    }

    void ShowFriendInvites()
    {
        contactsScreen.SetScrollerActive(true);
        groupScroller.SetActive(false);

        startKrewButton.SetActive(false);
        gigCountIcon.SetActive(false);

        contactList.Clear();
        foreach (Friend friend in socialManager.Friends)
        {
            // Friends who are already members of the group or already invited are left out.
            if (!groupManager.IsInvitedOrMember(friend.Id))
            {
                ContactData item = new ContactData();
                item.name = friend.Name;
                item.id = friend.Id;
                item.groupName = friend.GroupName;

                contactList.Add(item);
            }
        }

        contactsScreen.GtScrollRect.RefreshContainer();
    }

    GameObject GetContactUIObject()
    {
        // Each object is recorded in contactPoolList so the next ShowGroup can hide it.
        GameObject contactUIObject = contactPool.GetPooledObject();
        contactPoolList.Add(contactUIObject);

        contactUIObject.gameObject.SetActive(true);
        contactUIObject.transform.SetParent(groupContent);
        contactUIObject.transform.localScale = Vector3.one;

        return contactUIObject;
    }
}
