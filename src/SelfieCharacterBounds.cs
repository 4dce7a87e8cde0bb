using UnityEngine;

/// <summary>
/// Represents a character profile's bounds during selfie mode.
/// Used to choose when the user is drag/dropping the character around on the screen.
/// </summary>
public class SelfieCharacterBounds : MonoBehaviour
{
	private RectTransform rectTrans;
	private Camera containingCam;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		this.rectTrans = this.transform as RectTransform;
		this.containingCam = this.GetComponentInParent<Camera>();
	}

	/// <summary>
	/// Sets the bounds.
	/// </summary>
	/// <param name="bounds">Bounds.</param>
	public void SetBounds(Bounds bounds)
	{
		// Clamps the bounds to the camera view, a viewport from 0 to 1 on each axis, on the left,
		// right and top only. The bottom edge is left as given.
		Vector3 min = this.containingCam.ViewportToWorldPoint(new Vector3(0, 0, 0));
		Vector3 max = this.containingCam.ViewportToWorldPoint(new Vector3(1, 1, 0));

		Vector3 boundsMin = bounds.min;
		Vector3 boundsMax = bounds.max;

		boundsMin.x = Mathf.Max(min.x, boundsMin.x);
		boundsMax.x = Mathf.Min(max.x, boundsMax.x);
		boundsMax.y = Mathf.Min(max.y, boundsMax.y);
		bounds.SetMinMax(boundsMin, boundsMax);

		this.rectTrans.position = bounds.center;

		Vector2 boundsSize = bounds.size;
		// At non-1x screen scales the world size is divided by the scale factor, so the rect's
		// size matches its scaled canvas units.
		if (gtScreen.GetScreenScale() != gtScreen.ScreenScales.OneX)
		{
			boundsSize /= gtScreen.ScreenScaleFactor(false, true, true);
		}
		this.rectTrans.sizeDelta = boundsSize;
	}
}
