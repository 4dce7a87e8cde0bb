using UnityEngine;

/// <summary>
/// Responsible for a single background display in the selfie scene.
/// </summary>
public class SelfieBackdrop : MonoBehaviour
{
	[SerializeField]
	private pellaNo.UI.gtImage backdropImage;
	[SerializeField]
	private GameObject lockImage;
	
	/// <summary>
	/// <see cref="ISelfieCustData"/>> container object.
	/// </summary>
	public ISelfieCustData data;

	/// <summary>
	/// Sets the backdrop sprite.
	/// </summary>
	/// <param name="sprite">Sprite.</param>
	public void SetBackdrop(Sprite sprite)
	{
		this.backdropImage.sprite = sprite;
	}

	/// <summary>
	/// Sets the locked state.
	/// </summary>
	/// <param name="isLocked">If set to <c>true</c> is locked.</param>
	/// <param name="tintColour">Tint colour.</param>
	public void SetLockedState(bool isLocked, Color tintColour)
	{
		// The tint goes only on the backdrop image. The lock icon keeps its own colour.
		this.lockImage.SetActive(isLocked);
		this.backdropImage.color = tintColour;
	}
}
