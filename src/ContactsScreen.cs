/*
 * Lists the player's NPC contacts, friends or group members in a pooled scroll view and drives one
 * action button whose meaning depends on how the screen was opened. HandleUIOpenEvent sets
 * screenType from the open data, and screenType then filters the lists, picks the button sprites
 * and decides what GiftButtonClicked does. ShowContactsOfType stores the chosen list in
 * currentNPCList, which GetCount and GetItem read to fill rows, and LoadCharacter selects its
 * first entry through CharacterSelected, which sets selectedId. Social sign-in labels are
 * refreshed from Start, OnResume and the login callbacks.
 */
using System;
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.UI;
using Prime31;
using UnityEngine;

/// <summary>
/// GetCount, GetItemHeight and GetItem supply the rows for gtScrollRect, which draws them from the
/// pool registered in Start.
/// </summary>
public class ContactsScreen : UICanvasScreen, gtScrollRectItemCreator {
    /// <summary>
    /// Open-data strings that HandleUIOpenEvent compares against to choose AddDate or AddCostar
    /// mode.
    /// </summary>
    public const string DATE_SCREEN_TYPE = "Date";
    public const string COSTAR_SCREEN_TYPE = "Costar";

    public enum ScreenTab {
        None = 0,
        Contacts= 1,
        Friends = 2,
        Group = 3
    }

    public enum ScreenType {
        Normal = 0,
        AddDate = 1,
        AddCostar = 2,
    }
    
	/// <summary>
	/// Pool key used both when registering the pool in Start and when taking rows in GetItem, so
	/// the two must stay equal.
	/// </summary>
	private const string ContactItem = "contact_item";

    public delegate int GetCountCallback();
    public GetCountCallback OnGetCount;

    [SerializeField] private Transform contactsList;
    public Transform ContactsList {
        get { return contactsList;}
    }

    [SerializeField] private BaseContactUIItem contactUIPrefab;
    [SerializeField] private gtScrollRect gtScrollRect;
    [SerializeField] private gtToggle allContactsToggle;
    [SerializeField] private GroupTab groupTab;

    [SerializeField] private gtButton sendGiftButton;
    [SerializeField] private gtButton gigStartButton;
    
    [SerializeField] private GameObject noFriendsObj;
    [SerializeField] private gtUIText noFriendsText;
    
    [SerializeField] private PlacedCharacter placedCharacter;
    [SerializeField] private string facebookInviteTitle;
    [SerializeField] private string facebookInviteMessage;
    
    /// <summary>
    /// Character limit applied by ShortenAccountName to every sign-in label.
    /// </summary>
    [SerializeField] private int maxAccountNameLength = 8;
    
    /// <summary>
    /// Each sprite has a 2x partner, and the code always assigns the pair together to sprite and
    /// sprite2x.
    /// </summary>
    [SerializeField] private Sprite regularButtonSprite;
    [SerializeField] private Sprite regularButtonSprite2x;
    [SerializeField] private Sprite nonRegButtonSprite;
    [SerializeField] private Sprite nonRegButtonSprite2x;
    [SerializeField] private Sprite makeupButtonSprite;
    [SerializeField] private Sprite makeupButtonSprite2x;
    
    [SerializeField] private gtUIText facebookLoginOnText;
    [SerializeField] private gtUIText facebookLoginOffText;
    [SerializeField] private gtUIText gamecenterLoginOnText;
    [SerializeField] private gtUIText gamecenterLoginOffText;
    
    /// <summary>
    /// Holds the rows for the Contacts and Friends tabs and is null on the Group tab. In Normal
    /// mode it is the NPCManager's own list object, not a copy.
    /// </summary>
    private List<NPC> currentNPCList;
    
    /// <summary>
    /// Starts as None so that the first ShowAllContacts always differs from it and rebuilds the
    /// list.
    /// </summary>
    private ScreenTab currentTab = ScreenTab.None;
    public ScreenTab CurrentTab {
        get { return currentTab; }
    }

    private ScreenType screenType = ScreenType.Normal;
    public ScreenType CurrentType {
        get { return screenType;  }
    }
    
    public GameObject ContactObject {
        get { return contactUIPrefab.gameObject; }
    }

    public PlacedCharacter PlacedCharacter {
        get { return placedCharacter; }
    }

    public gtScrollRect GtScrollRect {
        get { return this.gtScrollRect; }
    }
    
    /// <summary>
    /// Id of the highlighted row. CharacterSelected sets it, GetItem compares each row against it,
    /// and GiftButtonClicked and AcceptMakeup act on it.
    /// </summary>
    private string selectedId;
    public string SelectedId {
        get { return selectedId; }
        set { selectedId = value; }
    }

    private FacebookManager faceBookMan;

    protected override void Start ()
	{
		base.Start();

        // Subscriptions and label setup run only in play mode, not when the component starts in
        // the editor.
        if (Application.isPlaying) {
            faceBookMan = GameManager.Instance.GetGtComponent<FacebookManager>();
            if (ASocial_Wrapper.Instance != null) {
                ASocial_Wrapper.Instance.OnMarketLoginSuccess += OnGameCenterLoggedIn;
            }
        
            // This handler is removed in HandleUICloseEvent, and the friends-list handler below is
            // removed in Shutdown.
            faceBookMan.OnFacebookLogin += OnFacebookLoggedIn;

            SocialManager socMan = GameManager.Instance.GetGtComponent<SocialManager>();
            socMan.OnFriendsListUpdated += HandleOnFriendsListUpdated;

            // The pool has to exist before any refresh asks GetItem for rows.
            GtScrollRect.SetItemPools(new Dictionary<string, GameObject>() {
                { ContactItem, contactUIPrefab.gameObject }
            });
            
            // The action buttons stay hidden until a non-empty list is shown.
            if (currentNPCList == null || currentNPCList.Count == 0) {
                HideButtons();
            }

            if (ASocial_Wrapper.Instance != null && ASocial_Wrapper.Instance.IsSignedIn()) {
                gamecenterLoginOffText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
                gamecenterLoginOnText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
            } else {
                gamecenterLoginOffText.SetText("SIGN IN");
                gamecenterLoginOnText.SetText("SIGN IN");
            }

            if (faceBookMan.IsLoggedIn()) {
                faceBookMan.GetMe(HandleFacebookGetMe);
            } else {
                facebookLoginOffText.SetText("SIGN IN");
                facebookLoginOnText.SetText("SIGN IN");
            }
        }
        
        if (CustomAndroidUtils.Instance != null) {
            CustomAndroidUtils.Instance.ChangeGameCenterForAndroid();
        }
        
        BottomHUD.BottomHubButtonPressed backDelegate = OnBackButton;
        // The bottom button reads "Cancel" when the screen was opened to pick a date or co-star.
        BottomHUD.UpdateOkButton(true, screenType == ScreenType.Normal ? "OK" : "Cancel", 0, 0, 0, null, backDelegate);
	}

    /// <summary>
    /// Re-reads both sign-in states, for example after the app returns to the foreground. With no
    /// ASocial_Wrapper it returns at once and leaves the labels unchanged. The Facebook state comes
    /// from the wrapper here, not from faceBookMan.
    /// </summary>
    public void OnResume() {
	    gtLogger.Log("DBG", "ContactsScreen.OnResume()");
        if (ASocial_Wrapper.Instance == null) { return; }
        if (ASocial_Wrapper.Instance.IsSignedIn()) {
            gtLogger.Log("DBG", "ContactsScreen Social Signed In");
            gamecenterLoginOffText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
            gamecenterLoginOnText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
        } else {
            gtLogger.Log("DBG", "ContactsScreen Social Not Signed In");
            gamecenterLoginOffText.SetText("SIGN IN");
            gamecenterLoginOnText.SetText("SIGN IN");
        }

        if (ASocial_Wrapper.Instance.IsFacebookLoggedIn()) {
            gtLogger.Log("DBG", "ContactsScreen Facebook Signed In");
            GameManager gm = GameManager.Instance;
            FacebookManager fMan = gm.GetGtComponent<FacebookManager>();
            fMan.GetMe(HandleFacebookGetMe);
        } else {
            gtLogger.Log("DBG", "ContactsScreen Facebook Not Signed In");
            facebookLoginOnText.SetText("SIGN IN");
            facebookLoginOffText.SetText("SIGN IN");
        }
    }

    /// <summary>
    /// Cuts the name to maxAccountNameLength characters: with the default 8, "Alexandra" becomes
    /// "Alexandr", and shorter names pass unchanged. The name must not be null.
    /// </summary>
    public string ShortenAccountName(string name) {
        if (name.Length > maxAccountNameLength) {
            name = name.Substring(0, maxAccountNameLength );
        }
        return name;
    }

    /// <summary>
    /// Every row has the prefab's height, whatever the index.
    /// </summary>
    public float GetItemHeight(int index) {
        return contactUIPrefab.GetComponent<RectTransform>().rect.height;
    }

	
	/// <summary>
	/// Returns 0 when no NPC list has been set yet. On the Group tab the count comes from groupTab
	/// instead.
	/// </summary>
	public int GetCount()
    {
        if (currentTab != ScreenTab.Group) {
            return currentNPCList == null ? 0 : currentNPCList.Count;
        }
        return groupTab.ContactList.Count;
	}


	/// <summary>
	/// Rows are recycled from the pool, so every field, including the selection state, is written
	/// again for each index.
	/// </summary>
	public GameObject GetItem(gtScrollRect scrollRect, int index) {
		GameObject obj = scrollRect.GetPooledItem(ContactItem);

        if (currentTab != ScreenTab.Group) {
            ContactUI contactUI = obj.GetComponent<ContactUI>();
            NPC npc = currentNPCList[index];
            string fullName = npc.FirstName + " " + npc.LastName;
            NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
            // Real friends show the word "friend" where other NPCs show their profession text.
            if (!npc.isRealFriend) {
                contactUI.Base.Init(fullName, npc.UniqueId, npcMan.jobData.GetJobDisplayText(npc.Profession), npc.GroupName, null);
            } else {
                contactUI.Base.Init(fullName, npc.UniqueId, "friend", npc.GroupName, null);
            }
            contactUI.Init(npc);
            contactUI.DisableOtherComponentObjects();

            // Recomputed on every reuse, so a recycled row cannot keep an old highlight.
            contactUI.Base.SetSelected(selectedId == npc.UniqueId);
        } else {
            // Group rows are filled entirely by groupTab.
            groupTab.HandleOnContactSetActive(index, obj);
        }
        
		return obj;
	}

    public void SetScrollerActive(bool active) {
        gtScrollRect.gameObject.SetActive(active);
    }

    public void ShowAllContacts() {
        ShowAllContacts(false);
    }

    /// <summary>
    /// forceRefresh rebuilds the list even when the Contacts tab is already showing. Without it,
    /// ShowContactsOfType skips the rebuild and only the character selection runs again.
    /// </summary>
    public void ShowAllContacts(bool forceRefresh) {
        List<NPC> npcList = GetNPCListForScreenType(false);
        ShowContactsOfType(ScreenTab.Contacts, npcList, forceRefresh);
        LoadCharacter();
    }

    public void ShowFriends() {
        ShowFriends(false);
    }

    public void ShowFriends(bool forceRefresh) {
        List<NPC> npcList = GetNPCListForScreenType(true);
        ShowContactsOfType(ScreenTab.Friends, npcList, forceRefresh);
        LoadCharacter();
    }

    /// <summary>
    /// Clearing currentNPCList makes GetCount and GetItem use groupTab, which handles its own
    /// display.
    /// </summary>
    public void ShowGroup() {
        currentTab = ScreenTab.Group;
        currentNPCList = null;
        
        groupTab.SetupDisplay();
    }

    /// <summary>
    /// Rebuilds whichever tab is showing. While the tab is still None it does nothing.
    /// </summary>
    public void RefreshScreen() {
        if (currentTab == ScreenTab.Contacts) {
            ShowAllContacts(true);
        } else if (currentTab == ScreenTab.Friends) {
            ShowFriends(true);
        } else if (currentTab == ScreenTab.Group) {
            ShowGroup();
        }
    }

    /// <summary>
    /// Works as a three-state toggle. If not logged in, it logs in. If logged in but
    /// clicked_fb_like is 0, it opens the Facebook link, sets the flag and thanks the player. Once
    /// the flag is 1, it logs out. The flag stays at 1 after logout, so after the next login
    /// HandleFacebookGetMe shows the name instead of "Like".
    /// </summary>
    public void FacebookSignInClicked() {
        if (faceBookMan.IsLoggedIn()) {
            // track button clicks
            VariableTable varTab = GameManager.Instance.GetGtComponent<VariableTable>();
            if (varTab.GetValue("clicked_fb_like") == 0)
            {
                faceBookMan.GetMe(HandleFacebookGetMe);
                varTab.SetValue("clicked_fb_like", 1); // clicked FB like
                // The link opens only when a "facebook" entry exists, but the thank-you popup
                // appears either way.
                if (GameManager.Instance.Links.ContainsKey("facebook")) {
                    Application.OpenURL(GameManager.Instance.Links["facebook"]);
                }
                GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Liked!",
                    "Thanks for liking Star Sisters on Facebook!", "ok", null,
                    "popup_generic", true);
            } else {
                // logged in and already liked, log out
                faceBookMan.LogOut();
                facebookLoginOnText.SetText("SIGN IN");
                facebookLoginOffText.SetText("SIGN IN");
            }
        } else {
            faceBookMan.LogIn();
        }
    }

    public void FacebookInviteClicked() {
        faceBookMan.ShowInviteWindow(facebookInviteTitle, facebookInviteMessage);
    }

    /// <summary>
    /// Signs in when signed out. Otherwise it shows the platform social popup.
    /// </summary>
    public void GameCenterSignInClicked() {
        if (!ASocial_Wrapper.Instance.IsSignedIn()) {
            ASocial_Wrapper.Instance.SignIn();
        } else {
            CustomAndroidUtils.Instance.ShowSocialPopup();
        }
    }

    /// <summary>
    /// Needs a joined group and a startable gig. The first time, an explanation popup appears whose
    /// OK callback continues to ShowGigStartPopup. Later clicks go there directly.
    /// </summary>
    public void GigButtonClicked() {
        GigManager gigMan = GameManager.Instance.GetGtComponent<GigManager>();
        GroupManager groupMan = GameManager.Instance.GetGtComponent<GroupManager>();
        if (gigMan == null || groupMan == null) { return; }
        
        if (groupMan.JoinedGroup == null) {
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(
                "Whoops!", 
                "You are not part of a krew!", 
                "okay", 
                null, 
                "popup_generic", 
                true);
        } else if (gigMan.CanStartNewGig()) {
            VariableTable varTab = GameManager.Instance.GetGtComponent<VariableTable>();
            if (varTab.GetValue("krew_gig_button") == 0)
            {
                string groupName = "group_name";
                string gigPopupText = string.Format("You can do a gig with {0} once per day. Get a 5-star rating on the gig to earn a free giftbox!\n\nYour post requesting a gig will appear on other group members' feeds. Only two other group members can like your post.", groupName);
                GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Group Gig", gigPopupText, "okay", ShowGigStartPopup, 
                    "popup_generic", true);
            } else {
                ShowGigStartPopup(null);
            }
            // Disabled to block repeat taps. EnableGigStartButton, passed to PopupGigStart as its
            // callback, turns it back on.
            gigStartButton.enabled = false;
        }
    }

    /// <summary>
    /// What happens depends on screenType and the selected NPC's relationship. In AddDate mode, a
    /// romantic NPC with status 1 starts a date audition here, and one with status -1 gets the
    /// make-up popup. In AddCostar mode, a professional NPC becomes the current project's co-star.
    /// In Normal mode, status -1 romantic NPCs get the make-up popup and everyone else gets a gift.
    /// The method does nothing when the id matches no NPC.
    /// </summary>
    public void GiftButtonClicked() {
        NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(SelectedId);
        Friend friend = GameManager.Instance.GetGtComponent<SocialManager>().GetFriend(SelectedId);

        if (npc == null) { return; }

        if (screenType == ScreenType.AddDate) {
            // A friend-backed NPC with no relationship type is promoted and given status 1, so the
            // romantic check below succeeds in the same click.
            if (friend != null && !npc.isRomanticContact() && !npc.isProfessionalContact()) {
                npc.SetRelationshipType("non_professional");
                npc.RelationshipStatus = 1;
            }
            if (npc.isRomanticContact() && npc.RelationshipStatus == 1) {
                    GameManager.Instance.GetGtComponent<ProjectManager>().StartDateAuditionByLocation(gtLocation.CurrentLocation.Data.UniqueId, SelectedId);
                    GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(gtLocation.CurrentLocation.Data);
                    // Closes this screen once the date is set and the scene transition has
                    // started.
                    Shutdown();
            }
            else if (npc.isRomanticContact() && npc.RelationshipStatus == -1) {
                GameManager.Instance.GetGtComponent<NPCManager>().TriggerMakeupPopup(npc);
            }
        }
        else if (screenType == ScreenType.AddCostar) {
            // Same promotion as in date mode, but to a professional contact.
            if (friend != null && !npc.isRomanticContact() && !npc.isProfessionalContact()) {
                npc.SetRelationshipType("professional");
                npc.RelationshipStatus = 1;
            }
            ProjectManager.ProjectInstance projectInstance = GameManager.Instance.GetGtComponent<ProjectManager>().GetProjectInstanceForScene(gtLocation.CurrentLocation.Data.UniqueId);
            // Nothing happens if the current location has no project instance.
            if (npc.isProfessionalContact() && projectInstance != null) {
                GameManager.Instance.GetGtComponent<ProjectManager>().SetProjectCostarNpc(projectInstance,selectedId);
                GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(gtLocation.CurrentLocation.Data);
                Shutdown();
            }
        }
        else if (npc.isRomanticContact() && npc.RelationshipStatus == -1) {
            GameManager.Instance.GetGtComponent<NPCManager>().TriggerMakeupPopup(npc);
        }
        else {
            SendGift(SelectedId);
        }
    }

    public void TransitionIn() {
        // A normalized position of 1 scrolls the list back to the top.
        gtScrollRect.verticalNormalizedPosition = 1f;
    }

    public void TransitionOut () {
    }

    public void HideButtons() {
        sendGiftButton.gameObject.SetActive(false);
        gigStartButton.gameObject.SetActive(false);
    }

    public void ShowGiftButton() {
        sendGiftButton.gameObject.SetActive(true);
        gigStartButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Swaps in the make-up sprites and shows the button only when the image and both sprites
    /// exist. Otherwise the buttons keep their current visibility.
    /// </summary>
    private void ShowMakeUpButton() {
        gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
        if (btnImg != null && makeupButtonSprite != null && makeupButtonSprite2x != null) {
            btnImg.sprite = makeupButtonSprite;
            btnImg.sprite2x = makeupButtonSprite2x;
            ShowGiftButton();
        }
    }

    public void ShowKrewButton() {
        sendGiftButton.gameObject.SetActive(false);
        gigStartButton.gameObject.SetActive(false);
    }

    public void SendGift(string friendId) {
        GiftingEngine giftEng = GameManager.Instance.GetGtComponent<GiftingEngine>();
        giftEng.StartGifting(friendId);
    }
    
    /// <summary>
    /// Places a character for the id and sets the button. The id is checked first as a social
    /// friend, then as an NPC, and the player is the fallback. The friend branch expects an NPC
    /// with the same id to exist.
    /// </summary>
    public void CharacterSelected(string friendId) {
        selectedId = friendId;

        NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
        SocialManager socMan = GameManager.Instance.GetGtComponent<SocialManager>();
        ProjectManager projectMan = GameManager.Instance.GetGtComponent<ProjectManager>();
        
        Friend friend = socMan.GetFriend(friendId);
        NPC npc = npcMan.GetNPCByUniqueId(friendId);
        bool alreadyCostar = projectMan.NPCAlreadyCostar(friendId);
        bool alreadyDate = projectMan.NPCAlreadyDate(friendId);

        if (friend != null) {
            PlacedCharacter.PlaceFriendCharacter(friend);
            GtScrollRect.RefreshObjects();

            // In AddCostar mode, an eligible friend who is not already a co-star gets the button
            // and the method returns. Otherwise control drops to the date check below, and because
            // the mode is not AddDate it reaches the make-up-or-hide branch.
            if (screenType == ScreenType.AddCostar) {
                if (npc.isProfessionalContact() || (!npc.isProfessionalContact() && !npc.isRomanticContact())) {
                    if (!alreadyCostar) {
                        ShowGiftButton();
                        return;
                    }
                }
            }

            // Friends in date mode get the make-up sprite when the relationship status is -1, or
            // the date sprite when they are romantic or unclassified.
            if (screenType == ScreenType.AddDate && !alreadyDate) {
                if (npc.isRomanticContact() && npc.RelationshipStatus == -1) {
                    ShowMakeUpButton();
                }
                else if (npc.isRomanticContact() || (!npc.isProfessionalContact() && !npc.isRomanticContact())) {
                    gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
                    if (btnImg != null && nonRegButtonSprite != null && nonRegButtonSprite2x != null) {
                        btnImg.sprite = nonRegButtonSprite;
                        btnImg.sprite2x = nonRegButtonSprite2x;
                        ShowGiftButton();
                    }
                }
                else {
                    HideButtons();
                }
            }
            else {
                if (npc.isRomanticContact() && npc.RelationshipStatus == -1) {
                    ShowMakeUpButton();
                }
                else {
                    HideButtons();
                }
            }
        } else if (npc != null) {
            PlacedCharacter.PlaceNPCCharacter(npc);
            GtScrollRect.RefreshObjects();

            if (screenType == ScreenType.AddDate) {
                if (npc.isRomanticContact() && !alreadyDate) {
                    gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
                    if (btnImg != null) {
                        // The make-up sprite wins when the status is -1. Otherwise the date sprite
                        // is used. Either way the button is shown.
                        if (makeupButtonSprite != null && makeupButtonSprite2x != null && npc.RelationshipStatus == -1) {
                            btnImg.sprite = makeupButtonSprite;
                            btnImg.sprite2x = makeupButtonSprite2x;
                        } else if (nonRegButtonSprite != null && nonRegButtonSprite2x != null) {
                            btnImg.sprite = nonRegButtonSprite;
                            btnImg.sprite2x = nonRegButtonSprite2x;
                        }
                        ShowGiftButton();
                    }
                }
                else {
                    HideButtons();
                }
            }
            else if (screenType == ScreenType.AddCostar) {
                if (npc.isProfessionalContact() && !alreadyCostar) {
                    ShowGiftButton();
                }
                else {
                    HideButtons();
                }
            }
            else {
                // In Normal mode the button appears only for make-up. In every other case the
                // regular sprite is restored and the buttons are hidden.
                gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
                if (npc.isRomanticContact() && npc.RelationshipStatus == -1) {
                    btnImg.sprite = makeupButtonSprite;
                    btnImg.sprite2x = makeupButtonSprite2x;
                    ShowGiftButton();
                }
                else {
                    btnImg.sprite = regularButtonSprite;
                    btnImg.sprite2x = regularButtonSprite2x;
                    HideButtons();
                }
                btnImg.SetNativeSize();
            }
        } else if (GameManager.Instance.GetGtComponent<Player>() != null) {
            PlacedCharacter.PlacePlayerCharacter(true);
            GtScrollRect.RefreshObjects();
            HideButtons();
        }
    }

    /// <summary>
    /// Make-up costs Fame/10 gems, rounded up: Fame 45 gives (int)4.5 = 4, plus 1 for the remainder
    /// 5, so 5 gems. Fame 40 gives exactly 4. On success the status becomes 1 and the next breakup
    /// time is pushed forward.
    /// </summary>
    public void AcceptMakeup(Alert alert) {
        NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(alert.AdditionalData);
        if (npc != null) {
            int makeupCost = (int)(npc.Fame / 10.0);
            if (npc.Fame % 10 != 0) {
                makeupCost++;
            }

            if (GameManager.Instance.CheckCost("gems", makeupCost)) {
                GameManager.Instance.SpendCost("gems", makeupCost);
                npc.RelationshipStatus = 1;
                npc.NextBreakup = (int) gtTime.SecondsSince1970() + 129600;      // 36 hour btw
                // Only rows that currently exist under the scroll content are searched. The one
                // whose FriendID matches selectedId has its romantic icon reset.
                ContactUI[] asdf = GtScrollRect.content.GetComponentsInChildren<ContactUI>();
                for (int i = 0; i < asdf.Length; i++) {
                    if (asdf[i].GetComponent<BaseContactUIItem>().FriendID == selectedId){
                        asdf[i].ResetRomanticIcon();
                        break;
                    }
                }
                // Restores the sprite for the current mode: the regular sprite in Normal mode, the
                // date/co-star sprite otherwise.
                gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
                if (screenType == ScreenType.Normal) {
                    btnImg.sprite = regularButtonSprite;
                    btnImg.sprite2x = regularButtonSprite2x;
                } else {
                    btnImg.sprite = nonRegButtonSprite;
                    btnImg.sprite2x = nonRegButtonSprite2x;
                }
                btnImg.SetNativeSize();
                // In AddDate mode the button stays visible, because the NPC now has status 1 and
                // GiftButtonClicked will start a date.
                if (screenType != ScreenType.AddDate) {
                    HideButtons();
                }
            } else {
                // Without enough gems, nothing changes and the not-enough-currency popup shows the
                // cost.
                string fillerText = string.Format("You do not have enough K-Gems to make up with {0} {1}.", npc.FirstName, npc.LastName);
                GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency(
                    "gems", 
                    makeupCost, 
                    fillerText);
            }
        }
    }

    public override string ScreenName {
        get { return "Contacts"; }
    }
    
    protected override void OnOpenAnimFinished(TweenerAnimationCurve tweener) {
        // The list is first built only after the open animation ends.
        ShowAllContacts();
    }

    /// <summary>
    /// Null or any other string selects Normal mode. A non-string object would fail the cast. The
    /// date and co-star modes also switch the button to the non-regular sprite.
    /// </summary>
    protected override void HandleUIOpenEvent(object data) {
        if ((string)data == DATE_SCREEN_TYPE) {
            screenType = ScreenType.AddDate;
            gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
            btnImg.sprite = nonRegButtonSprite;
            btnImg.sprite2x = nonRegButtonSprite2x;
            btnImg.SetNativeSize();
        }
        else if ((string) data == COSTAR_SCREEN_TYPE) {
            screenType = ScreenType.AddCostar;
            gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
            btnImg.sprite = nonRegButtonSprite;
            btnImg.sprite2x = nonRegButtonSprite2x;
            btnImg.SetNativeSize();
        }
        else {
            screenType = ScreenType.Normal;
        }
    }

    protected override void HandleUICloseEvent(string openingScreen = "") {
        // Resets the toggle to the all-contacts tab for the next opening.
        allContactsToggle.isOn = true;
        faceBookMan.OnFacebookLogin -= OnFacebookLoggedIn;
        // true only when the opening screen is "Quest", and it is passed on as waitForClose.
        bool showQuestChars = !String.IsNullOrEmpty(openingScreen) && openingScreen == "Quest";

        Shutdown(showQuestChars);
    }

    /// <summary>
    /// Clears the icon cache, removes the friends-list handler added in Start and hides the bottom
    /// OK button before the base shutdown.
    /// </summary>
    protected override void Shutdown(bool waitForClose) {
        CustIconCache custIconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        if (custIconCache != null) {
            custIconCache.ClearCache();
        }

        SocialManager socMan = GameManager.Instance.GetGtComponent<SocialManager>();
        socMan.OnFriendsListUpdated -= HandleOnFriendsListUpdated;
		BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null);
        base.Shutdown(waitForClose);
    }

    public override void OnBackButton() {
        BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null);
        base.OnBackButton();
    }

    public override void AndroidClose() {
        OnBackButton();
    }

    /// <summary>
    /// Selects the first row, or removes the placed character when the list is empty.
    /// currentNPCList must not be null here.
    /// </summary>
    private void LoadCharacter() {
        if (currentNPCList.Count > 0) {
            CharacterSelected(currentNPCList[0].UniqueId);
        }
        else {
            PlacedCharacter.RemovePlacedCharacter();
        }
    }

	/// <summary>
	/// The friends result is only logged. The GetMe call refreshes the Facebook label.
	/// </summary>
	void OnFacebookLoggedIn()
	{
	    faceBookMan.GetFriends( GotFriendsExample );
	    faceBookMan.GetMe(HandleFacebookGetMe);
	}

    /// <summary>
    /// Normal mode returns the manager's list itself. AddDate keeps romantic or unclassified NPCs,
    /// and AddCostar keeps professional or unclassified ones. For example, a professional contact
    /// is left out of the date list, and an NPC with neither type appears in both lists.
    /// </summary>
    private List<NPC> GetNPCListForScreenType(bool friends) {
        NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
        List<NPC> npcList = friends ? npcMan.Friends : npcMan.Contacts;
        List<NPC> curNPCList = new List<NPC>();

        if (screenType == ScreenType.Normal) {
            curNPCList = npcList;
        }
        else if (screenType == ScreenType.AddDate) {
            for (int i = 0; i < npcList.Count; i++) {
                if (npcList[i].isRomanticContact() || (!npcList[i].isRomanticContact() && !npcList[i].isProfessionalContact())) {
                    curNPCList.Add(npcList[i]);
                }
            }
        }
        else if (screenType == ScreenType.AddCostar) {
            for (int i = 0; i < npcList.Count; i++) {
                if (npcList[i].isProfessionalContact() || (!npcList[i].isRomanticContact() && !npcList[i].isProfessionalContact())) {
                    curNPCList.Add(npcList[i]);
                }
            }
        }

        return curNPCList;
    }

    private void OnGameCenterLoggedIn() {
        if (gamecenterLoginOffText != null && gamecenterLoginOnText != null && ASocial_Wrapper.Instance != null) {
            gamecenterLoginOffText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
            gamecenterLoginOnText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
        }
    }

    /// <summary>
    /// Any friends-list change forces the current tab to rebuild.
    /// </summary>
    void HandleOnFriendsListUpdated(List<Friend> obj) {
        RefreshScreen();
    }

    void GotFriendsExample( string str, FacebookFriendsResult result )
	{
		gtLogger.Log("social", "Got Friends {0}", str);
		foreach (FacebookFriend friend in result.data) 
		{
			gtLogger.Log("social", "{0} : {1}", friend.id, friend.name);
		}
	}
    
    /// <summary>
    /// Until clicked_fb_like is set, both labels read "Like". After that they show the shortened
    /// first name. On error the labels stay as they were and the error is logged.
    /// </summary>
    void HandleFacebookGetMe(string errorString, FacebookMeResult result)
	{
        if (string.IsNullOrEmpty(errorString)) {
            VariableTable varTab = GameManager.Instance.GetGtComponent<VariableTable>();
            if (varTab.GetValue("clicked_fb_like") == 0){
                if (facebookLoginOffText != null && facebookLoginOffText.text != null) {
                    facebookLoginOffText.SetText("Like");
                }
                if (facebookLoginOnText != null && facebookLoginOnText.text != null) {
                    facebookLoginOnText.SetText("Like");
                }
            } else {
                string username = ShortenAccountName(result.first_name);
                if (facebookLoginOffText != null && facebookLoginOffText.text != null) {
                    facebookLoginOffText.SetText(username);
                }
                if (facebookLoginOnText != null && facebookLoginOnText.text != null) {
                    facebookLoginOnText.SetText(username);
                }
            }
        } else {
		    gtLogger.LogError("social", "Error getting player data: " + errorString);
        }
	}

    /// <summary>
    /// Does nothing when the same tab is requested again without forceRefresh. An empty list shows
    /// a message: when the manager has any contacts or friends, the list was emptied by the filter,
    /// and every mode other than AddDate gets the professional-contacts text.
    /// </summary>
    private void ShowContactsOfType(ScreenTab screenTab, List<NPC> npcTypeList, bool forceRefresh = false) {
        if (forceRefresh || screenTab != currentTab) {
            currentTab = screenTab;
            currentNPCList = npcTypeList;
            if (currentNPCList == null || currentNPCList.Count == 0) {
                noFriendsObj.SetActive(true);
                HideButtons();

                NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
                if (npcMan.Contacts.Count > 0 || npcMan.Friends.Count > 0) {
                    if (screenType == ScreenType.AddDate) {
                        noFriendsText.SetText("You don't have any romantic contacts to call for a date. Flirt with people or invite your friends to play.");
                    }
                    else {
                        noFriendsText.SetText("You don't have any professional contacts to call to help you out. Chat with people or invite your friends to play.");
                    }
                } else {
                    noFriendsText.SetText("You don't have any contacts yet. Get out there and meet people!");
                }
            }
            else {
                noFriendsObj.SetActive(false);
                ShowGiftButton();
            }
		    // The scroll container is refreshed and shown, group rows are cleared, and the list
		    // scrolls back to the top.
		    GtScrollRect.RefreshContainer(null, false);
			GtScrollRect.gameObject.SetActive(true);
			if (groupTab != null) {
				groupTab.ClearScreen();
			}
            TransitionIn();
        }
    }

    /// <summary>
    /// Setting krew_gig_button means the explanation popup is skipped from now on. This relies on
    /// JoinedGroup being non-null, which GigButtonClicked checks before reaching here. The popup
    /// argument is not used.
    /// </summary>
    private void ShowGigStartPopup(SimplePopup popup) {
        VariableTable varTab = GameManager.Instance.GetGtComponent<VariableTable>();
        varTab.SetValue("krew_gig_button", 1);
        PopupManager popMan = GameManager.Instance.GetGtComponent<PopupManager>();
        GroupManager groupMan = GameManager.Instance.GetGtComponent<GroupManager>();
        popMan.PopupGigStart(groupMan.JoinedGroup.Id, EnableGigStartButton);
    }

    /// <summary>
    /// Callback from the gig-start popup that undoes the disable in GigButtonClicked.
    /// </summary>
    private void EnableGigStartButton() {
        gigStartButton.enabled = true;
    }
}
