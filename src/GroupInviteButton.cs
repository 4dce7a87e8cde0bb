/*
 * Forwards an invite button press to the GroupTab set by Init, which must run first.
 */
using UnityEngine;

public class GroupInviteButton : MonoBehaviour {
    private GroupTab groupTab;

    public void Init(GroupTab groupTab) {
        this.groupTab = groupTab;
    }

    public void OnInviteButton() {
        groupTab.OnInviteButton();
    }
}
