/*
 * Asks the game's UIManager to open the "Contacts" screen whenever OnClicked is called.
 */
using UnityEngine;

public class ContactsPopIn : MonoBehaviour{
	public void OnClicked(){


		GameManager.Instance.GetGtComponent<UIManager>().OpenScreen(
			"Contacts", null, string.Empty
			);
	}

}
