using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The debug HUD of debug builds (created by the game manager from its debugHud prefab): shows the
/// device id, among other debug texts.
/// </summary>
public class torveLioHud : MonoBehaviour
{
	public Text deviceIdText;

	/// <summary>
	/// Shows the device id again after it has changed (console "deviceid").
	/// </summary>
	public void RefreshDeviceId()
	{
		if (deviceIdText != null)
		{
			deviceIdText.text = gtDevice.DeviceGUID;
		}
	}
}
