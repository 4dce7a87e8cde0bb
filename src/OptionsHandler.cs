using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bottom options bar (bottom_options_canvas): shows the option buttons of a tapped task, pet
/// or furniture, and tells the opener which buttons were showing when it closes.
/// </summary>
public class OptionsHandler : MonoBehaviour
{
    /// <summary>
    /// Shows the given option objects in the bar; onClose gets them back when the bar closes.
    /// </summary>
    public void OpenOptions(List<GameObject> options, Action<GameObject[]> onClose = null)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Closes the bar, handing the shown options to the opener's close callback.
    /// </summary>
    public void CloseOptions()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Hides the options on show without closing the bar.
    /// </summary>
    public void HideCurrentOptions()
    {
        throw new NotImplementedException();
    }
}
