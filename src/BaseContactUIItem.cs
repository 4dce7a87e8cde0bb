/*
 * Drives one contact row: Init fills the name, descriptor and krew labels, hides any that are
 * empty, and starts a headshot load whose callback shows the picture. The button handlers find the
 * ContactsScreen on the current UI screen and pass it the row's friend ID. On the group tab, the
 * remove button instead asks the row's GroupTab to remove the member. Selection state is kept
 * locally and controls both clicks and the cleanup before a delete. The headshot loader is fetched
 * in Awake, so Init must not run before Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using pellaNo.UI;

public class BaseContactUIItem : MonoBehaviour 
{
    // gameobject & caching components (UI only)
    [SerializeField] protected gtUIText contactName;
    [SerializeField] protected gtUIText descriptor;
    [SerializeField] protected RawImage profilePic;
    [SerializeField] protected GameObject crown;
    [SerializeField] protected gtUIText krewText;
    [SerializeField] protected GameObject selectedCircle;
    [SerializeField] protected GameObject removeButton;

    private GroupTab groupTab;
    private string friendID;    // key for npc data

    private bool hasLoadedHeadshotRemotely = false;
    private bool isSelected = false;
    /// <summary>
    /// Holds the ID whose headshot was last requested. Init compares against it, so re-initialising
    /// with the same friend keeps the current picture without reloading.
    /// </summary>
    private string lastHeadshotId;

    private HeadshotStudio headshotLoader = null;

    public GroupTab GroupTab { get { return groupTab; } }
    public string ContactName { get { return contactName.text; } }
    public string FriendID { get { return friendID; } }
    public string Descriptor { get { return descriptor.text; } }
    public GameObject Crown { get { return crown; } }
    public gtUIText KrewText { get { return krewText; } }

    public void Init(string contactName, string friendID, string descriptor = "", string krewText = "", GroupTab groupTab = null)
    {
        this.contactName.text = contactName;
        this.friendID = friendID;
        this.descriptor.text = descriptor;
        this.krewText.text = krewText;
        this.groupTab = groupTab;

        // An empty text hides its label. OnEnable turns these objects back on, so a reused row
        // shows them again unless the next Init also passes empty text.
        if (this.descriptor.text == string.Empty) { this.descriptor.gameObject.SetActive(false); }
        // The crown follows the krew label and is hidden only when the krew text is empty.
        if (this.krewText.text == string.Empty)
        {
            this.krewText.gameObject.SetActive(false);
            this.crown.SetActive(false);
        }

        var id = friendID;
        if (id != lastHeadshotId)
        {
            // On a new ID, the picture is hidden and cleared and the pending load for the previous
            // ID is cancelled, so a late callback for the old friend cannot replace the new
            // picture. SetLoadedHeadshot shows the image again when a texture arrives.
            profilePic.gameObject.SetActive(false);
            headshotLoader.CancelLoadHeadshot(lastHeadshotId, SetLoadedHeadshot);
            profilePic.texture = null; 
            headshotLoader.LoadHeadshot(id, SetLoadedHeadshot);
			lastHeadshotId = id;
        }

        removeButton.SetActive(false);
    }

    public void SetSelected(bool selected)
    {
        this.isSelected = selected;
        this.selectedCircle.SetActive(this.isSelected);
    }

    public void OnRemoveButtonClicked()
    {
        ContactsScreen screen = GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen.GetComponent<ContactsScreen>();

        // if tab is group tab, remove from group rather than contacts
        if (screen.CurrentTab == ContactsScreen.ScreenTab.Group)
        {
            this.GroupTab.RemoveGroupMember(this.FriendID, this.ContactName);
        }
        else
        {
            PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

            string headerText = "Delete Contact?";
            string message = string.Format("Are you sure you want to delete {0} from your contact list? Your relationship will be reset as if you've never met.", this.ContactName);
            // OnDeleteContactClicked is passed as the callback next to the delete label, so the
            // contact is removed only from the popup.
            popupManager.PopupAlert(headerText, message, "delete", "cancel", OnDeleteContactClicked, null, "popup_generic");
        }
    }

    public void OnClicked()
    {
        // Clicking an already selected row does nothing, so the screen is not asked to reselect
        // the same character.
        if (this.isSelected) { return; }

        ContactsScreen screen = GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen.GetComponent<ContactsScreen>();

        screen.CharacterSelected(this.friendID);
    }

    public void OnGiftButtonClicked()
    {
        ContactsScreen screen = GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen.GetComponent<ContactsScreen>();
        screen.SendGift(this.FriendID);
    }

    void Awake()
    {
        headshotLoader = GameManager.Instance.GetGtComponent<HeadshotStudio>();
    }

    private void OnEnable()
    {
        descriptor.gameObject.SetActive(true);
        crown.SetActive(true);
        krewText.gameObject.SetActive(true);
    }

    void OnDestroy()
    {
        ReleaseHeadshotTexture();

        if (headshotLoader != null)
        {
            headshotLoader.CancelLoadHeadshot(lastHeadshotId, SetLoadedHeadshot);
        }
    }

    private void OnDeleteContactClicked(Popup popup)
    {
        ContactsScreen screen = GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen.GetComponent<ContactsScreen>();
        NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();

        // The selection is cleared on the screen before removal, so the placed character and its
        // buttons are not left showing for a deleted contact.
        if (isSelected)
        {
            screen.SelectedId = null;
            screen.PlacedCharacter.RemovePlacedCharacter();
            screen.HideButtons();
            SetSelected(false);
        }

        // If the NPC manager reports that removal failed, the screen is not refreshed.
        if (!npcManager.RemoveNPCFriend(FriendID)) { return; }
        
        screen.RefreshScreen();
    }

    void SetLoadedHeadshot(Texture2D headshot)
    {
        // The previous texture is handed back to the loader before the new one is assigned. A null
        // headshot leaves the picture hidden.
        ReleaseHeadshotTexture();
        if (profilePic != null)
        {
            profilePic.texture = (Texture)headshot;
            if (profilePic.gameObject != null)
            {
                profilePic.gameObject.SetActive(headshot != null);
            }
        }
    }

    void ReleaseHeadshotTexture()
    {
        if (headshotLoader != null)
        {
            headshotLoader.ReleaseHeadshot(profilePic.texture as Texture2D);
        }
    }
}
