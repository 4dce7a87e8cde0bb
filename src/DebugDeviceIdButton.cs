/*
 * Shows a popup with the device ID after four taps, each less than a second after the previous
 * one; Update runs the countdown and HandleShowDeviceIdTapped counts taps.
 */
using UnityEngine;
using pellaNo.Utilities;

public class DebugDeviceIdButton : MonoBehaviour
{
    private const float ResetDuration = 1.0f;
    private const int NumRequiredTaps = 4;
    private int numTaps = 0;
    /// <summary>
    /// -1 means no countdown is running; each tap below four restarts the one-second window.
    /// </summary>
    private float resetTimer = -1.0f;

    void Update()
    {
        if (resetTimer > 0)
        {
            resetTimer -= Time.deltaTime;
            if (resetTimer <= 0.0f)
            {
                numTaps = 0;
            }
        }
    }

    public void HandleShowDeviceIdTapped()
    {
        ++numTaps;
        if (numTaps >= NumRequiredTaps)
        {
            resetTimer = -1;
            numTaps = 0;

            PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
            popupManager.PopupSimple("Device ID", "Device ID: " + gtDevice.DeviceGUID, "OK", null, "popup_generic", true, false);
        }
        else
        {
            resetTimer = ResetDuration;
        }

    }
}
