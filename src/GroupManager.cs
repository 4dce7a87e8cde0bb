/*
 * Keeps the player's social group in step with the server and also runs a computer-run group that
 * exists only on this client and is offered through a popup. Each server call builds a request
 * with an endpoint and a salt. Most of them send their reply to OnGroupUpdateComplete, which
 * passes a 200 body to UpdateGroup; UpdateGroup rebuilds joinedGroup, saves when the group id
 * changes and raises OnGroupUpdatedEvent. The message handlers registered in OnPostLoadInit show
 * popups and often fetch the group again through GetGroupData. OnUpdate polls the server for a
 * joined server group and offers the computer-run group when the tracking variable is 1 and no
 * invite is pending. Only the joined group id is saved; at start-up it is read back and used to
 * fetch the group.
 */
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Web;
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// As a gtComponent it is driven by OnPostLoadInit for setup, OnUpdate each frame and OnDestroy for
/// teardown. Setup must run first so that socialManager, messagingManager, groupNames and saveData
/// exist before any other member uses them.
/// </summary>
public class GroupManager : gtComponent
{
	// The endpoint salts passed with each request
    private const string SaltGroupCreate        = "GROUP_CREATE_SALT";
    /// <summary>
    /// Each server call below passes exactly one of these to Send, so swapping two of them changes
    /// which salt an endpoint is sent with.
    /// </summary>
    private const string SaltGroupName          = "GROUP_NAME_SALT";
    private const string SaltGroupGet           = "GROUP_GET_SALT";
    private const string SaltGroupInvite        = "GROUP_INVITE_SALT";
    private const string SaltGroupCancelInvite  = "GROUP_CANCEL_INVITE_SALT";
    private const string SaltGroupRequestInvite = "GROUP_REQUEST_INVITE_SALT";
    private const string SaltGroupJoin          = "GROUP_JOIN_SALT";
    private const string SaltGroupLeave         = "GROUP_LEAVE_SALT";
    private const string SaltGroupKick          = "GROUP_KICK_SALT";

    // Message ids handled by this manager
    private const uint idGroupUpdated        = 100;
    /// <summary>
    /// Registered with the same handler as idGroupUpdated, so an invite notice of this kind only
    /// fetches the joined group again.
    /// </summary>
    private const uint idGroupInvite         = 101;
    private const uint idInviteRequest       = 103;
    /// <summary>
    /// Besides being handled on arrival, this id is also sent out by OnInviteRequestReceived when
    /// the leader declines a join request.
    /// </summary>
    private const uint idInviteRequestDenied = 105;
    private const uint idJoinGroupFull       = 106;
    private const uint idInviteReceived      = 107;
    private const uint idInviteAccepted      = 108;
    private const uint idInviteDeclined      = 109;
    private const uint idInviteCanceled      = 110;

    // Save data identifiers
    private const string moduleName = "GroupManager";
    /// <summary>
    /// Key of the single value this module saves, the joined group's id, or an empty string when
    /// not in a group.
    /// </summary>
    private const string saveGroupId = "groupId";
    /// <summary>
    /// Written into the SaveMetaData each time SetupSaveData builds a fresh SaveFile.
    /// </summary>
    private const int currentSaveVersion = 1;

    // Events to listen to
    public event GroupUpdatedCallback OnGroupUpdatedEvent = delegate { };

    // The name of the variable used to track player NPC group status
    private const string JoinNpcGroup = "join_npc_group";

    // The number of NPCs in the NPC group
    private const int NpcsInGroup = 2;

    // Constant for cooldowns
    private const int hoursToCooldown = 3600 * 8;

    // How long do invites last until they are eligible for "Cancel Invite"
    private const int hoursToCancelInvite = 3600 * 24;

    /// <summary>
    /// Null when not in a group. UpdateGroup replaces it wholesale with a newly parsed object, and
    /// leaving, kicks and ClearGroup set it back to null. It may also hold the local computer-run
    /// group, which the server never sees. RenameGroup, SendGroupInvite, KickGroupMember,
    /// IsInvitedOrMember and the accept and decline handlers read it without a null check, so they
    /// may only be used while in a group.
    /// </summary>
    private SocialGroup joinedGroup;
    /// <summary>
    /// The currently joined group
    /// </summary>
    public SocialGroup JoinedGroup
    {
        get { return joinedGroup; }
    }
    /// <summary>
    /// The group shown in the open invite popup; the popup callbacks read it and then clear it.
    /// While it is set, OnUpdate will not offer the computer-run group again, which stops a new
    /// popup from opening every frame.
    /// </summary>
    private SocialGroup groupInvite;

	// The last time a NPC group popup was opened
	private int lastNpcGroupPopup = 0;

    // Control how long to wait in between NPC popups
    [SerializeField]
    private int timeBetweenNpcPopup = 60;

    // The list of random names for the group
    private List<string> groupNames;

    // A timer to trigger update calls
    private float timeSinceUpdate = 0.0f;

    // The id of the friend whos group we attempted to join (if a 400 happens)
    private string joinAttemptFriendID = string.Empty;

    // Keeps track of the friendId logged in for this manager
    private string PlayerId
    {
        // Looked up on the Player component on every read rather than cached, so it always
        // reflects the current login.
        get { return GameManager.Instance.GetGtComponent<Player>().PlayerId; }
    }

    // Our store of save data contents
    private SaveFile saveData;

    // Cached component references
    private SocialManager socialManager;
    /// <summary>
    /// Cached once in OnPostLoadInit. OnDestroy later uses the same reference to remove the
    /// handlers it registered.
    /// </summary>
    private MessagingManager messagingManager;

    /// <summary>
    /// Set in the inspector. LoadGroupNames may swap it for a copy of the same name loaded from an
    /// asset bundle.
    /// </summary>
    [SerializeField]
    private TextAsset GroupNamesFile;

	/// <summary>
	/// Called after references are assigned and all loading is complete, though most likely before data connection to the server is complete
	/// </summary>
	public override void OnPostLoadInit()
	{
		// Call the base class for extra functionality
		base.OnPostLoadInit ();
        // Runs on every initialisation, so the availability flag is reset to 1 whatever value it
        // held before.
        GameManager.Instance.GetGtComponent<VariableTable>().SetValue("npc_group_available", 1);

        // Used to turn friend ids from messages and server replies into Friend objects for popup
        // names.
        socialManager = GameManager.Instance.GetGtComponent<SocialManager>();

        messagingManager = GameManager.Instance.GetGtComponent<MessagingManager>();
        // Without the messaging manager no handlers are registered, so group changes made
        // elsewhere only show up through OnUpdate polling.
        if (messagingManager != null) {
            messagingManager.RegisterHandler(idGroupUpdated, OnGroupUpdated);
            // Shares the handler with idGroupUpdated, so both ids lead to one GetGroupData call
            // when the player is in a group.
            messagingManager.RegisterHandler(idGroupInvite, OnGroupUpdated);
            messagingManager.RegisterHandler(idInviteRequest, OnInviteRequestReceived);
            messagingManager.RegisterHandler(idInviteRequestDenied, OnInviteRequestDenied);
            messagingManager.RegisterHandler(idJoinGroupFull, OnJoinGroupFull);
            messagingManager.RegisterHandler(idInviteReceived, OnInviteReceived);
            messagingManager.RegisterHandler(idInviteAccepted, OnInviteAccepted);
            messagingManager.RegisterHandler(idInviteDeclined, OnInviteDeclined);
            messagingManager.RegisterHandler(idInviteCanceled, OnInviteCanceled);
        } else {
            gtLogger.LogError("groups", "GroupManager can't work without MessagingManager!");
        }

        // Loaded before any save data is handled, because StartGroup picks from this list.
        LoadGroupNames();

        SaveGameManager saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
        // The stored module data is cast to a dictionary; no data gives null, which selects the
        // else branch below.
        Dictionary<string, object> groupData = (Dictionary<string, object>)saveManager.GetSaveData(moduleName);

        // SetupSaveData runs in both branches and records joinedGroup as it stands at that moment.
        // LoadSavedData only starts a fetch, so the saved id is written again later by UpdateGroup
        // if a reply arrives carrying a different group id.
        if (groupData != null) {
            LoadSavedData(groupData);
            SetupSaveData();
        } else {
            SetupSaveData();
            gtLogger.LogWarning(moduleName, "No save data for GroupManager was loaded, does it exist?");
        }

        // Removed again in OnDestroy. After that, the save manager no longer asks this module for
        // data.
        saveManager.OnGameSaveHighestTriggered += OnSaveTriggered;
    }

    /// <summary>
    /// The offer runs only when no invite is pending, the tracking variable is exactly 1, and more
    /// than timeBetweenNpcPopup seconds have passed since the last decline. For example, with a
    /// decline at second 1000 and the default 60, the offer returns once the clock passes 1060.
    /// lastNpcGroupPopup starts at 0, so the first qualifying frame passes the time check at once.
    /// </summary>
    protected override void OnUpdate()
    {
		// Check to make sure we have not received an invite in the past X hours
		if (groupInvite == null && GameManager.Instance.GetGtComponent<VariableTable>().GetValue(JoinNpcGroup) == 1 && lastNpcGroupPopup + timeBetweenNpcPopup < gtTime.SecondsSince1970())
        {
			// Creates a new random computer-run group, and ShowInvitePopup records it in
			// groupInvite, which blocks this branch until the popup is answered.
			SocialGroup group = CreateNpcSocialGroup();
            NPC leader = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(group.LeaderId);
			ShowInvitePopup(group, leader.FirstName + " " + leader.LastName);
        }

        // Only server groups are polled; the computer-run group has no server copy to fetch.
        if (joinedGroup != null && !joinedGroup.IsNpc)
        {
            // Seconds between background fetches while the group tab is not on screen.
            float updateInterval = 300f;

            UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
            // While the Contacts screen has its group tab open, polling speeds up to every 30
            // seconds.
            if (uiManager.CurrentUIScreenName == "Contacts" && uiManager.CurrentUIScreen.GetComponent<ContactsScreen>().CurrentTab == ContactsScreen.ScreenTab.Group)
            {
                updateInterval = 30f;
            }

            // The timer keeps counting under either interval. So if 200 seconds have built up when
            // the group tab opens, the 30 second check is already met and a fetch fires on the
            // next frame.
            if (timeSinceUpdate >= updateInterval)
            {
                timeSinceUpdate = 0.0f;
                if (joinedGroup != null)
                {
                    GetGroupData(joinedGroup.Id);
                }
            }
            // Added after the check, so the first fetch after a reset happens once a full interval
            // has built up.
            timeSinceUpdate += Time.deltaTime;
        }
    }

    private void OnDestroy()
    {
        // Runs the base class teardown before this manager unhooks itself.
        base.OnDestroy();
        // The game manager drops each component from its list as it goes (at a quit or restart),
        // so the save manager may already be gone here, as GigManager allows for.
        SaveGameManager saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
        if (saveManager != null)
        {
            saveManager.OnGameSaveHighestTriggered -= OnSaveTriggered;
        }
        // Each removal here matches one registration in OnPostLoadInit, handler for handler,
        // including the shared OnGroupUpdated handler.
        messagingManager.DeregisterHandler(idGroupUpdated, OnGroupUpdated);
        messagingManager.DeregisterHandler(idGroupInvite, OnGroupUpdated);
        messagingManager.DeregisterHandler(idInviteRequest, OnInviteRequestReceived);
        messagingManager.DeregisterHandler(idInviteRequestDenied, OnInviteRequestDenied);
        messagingManager.DeregisterHandler(idJoinGroupFull, OnJoinGroupFull);
        messagingManager.DeregisterHandler(idInviteReceived, OnInviteReceived);
        messagingManager.DeregisterHandler(idInviteAccepted, OnInviteAccepted);
        messagingManager.DeregisterHandler(idInviteDeclined, OnInviteDeclined);
        messagingManager.DeregisterHandler(idInviteCanceled, OnInviteCanceled);
    }

	/// <summary>
	/// Drops the local reference only. No server call is made, the saved id is not updated, and
	/// OnGroupUpdatedEvent is not raised.
	/// </summary>
	public void ClearGroup()
	{
		joinedGroup = null;
	}

	/// <summary>
	/// Any current group is left first. For a server group that starts a leave request whose reply
	/// comes later; OnLeaveComplete then keeps the group set here because it checks IsNpc. The
	/// member is appended to the Members list of the group object passed in, so that object itself
	/// is changed.
	/// </summary>
	public void JoinNPCGroup( SocialGroup socialGroup, string friendID, int timeStamp )
    {
        if (joinedGroup != null)
        {
            LeaveJoinedGroup();
        }
        joinedGroup = socialGroup;
        SocialGroupMember member = new SocialGroupMember();
        member.FriendId = friendID;
        member.JoinedTime = timeStamp;
        gtLogger.Log("player joined group: " + socialGroup.Name);
        joinedGroup.Members.Add(member);
    }

    /// <summary>
    /// Remove Group Member from current group. If player, just leave group. If Multiplayer, KickMember
    /// </summary>
    public bool RemoveGroupMember( string id ) {

        // The player's own id resets the tracking variable to 0, leaves the group and returns
        // true. Any other id sends a server kick and returns false, and the refreshed group
        // arrives later through OnGroupUpdateComplete.
        if (id == PlayerId) {
            // Remove group member is for NPC groups only. Which means the player is their own SocialGroupMember.
            GameManager.Instance.GetGtComponent<VariableTable>().SetValue(JoinNpcGroup, 0);
            LeaveJoinedGroup();
            return true;
        } else {
            KickGroupMember(id);
        }
        return false;
    }

    /// <summary>
    /// Returns true if the id has a pending invitation or is already a member of the joined group;
    /// invitations are checked first. A group must be joined.
    /// </summary>
    public bool IsInvitedOrMember(string id)
    {
        foreach (SocialGroupInvite invite in joinedGroup.Invitations)
        {
            if (invite.FriendId == id)
            {
                return true;
            }
        }
        foreach (SocialGroupMember member in joinedGroup.Members)
        {
            if (member.FriendId == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An invite may be cancelled only when strictly more than hoursToCancelInvite seconds (86400)
    /// have passed since it was sent. The loop does not stop at the first match, so if the same id
    /// appears twice, the last invite wins. No matching invite gives false.
    /// </summary>
    public bool CanCancelInviteByID( string id ) {
        if (joinedGroup == null) {
            gtLogger.LogError("group", "Cannot call CanCancelInviteByID if not in a group!");
            return false;
        }

        SocialGroupInvite socialInvite = null;
        foreach (SocialGroupInvite invite in joinedGroup.Invitations) {
            if (invite.FriendId == id) {
                socialInvite = invite;
            }
        }
        if (socialInvite == null) { return false; }

        int timestamp = (int)pellaNo.gtTime.SecondsSince1970();
        // Worked case: an invite sent at 1,000,000 gives 1,086,400. At 1,086,400 the result is
        // still false, and from 1,086,401 on it is true.
        long available = socialInvite.Timestamp + hoursToCancelInvite;
        if (timestamp > available) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Opens an invite popup to the player to allow them to join an npc group
    /// </summary>
    /// <param name="socialGroup"> The group they are being invited to </param>
    /// <param name="friendName"> The name of the invitation sender</param>
    public void ShowInvitePopup(SocialGroup socialGroup, string friendName)
    {
        // Stored so the popup callbacks, which receive only the Alert, know which group was
        // accepted or declined.
        groupInvite = socialGroup;

        string title = "Group Invitation";
        string body = String.Format("{0} wants you to be in their group. Do you want to join?", friendName);
        string primaryButton = "OK";
        string secondaryButton = "DECLINE";

		// The primary button leads to InviteAccepted and the secondary button to InviteDeclined.
		// Either way groupInvite is cleared.
		GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert(title,
			body,
			primaryButton,
			secondaryButton,
			InviteAccepted,
			InviteDeclined);
    }

    #region Messaging Event Callbacks

    /// <summary>
    /// The message contents are ignored. Any update simply fetches the joined group again, and
    /// nothing happens when the player is not in a group.
    /// </summary>
    private void OnGroupUpdated(List<gtMessage> messages)
    {
        if (joinedGroup != null)
        {
            GetGroupData(joinedGroup.Id);
        }
    }

    /// <summary>
    /// Runs on the leader's client. For each message from a known friend, it either reports that
    /// the group is full or asks whether to invite the friend. Messages without data or from
    /// unknown ids are skipped. It reads joinedGroup.Name, so it relies on the player being in a
    /// group.
    /// </summary>
    private void OnInviteRequestReceived(List<gtMessage> messages)
    {
        foreach (gtMessage message in messages)
        {
            var msgData = GetMsgData(message);
            if (msgData == null) continue;
            var friend = GetFriendFromMsgData(msgData);
            if (friend == null) continue;                 

            // Holds the leader's id and the group name sent with a denial. The group id is added only
            // when the request is accepted.
            var target = new Dictionary<string,object>();
            // The leader's own id goes out as friendId, which the requester's
            // OnInviteRequestDenied resolves as a friend to name who declined.
            target.Add("friendId", PlayerId);
            target.Add("groupName", joinedGroup.Name);

            // Compared against the locally held group at the moment the message is handled, which
            // may lag the server by up to one polling interval.
            if (joinedGroup.Members.Count >= joinedGroup.MaxMembers)
            {
                GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Whoops!",
																				String.Format("{0} wants to join your krew, but your krew is full!", friend.Name),
																				"OK");
            }
            else
            {
                GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Group Request",
																				String.Format("{0} wants to join your krew. Would you like to add {0} to your krew?",friend.Name),
																				"OK",
																				"Decline",
																				delegate
                {
                    target.Add("groupId", joinedGroup.Id);
                    // Accepting sends a normal server invite to the requester, and the reply
                    // rebuilds the group through OnGroupUpdateComplete.
                    SendGroupInvite(friend.Id);
                },
                delegate
                {
                    // Decline
                    messagingManager.Send(idInviteRequestDenied, friend.Id, target, null, OnMessageCompleted);
                }
                );
            }
        }
    }

    /// <summary>
    /// Only informs the leader; the group is not fetched again here.
    /// </summary>
    private void OnJoinGroupFull(List<gtMessage> messages)
    {
        foreach (gtMessage message in messages)
        {
            var msgData = GetMsgData(message);
            if (msgData == null) continue;

            var friend = GetFriendFromMsgData(msgData);
            if (friend == null) continue;

            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Whoops!", String.Format("{0} tried to join your krew, but your krew is full!", friend.Name), "OK");
        }
    }

    /// <summary>
    /// Handles the denial sent by a leader's OnInviteRequestReceived. A message is shown only when
    /// it resolves to a known friend and carries a non-empty group name.
    /// </summary>
    public void OnInviteRequestDenied(List<gtMessage> messages)
    {
        foreach (gtMessage message in messages)
        {
            var msgData = GetMsgData(message);
            if (msgData == null) continue;

            var friend = GetFriendFromMsgData(msgData);
            if (friend == null) continue;

            var groupName = GetGroupNameFromMsgData(msgData);
            if (string.IsNullOrEmpty(groupName)) continue;

            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Group Request",
							String.Format("{0} has declined your request to join {1}.", friend.Name, groupName), "OK");
        }
    }

	/// <summary>
	/// Each valid invite opens its own popup. The group id is captured by the two callbacks, so
	/// answering one popup does not depend on any other.
	/// </summary>
	void OnInviteReceived(List<gtMessage> messages)
    {
        gtLogger.Log(moduleName, "Invite received!");

        foreach (gtMessage message in messages)
        {
            var msgData = GetMsgData(message);

            string json = Json.Serialize(msgData);
            // The raw data is logged before the null check, so malformed invites still leave a
            // trace.
            gtLogger.Log(moduleName, "Invite message data:\n{0}", json);

            if (msgData == null) continue;

            var friend = GetFriendFromMsgData(msgData);
            if (friend == null) continue;

            string groupId = GetGroupIdFromMsgData(msgData);
            // GetGroupIdFromMsgData returns an empty string when the key is missing, and such
            // messages are skipped.
            if (groupId == string.Empty) continue;

            GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Group Invitation",
				String.Format("{0} wants to you to be in their group. Do you want to join?", friend.Name),
				"OK",
				"Decline",
				delegate
                {
                    // The sender is passed as the leader id so that a 400 reply to the join can
                    // name their group as full.
                    JoinGroup(groupId, friend.Id);
                },
                delegate
                {
                    // The player cancels their own invite, with the group id passed explicitly,
                    // because the player is not in that group yet.
                    CancelGroupInvite(PlayerId, groupId);
                });
        }
    }

    /// <summary>
    /// After the popup, the joined group is fetched so that the new member appears in it; this
    /// relies on the player still being in a group.
    /// </summary>
    private void OnInviteAccepted(List<gtMessage> messages)
    {
        foreach (gtMessage message in messages)
        {
            var msgData = GetMsgData(message);
            if (msgData == null) continue;

            var friend = GetFriendFromMsgData(msgData);
            if (friend == null) continue;

			GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Group Invitation",
				String.Format("{0} has joined your group.", friend.Name), "OK");

            GetGroupData(joinedGroup.Id);

        }
    }

    /// <summary>
    /// Same flow as OnInviteAccepted. The fetch drops the declined invitation from the local group.
    /// </summary>
    private void OnInviteDeclined(List<gtMessage> messages)
    {
        foreach (gtMessage message in messages)
        {
            var msgData = GetMsgData(message);
            if (msgData == null) continue;

            var friend = GetFriendFromMsgData(msgData);
            if (friend == null) continue;

			GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Group Invitation",
				String.Format("{0} has declined your group invitation.", friend.Name), "OK");

            GetGroupData(joinedGroup.Id);
        }
    }

    /// <summary>
    /// Only informs the player; no group data is fetched or changed.
    /// </summary>
    public void OnInviteCanceled(List<gtMessage> messages) {

        foreach (gtMessage message in messages)
        {
            var msgData = GetMsgData(message);
            if (msgData == null) continue;

            var friend = GetFriendFromMsgData(msgData);
            if (friend == null) continue;

			GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Group Invitation",
				String.Format("{0} has canceled their invitation.", friend.Name), "OK");
        }
    }

    /// <summary>
    /// Completion callback for messages sent directly through the messaging manager. It only logs,
    /// and no state changes.
    /// </summary>
    private void OnMessageCompleted(gtResponse response)
    {
        if (response.StatusCode == 200)
        {
            gtLogger.LogSuccess(moduleName, "Message succeeded!\n{0}", response.ResponseString);
        } else {
            gtLogger.LogError(moduleName, "Message failed with status {0} {1}", response.StatusCode, response.GetStatusString());
        }
    }

    /// <summary>
    /// Returns null when msg_data is missing or its value is not a dictionary, since the as cast
    /// yields null in that case. Every handler skips such messages.
    /// </summary>
    private Dictionary<string,object> GetMsgData(gtMessage message)
    {
        if (!message.MsgData.ContainsKey("msg_data"))
        {
            string json = Json.Serialize(message.MsgData);
            gtLogger.LogError(moduleName, "Message did not contain a msg_data!\n{0}", json);
            return null;
        }
        var data = message.MsgData["msg_data"] as Dictionary<string, object>;
        return data;
    }

    /// <summary>
    /// Convert.ToString accepts ids stored as numbers as well as strings. Null is returned both for
    /// a missing key and for an id that SocialManager does not know, and each case is logged with
    /// the full data.
    /// </summary>
    private Friend GetFriendFromMsgData(Dictionary<string,object> msgData)
    {
        if (!msgData.ContainsKey("friendId"))
        {
            string json = Json.Serialize(msgData);
            gtLogger.LogError(moduleName, "Message did not contain a friendId!\n{0}", json);
            return null;
        }

        string friendId = Convert.ToString(msgData["friendId"]);
        Friend friend = socialManager.GetFriend(friendId);
        if (friend == null)
        {
            string json = Json.Serialize(msgData);
            gtLogger.LogError(moduleName, "No friend found with with id: {0}\n{1}", friendId, json);
        }
        return friend;
    }

    /// <summary>
    /// A missing key gives string.Empty, which callers test for. The value is cast directly, so a
    /// stored non-string value throws instead of returning empty.
    /// </summary>
    private string GetGroupIdFromMsgData(Dictionary<string,object> msgData)
    {
        string groupId = string.Empty;
        if (!msgData.ContainsKey("groupId"))
        {
            string json = Json.Serialize(msgData);
            gtLogger.LogError(moduleName, "Message did not contain a groupId!\n{0}", json);
        }
        else
        {
            groupId = (string)msgData["groupId"];
        }
        return groupId;
    }

    /// <summary>
    /// Same rules as GetGroupIdFromMsgData, and an empty result makes OnInviteRequestDenied skip
    /// the message.
    /// </summary>
    private string GetGroupNameFromMsgData(Dictionary<string, object> msgData)
    {
        string groupName = string.Empty;
        if (!msgData.ContainsKey("groupName"))
        {
            string json = Json.Serialize(msgData);
            gtLogger.LogError(moduleName, "Message did not contain a groupName!\n{0}", json);
        }
        else
        {
            groupName = (string)msgData["groupName"];
        }
        return groupName;
    }

    #endregion

    #region Save Data

    /// <summary>
    /// Sets up our save data object
    /// </summary>
    void SetupSaveData() {
        // Builds a brand new SaveFile every time it is called, discarding any earlier one, with
        // the current group id or an empty string.
        saveData = new SaveFile(new SaveMetaData(moduleName, currentSaveVersion));

        string groupId = string.Empty;
        if (joinedGroup != null) { groupId = joinedGroup.Id; }
        saveData.AddToSave(saveGroupId, groupId);
    }

    /// <summary>
    /// Updates the _saveData object prior to saving
    /// </summary>
    void UpdateSaveData() {
        // Outside play mode, or before SetupSaveData has run, nothing is written.
        if (Application.isPlaying && saveData != null) {

            string groupId = string.Empty;
            if (joinedGroup != null) { groupId = joinedGroup.Id; }
            saveData.UpdateInSave( saveGroupId, groupId, false);
        }
    }

    /// <summary>
    /// OnSaveTriggered is called by the SaveGameManager before data is saved. Any saveData updates should be done here...
    /// </summary>
    /// <returns>If the module was able to be saved.</returns>
    private bool OnSaveTriggered(string bucket) {

        // Dirty is read before DoFinalize runs, and that earlier value is what gets passed to
        // RegisterSaveData. A missing saveData or a failed finalize both log the same warning and
        // return false.
        if (saveData != null) {
            bool wasDirty = saveData.Dirty;

            if (saveData.DoFinalize()) {
                SaveGameManager saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
                saveManager.RegisterSaveData(saveData, bucket, wasDirty);
                return true;
            }
        }
        gtLogger.LogWarning(moduleName, "Failed to finalize save data!");
        return false;
    }

    /// <summary>
    /// Load up data from the loaded json file. This is what data comes out of OnSaveTriggered and goes into SaveGameManager. This method is called from OnPostLoadInit. 
    /// </summary>
    /// <returns>If the loading was successful</returns>
    bool LoadSavedData(Dictionary<string, object> loadedData) {

        // Data without META, or without the group id key, is rejected. OnPostLoadInit ignores the
        // result and calls SetupSaveData either way.
        if (!loadedData.ContainsKey("META")) {
            return false; ///< File doesn't contain meta, so...bad file
        } else {

            if (!loadedData.ContainsKey(saveGroupId)) {
                gtLogger.LogError(moduleName, "SaveData did not contain a group id");
                return false;
            }

            string groupId = (string)loadedData[saveGroupId];
            if (groupId != string.Empty) {
                gtLogger.Log(moduleName, groupId);
                // This only starts a fetch; joinedGroup stays null until UpdateGroup handles the
                // reply.
                GetGroupData(groupId);
            }
            return true;
        }
    }

    #endregion

    #region NPC SocialGroup

    /// <summary>
    /// Joins the pending group with the player as a member stamped with the current time. For the
    /// computer-run group, the tracking variable becomes NpcsInGroup, which is 2. Since that is no
    /// longer 1, OnUpdate stops offering the group.
    /// </summary>
    private void InviteAccepted( Alert popup )
	{
		JoinNPCGroup (groupInvite, PlayerId, (int)gtTime.SecondsSince1970());
        if (joinedGroup.IsNpc)
        {
            GameManager.Instance.GetGtComponent<VariableTable>().SetValue(JoinNpcGroup, NpcsInGroup);
        }
        
		groupInvite = null;
	}

	/// <summary>
	/// Only a computer-run decline records the time, which delays the next offer by
	/// timeBetweenNpcPopup seconds. The tracking variable stays 1, so the offer does return later.
	/// </summary>
	private void InviteDeclined( Alert popup )
	{
		if (groupInvite.IsNpc) {
			lastNpcGroupPopup = (int)gtTime.SecondsSince1970();
		}
		groupInvite = null;
	}

    /// <summary>
    /// Needs at least NpcsInGroup (2) group NPCs and returns null otherwise. The leader is picked
    /// at random and removed from the list, and the member is picked from the rest, so the two
    /// always differ.
    /// </summary>
    private SocialGroup CreateNpcSocialGroup()
    {
		List<NPC> group = GameManager.Instance.GetGtComponent<NPCManager> ().GetGroupNpcs();

        if (group.Count < NpcsInGroup)
        {
            gtLogger.LogError(moduleName, "Tried to create a npc social group but there are not {0} group npcs defined in npcs.csv", NpcsInGroup);
            return null;
        }
            
        NPC leader = group[UnityEngine.Random.Range(0, group.Count)];
        group.Remove(leader);
        NPC member = group[UnityEngine.Random.Range(0, group.Count)];
        
        SocialGroup socialGroup = new SocialGroup();
        socialGroup.Id = "npc";
        socialGroup.Name = "Best Friends Club";
        socialGroup.LeaderId = leader.UniqueId;
        // Room for the two NPCs plus the player.
        socialGroup.MaxMembers = 3;
        socialGroup.Members = new List<SocialGroupMember>();
        socialGroup.Invitations = new List<SocialGroupInvite>();

        SocialGroupMember leaderMember = new SocialGroupMember();
        leaderMember.FriendId = leader.UniqueId;
		// The integer Random.Range excludes its upper bound, so the leader appears to have joined
		// between 3600 and 35999 seconds ago.
		leaderMember.JoinedTime = (int)gtTime.SecondsSince1970() - UnityEngine.Random.Range (3600, 36000);

		// The group name is written onto the NPC objects themselves as well as into the group.
		leader.GroupName = socialGroup.Name;

        SocialGroupMember groupMember = new SocialGroupMember();
        groupMember.FriendId = member.UniqueId;
		// The member's join time falls between the leader's and now. For example, if the leader
		// joined 7200 seconds ago, the member gets an offset from 0 to 7199, so the leader is
		// always the earliest member.
		groupMember.JoinedTime = leaderMember.JoinedTime + UnityEngine.Random.Range (0, (int)gtTime.SecondsSince1970() - leaderMember.JoinedTime);

		member.GroupName = socialGroup.Name;

        socialGroup.Members.Add(leaderMember);
        socialGroup.Members.Add(groupMember);

        return socialGroup;
    }

    #endregion

    #region Querying

    /// <summary>
    /// Returns the first member whose id matches. Null is returned both when no member matches and
    /// when there is no group.
    /// </summary>
    private SocialGroupMember FindGroupMemberByID( string id )
    {
        if (joinedGroup != null) {
            foreach (SocialGroupMember member in joinedGroup.Members)
            {
                if (member.FriendId == id)
                {
                    return member;
                }
            }
            return null;
        }
        return null;
    }

    /// <summary>
    /// Returns the first invitation for the id, or null when none matches or there is no group.
    /// </summary>
    private SocialGroupInvite FindInviteByMemberID( string id )
    {
        if (joinedGroup != null) {
            foreach (SocialGroupInvite invite in joinedGroup.Invitations)
            {
                if (invite.FriendId == id)
                {
                    return invite;
                }
            }
            return null;
        }
        return null;
    }

    #endregion

    #region Requests(Requests can be empty)

    /// <summary>
    /// Load the list of random group names from CSV
    /// </summary>
    private void LoadGroupNames()
    {
        // Without an inspector file the list is never created, and StartGroup depends on it
        // holding at least one name.
        if (GroupNamesFile == null)
        {
            gtLogger.LogError("GroupManager", "GroupManager has no group names set in the inspector.");
            return;
        }

        // An asset bundle file with the same name, if one is found, replaces the inspector copy.
        TextAsset loadedFile = gtAssetBundleManager.LoadFile<TextAsset>(GroupNamesFile.name);
        if (loadedFile != null)
        {
            GroupNamesFile = loadedFile;
        }

        List<List<string>> csv = pellaNo.Utilities.gtCSV.GetCSVDataFromTextAsset(GroupNamesFile);
        groupNames = new List<string>();
        if (csv != null)
        {
            for (int i = 0; i < csv.Count; i++)
            {
                // Only the first column of each row is used as a name.
                List<string> row = csv[i];

                // Remove comments
                if (row[0].Length > 0 && row[0][0] == '#')
                {
                    continue;
                }

                groupNames.Add(row[0]);
            }
        }
    }

    /// <summary>
    /// Parses a server group reply. newGroup is created once, before the loop, so every entry under
    /// result writes into the same object. A missing field is logged and filled with a default, but
    /// a members value that is not a dictionary aborts the whole update and leaves joinedGroup
    /// unchanged.
    /// </summary>
    private void UpdateGroup(string jsonString)
    {
        SocialGroup newGroup = new SocialGroup();
        newGroup.Members = new List<SocialGroupMember>();
        newGroup.Invitations = new List<SocialGroupInvite>();

        var dict = Json.Deserialize(jsonString) as Dictionary<string,object>;
        if (dict == null)
        {
            gtLogger.LogError("GroupManager", "Failed to parse group json: {0}", jsonString);
            return;
        }
        if (!dict.ContainsKey("result"))
        {
            gtLogger.LogError("GroupManager", "Group json is missing a result key: {0}", jsonString);
            return;
        }

        var result = dict["result"] as Dictionary<string, object>;

        foreach (KeyValuePair<string, object> keyvalue in result)
        {
            var group = keyvalue.Value as Dictionary<string, object>;
            
            if (!group.ContainsKey("name"))
            {
                gtLogger.LogError("GroupManager", "Group json is missing a name key: {0}", jsonString);
                newGroup.Name = "MissingName";
            }
            else
            {
                newGroup.Name = (string)group["name"];
            }

            if (!group.ContainsKey("capacity"))
            {
                gtLogger.LogError("GroupManager", "Group json is missing a capacity key: {0}", jsonString);
                // Missing capacity falls back to 3. Missing gigs below also falls back to 3.
                newGroup.MaxMembers = 3;
            }
            else
            {
                newGroup.MaxMembers = Convert.ToInt32(group["capacity"]);
            }

            if (!group.ContainsKey("id"))
            {
                gtLogger.LogError("GroupManager", "Group json is missing a id key: {0}", jsonString);
                newGroup.Id = "MissingId";
            }
            else
            {
                newGroup.Id = (string)group["id"];
            }

            if (!group.ContainsKey("gigs"))
            {
                gtLogger.LogError("GroupManager", "Group json is missing a gigs key: {0}", jsonString);
                newGroup.GigsCompleted = 3;
            }
            else
            {
                newGroup.GigsCompleted = Convert.ToInt32(group["gigs"]);
            }

            // Parse the members...
            var rank = group["members"] as Dictionary<string, object>;

            // Returning here skips the assignment and the event, so listeners keep seeing the
            // previous group.
            if (rank == null)
            {
                gtLogger.LogError("GroupManager", "Failed to parse members from group json: {0}", jsonString);
                return;
            }

            bool foundPlayer = false;
            int memberCount = 0;

            foreach (KeyValuePair<string, object> keyvalueRank in rank)
            {
                memberCount++;

                var member = rank[keyvalueRank.Key] as Dictionary<string, object>;
                if (member == null)
                {
                    gtLogger.LogError("GroupManager", "Failed to parse members from group json: {0}", jsonString);
                    return;
                }
                
                SocialGroupMember newMember = new SocialGroupMember();
                if (!member.ContainsKey("id"))
                {
                    gtLogger.LogError("GroupManager", "Group json is missing an id key for member '{0}': {1}", keyvalueRank.Key, jsonString);
                    newMember.FriendId = "MissingId";
                }
                else
                {
                    newMember.FriendId = (string)member["id"];
                }

                if (!member.ContainsKey("rank"))
                {
                    gtLogger.LogError("GroupManager", "Group json is missing a rank key for member '{0}': {1}", keyvalueRank.Key, jsonString);
                }
                else
                {
                    // The new group's leader id is set as soon as a leader member is read.
                    if((string)member["rank"] == "leader")
                    {
                        newGroup.LeaderId = newMember.FriendId;
                        // This must run before joinedGroup is replaced further down, because
                        // CheckPlayerIsNewLeader compares against the old group's leader.
                        CheckPlayerIsNewLeader(newGroup.LeaderId);
                    }
                }

                if (!member.ContainsKey("join_time"))
                {
                    gtLogger.LogError("GroupManager", "Group json is missing a join_time for member '{0}': {1}", keyvalueRank.Key, jsonString);
                    // A missing join time becomes now, which places that member last in the sorted
                    // list.
                    newMember.JoinedTime = (int)gtTime.SecondsSince1970();
                }
                else
                {
                    newMember.JoinedTime = Convert.ToInt32(member["join_time"]);
                }

                // Recursive method for sorting the members
                if (newGroup.Members.Count >= 1)
                {
                    // Each member is inserted in order of JoinedTime, walking back from the last
                    // index, so the list stays sorted by join time as it is built.
                    newGroup.Members = SortMemberRecursively(newGroup.Members, newMember, newGroup.Members.Count - 1);
                }
                else
                {
                    newGroup.Members.Add(newMember);
                }

                //See if the player was kicked
                if (newMember.FriendId == PlayerId)
                {
                    foundPlayer = true;
                }

            }
            // A reply that lists members but not the player returns here, so joinedGroup is never
            // replaced with a group the player is not in.
            if (memberCount > 0 && !foundPlayer)
            {
                // Only a reply for the joined group tells of a kick: another group's reply (an
                // invite declined, a join requested) never held the player.
                if (joinedGroup != null && joinedGroup.Id == newGroup.Id)
                {
                    PlayerHasBeenKicked();
                }
                return;
            }

            // Parse the invites...
            if (!group.ContainsKey("invites"))
            {
                gtLogger.LogError("GroupManager", "Group json is missing invites array: {0}", jsonString);
            }
            else
            {
                var invites = group["invites"] as Dictionary<string, object>;
                if (invites != null)
                {
                    foreach (KeyValuePair<string, object> inviteKeyValue in invites)
                    {
                        // The key of each invite entry is the invited friend's id.
                        string id = inviteKeyValue.Key;

                        SocialGroupInvite invite = new SocialGroupInvite();
                        invite.FriendId = id;

                        var inviteValue = inviteKeyValue.Value as Dictionary<string, object>;

                        if (inviteValue == null || !inviteValue.ContainsKey("sent_at"))
                        {
                            gtLogger.LogError("GroupManager", "Group json is missing invites array: {0}", jsonString);
                            // A missing sent_at is stamped as now, so CanCancelInviteByID treats
                            // that invite as freshly sent.
                            invite.Timestamp = (int)gtTime.SecondsSince1970();
                        }
                        else
                        {
                            invite.Timestamp = Convert.ToInt32(inviteValue["sent_at"]);
                        }

                        newGroup.Invitations.Add(invite);
                    }
                }
            }

            string curGroupId = string.Empty;
            if (joinedGroup != null) { curGroupId = joinedGroup.Id; }

            joinedGroup = newGroup;

            // only save if we are a new group where we didn't have a id before
            if (curGroupId != joinedGroup.Id) {
                UpdateSaveData();
                GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
            }

            // Raised after joinedGroup has been replaced, once for each entry under result.
            OnGroupUpdatedEvent();
        }
    }

    /// <summary>
    /// An insertion step. While listIndex is above 0 and the new time is earlier, it moves one slot
    /// back. At the stopping point, it inserts before that slot if the new time is earlier, or
    /// after it otherwise. Example: times [10,30,50] with a new 20 start at index 2, step back past
    /// 50 and 30, stop at index 0, and since 20 is not below 10 it is inserted at 1, giving
    /// [10,20,30,50]. Equal times go after the existing member.
    /// </summary>
    private List<SocialGroupMember> SortMemberRecursively(List<SocialGroupMember> members, SocialGroupMember member, int listIndex)
    {
        if (listIndex > 0 && member.JoinedTime < members[listIndex].JoinedTime)
        {
            return SortMemberRecursively(members, member, listIndex - 1);
        }
        else
        {
            if (member.JoinedTime < members[listIndex].JoinedTime)
            {
                members.Insert(listIndex, member);
            }
            else
            {
                members.Insert(listIndex + 1, member);
            }

			return members;
        }
    }

    /// <summary>
    /// The name shown is taken from the first member of the stored group, which UpdateGroup keeps
    /// sorted by join time. The group is cleared locally and listeners are told.
    /// </summary>
    private void PlayerHasBeenKicked()
    {
        Friend leader = socialManager.GetFriend(joinedGroup.Members[0].FriendId);
        string leaderName = leader.Name;
        string groupName = joinedGroup.Name;

        GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Group", String.Format("{0} has kicked you from {1}.", leaderName, groupName), "OK");

        joinedGroup = null;
        OnGroupUpdatedEvent();
    }

    private void CheckPlayerIsNewLeader(string newLeaderId)
    {
        // The popup appears only when a group is held, its leader changed, and the new leader is
        // the player. The old leader's name comes from the previously held group.
        if (joinedGroup != null && newLeaderId != joinedGroup.LeaderId && newLeaderId == PlayerId)
        {            
            Friend oldLeader = socialManager.GetFriend(joinedGroup.LeaderId);
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Group Leader", String.Format("{0} has left {1}. You are the new leader of the group!", oldLeader.Name, joinedGroup.Name), "OK");
        }
    }

    #endregion

    #region Calls To Server

    /// <summary>
    /// A GET whose reply goes to OnGroupUpdateComplete. Like every call here, it calls Init, sets
    /// the endpoint, completion handler and method, and then sends with its salt.
    /// </summary>
    public void GetGroupData(string groupId)
    {
        gtRequest request = gtRequest.GetRequestGameObject("GetGroupRequest");
        string salt = SaltGroupGet;
        string endpoint = String.Format("/group/{0}?id={1}", groupId, PlayerId);

        request.Init();
        request.SetEndpoint(endpoint);
        request.CallOnComplete += OnGroupUpdateComplete;
        request.Method = gtRequest.RequestMethod.Get;
        request.Send(salt);
    }

    /// <summary>
    /// Tells the server to create a new group
    /// </summary>
    public void StartGroup()
    {
        // A name is picked at random from the loaded CSV list, and the list must hold at least one
        // name. It is escaped because it travels in the query string.
        int groupNameIndex = UnityEngine.Random.Range(0, groupNames.Count);
        string groupName = groupNames[groupNameIndex];

        string escapedGroupName = gtNetworkManager.EscapeURL(groupName);
        gtRequest request = gtRequest.GetRequestGameObject("CreateGroupRequest");
        string salt = SaltGroupCreate;
        string endpoint = string.Format("/group_create?id={0}&name={1}", PlayerId, escapedGroupName);

        request.Init();
        request.SetEndpoint(endpoint);
        request.CallOnComplete += OnGroupUpdateComplete;
        request.Method = gtRequest.RequestMethod.Post;
        request.Send(salt);
    }

    private void JoinGroup(string groupId, string leaderId)
    {
        // Stored for OnGroupUpdateComplete, which reports a 400 reply as the group of this friend
        // being full.
        joinAttemptFriendID = leaderId;
        gtRequest request = gtRequest.GetRequestGameObject("JoinGroupRequest");
        string salt = SaltGroupJoin;
        string endpoint = String.Format("/group_join/{0}?id={1}", groupId, PlayerId);

        request.Init();
        request.SetEndpoint(endpoint);
        request.CallOnComplete += OnGroupUpdateComplete;
        request.Method = gtRequest.RequestMethod.Post;
        request.Send(salt);
    }

    /// <summary>
    /// Change the name of your group
    /// </summary>
    /// <param name="name">The new name of the group</param>
    public void RenameGroup(string name)
    {
        // The player-typed name is escaped because it becomes a query parameter.
        string escapedName = gtNetworkManager.EscapeURL(name);
        gtRequest request = gtRequest.GetRequestGameObject("RenameGroupRequest");
        string salt = SaltGroupName;
        string endpoint = String.Format("/group_name/{0}?id={1}&name={2}",
                                        joinedGroup.Id,
                                        PlayerId,
                                        escapedName);

        request.Init();
        request.SetEndpoint(endpoint);
        request.CallOnComplete += OnGroupUpdateComplete;
        request.Method = gtRequest.RequestMethod.Post;
        request.Send(salt);
    }

    /// <summary>
    /// Sends a group invitation to a user's ID
    /// </summary>
    /// <param name="id">The friend to send a group invitation to</param>
    public void SendGroupInvite( string id )
    {
        gtRequest request = gtRequest.GetRequestGameObject("InviteRequest");
        string salt = SaltGroupInvite;
        string endpoint = String.Format("/group_invite/{0}?id={1}&invitee={2}",
                                        joinedGroup.Id,
                                        PlayerId,
                                        id);

        request.Init();
        request.SetEndpoint(endpoint);
        request.CallOnComplete += OnGroupUpdateComplete;
        request.Method = gtRequest.RequestMethod.Post;
        request.Send(salt);
    }

    /// <summary>
    /// The opposite of sending an invite, cancels an invite at a friend
    /// </summary>
    /// <param name="inviteeId"></param>
    public void CancelGroupInvite( string inviteeId, string groupId = null ) {

        // Without a group id, the joined group is used. OnInviteReceived passes the id explicitly
        // because the player is not in that group.
        if (groupId == null) { groupId = joinedGroup.Id; }

        gtRequest request = gtRequest.GetRequestGameObject("CancelInviteRequest");
        string salt = SaltGroupCancelInvite;
        string endpoint = String.Format("/group_cancel_invite/{0}?id={1}&invitee={2}",
                                        groupId,
                                        PlayerId,
                                        inviteeId);

        request.Init();
        request.SetEndpoint(endpoint);
        request.CallOnComplete += OnGroupUpdateComplete;
        request.Method = gtRequest.RequestMethod.Post;
        request.Send(salt);
    }

    /// <summary>
    /// Leave your current group
    /// </summary>
    public void LeaveJoinedGroup()
    {
        // A computer-run group exists only on this client, so it is left here and the server,
        // which knows no such group, is not asked.
        if (joinedGroup.IsNpc)
        {
            GameManager.Instance.GetGtComponent<gtVariableTable>().SetValue(JoinNpcGroup, 0);
            joinedGroup = null;
            return;
        }

        // A server group stays in joinedGroup until OnLeaveComplete sees a 200 reply.
        gtRequest request = gtRequest.GetRequestGameObject("LeaveRequest");
        string salt = SaltGroupLeave;
        string endpoint = String.Format("/group_leave/{0}?id={1}", joinedGroup.Id, PlayerId);

        request.Init();
        request.SetEndpoint(endpoint);
        request.CallOnComplete += OnLeaveComplete;
        request.Method = gtRequest.RequestMethod.Post;
        request.Send(salt);
    }

    /// <summary>
    /// Kick a member from the group provided that you are the leader
    /// </summary>
    /// <param name="id">The member ID to remove from the group</param>
    public void KickGroupMember(string id)
    {
        // Whether the kick is allowed is decided by the server. On success, the rebuilt group no
        // longer lists the member.
        gtRequest request = gtRequest.GetRequestGameObject("KickRequest");
        string salt = SaltGroupKick;
        string endpoint = String.Format("/group_kick/{0}/{1}?id={2}", joinedGroup.Id, id, PlayerId);

        request.Init();
        request.SetEndpoint(endpoint);
        request.CallOnComplete += OnGroupUpdateComplete;
        request.Method = gtRequest.RequestMethod.Post;
        request.Send(salt);
    }

    public void RequestGroupInvite( string id ) {

        // The friend must be known to SocialManager, because the target group is taken from the
        // friend's GroupID.
        Friend friend = socialManager.GetFriend(id);

        gtRequest request = gtRequest.GetRequestGameObject("RequestInviteRequest");
        string salt = SaltGroupRequestInvite;
        string endpoint = String.Format("/group_request_invite/{0}?id={1}",
                                        friend.GroupID,
                                        PlayerId);

        request.Init();
        request.SetEndpoint(endpoint);
        request.CallOnComplete += OnGroupUpdateComplete;
        request.Method = gtRequest.RequestMethod.Post;
        request.Send(salt);
    }

    #endregion

    #region Response Callbacks

    /// <summary>
    /// Shared by every group call. A 200 reply rebuilds the group from the body, and a 400 reply
    /// is shown as a full group for the friend stored in joinAttemptFriendID, when that names a
    /// friend; otherwise it is logged as a failure.
    /// </summary>
    private void OnGroupUpdateComplete(gtResponse response)
    {
        // The body is logged before the status check, so failed replies are recorded too.
        gtLogger.Log(moduleName, "Message response:\n{0}", response.ResponseString);

        if (response.StatusCode == 200)
        {
            gtLogger.LogSuccess(moduleName, "Group update succeeded!");
            UpdateGroup(response.ResponseString);
        }
        else if (response.StatusCode == 400 && socialManager.GetFriend(joinAttemptFriendID) != null)
        {
            Friend friend = socialManager.GetFriend(joinAttemptFriendID);
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Whoops!", String.Format("You cannot join {0}'s krew because {1} is full.", friend.Name, friend.GroupName), "OK");
        }
        else
        {
            gtLogger.LogError(moduleName, "Group update failed with status {0} {1}", response.StatusCode, response.GetStatusString());
        }
    }

    /// <summary>
    /// Uses its own handler instead of OnGroupUpdateComplete because a successful leave just clears
    /// the group. A failure keeps joinedGroup unchanged.
    /// </summary>
    private void OnLeaveComplete(gtResponse response)
    {
        if (response.StatusCode == 200)
        {
            gtLogger.LogSuccess(moduleName, "Leave group succeeded!");
            // A computer-run group joined while the leave was on its way stays.
            if (joinedGroup != null && !joinedGroup.IsNpc)
            {
                joinedGroup = null;
            }
        }
        else
        {
            gtLogger.LogError(moduleName, "Leave group failed with status {0} {1}", response.StatusCode, response.GetStatusString());
        }
    }

    #endregion

    /// <summary>
    /// Carries no arguments, so subscribers read JoinedGroup to see the new state, which may be
    /// null after a kick.
    /// </summary>
    public delegate void GroupUpdatedCallback();
}
