using UnityEngine;
using pellaNo.UI;

public class LoadingAnim : MonoBehaviour {

	public gtUIText loadingText = null;

	/// <summary>
	/// Sets loading text
	/// </summary>
	/// <param name="loadingText">New Loading Text</param>
	public void SetLoadingText(string loadingText)
	{
		// Replaces the loading label text.
		this.loadingText.text = loadingText;
	}
}
