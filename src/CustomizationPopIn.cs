/*
 * Asks the game's UIManager to open the "Customization" screen whenever OnClicked is called.
 */
using UnityEngine;

public class CustomizationPopIn : MonoBehaviour{
	public void OnClicked(){


		GameManager.Instance.GetGtComponent<UIManager>().OpenScreen(
			"Customization", null, string.Empty
			);
	}

}
