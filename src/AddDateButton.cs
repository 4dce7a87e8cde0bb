/*
 * Opens the Contacts screen through the UI manager, passing "Date" and an empty string.
 */
using UnityEngine;

public class AddDateButton : MonoBehaviour {

    public void OnButtonPress()
    {
        GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Contacts", "Date", string.Empty);
    }
}
