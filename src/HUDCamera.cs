using UnityEngine;

public class HUDCamera : MonoBehaviour {

	private Camera thisCamera;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start ()
    {
		thisCamera = GetComponent<Camera>();
		// One world unit per pixel: half the screen height in pixels. Integer division drops half
		// a pixel on odd heights.
		thisCamera.orthographicSize = Screen.height / 2;
	}	
}
