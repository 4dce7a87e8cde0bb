/*
 * Opens the Contacts screen through the UI manager, passing "Costar" and an empty string.
 */
using UnityEngine;

public class AddCostarButton : MonoBehaviour {

    public void OnButtonPress()
    {
        GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Contacts", "Costar", string.Empty);
    }
}
