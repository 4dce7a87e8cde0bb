using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bottom options bar (bottom_options_canvas): shows the option buttons of a tapped task, pet
/// or furniture, and tells the opener which buttons were showing when it closes.
/// </summary>
public class OptionsHandler : MonoBehaviour
{
    /// <summary>Where the option buttons are laid out in the bar.</summary>
    [SerializeField] private Transform optionsContainer = null;

    private readonly List<GameObject> currentOptions = new List<GameObject>();
    private Action<GameObject[]> closeCallback;

    /// <summary>
    /// The bar is hidden until options are opened in it.
    /// </summary>
    private void Start()
    {
        if (currentOptions.Count == 0)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the given option objects in the bar; onClose gets them back when the bar closes.
    /// </summary>
    public void OpenOptions(List<GameObject> options, Action<GameObject[]> onClose = null)
    {
        // Options still showing belong to another opener, which is told they closed.
        CloseOptions();

        closeCallback = onClose;
        gameObject.SetActive(true);
        foreach (GameObject option in options)
        {
            option.transform.SetParent(optionsContainer != null ? optionsContainer : transform, false);
            option.SetActive(true);
            currentOptions.Add(option);
        }
    }

    /// <summary>
    /// Closes the bar, handing the shown options to the opener's close callback.
    /// </summary>
    public void CloseOptions()
    {
        if (currentOptions.Count == 0)
        {
            return;
        }

        GameObject[] closed = currentOptions.ToArray();
        currentOptions.Clear();
        Action<GameObject[]> onClose = closeCallback;
        closeCallback = null;
        gameObject.SetActive(false);

        if (onClose != null)
        {
            onClose(closed);
        }

        // The openers make new option objects each time they open the bar.
        foreach (GameObject option in closed)
        {
            if (option != null)
            {
                Destroy(option);
            }
        }
    }

    /// <summary>
    /// Hides the options on show without closing the bar.
    /// </summary>
    public void HideCurrentOptions()
    {
        foreach (GameObject option in currentOptions)
        {
            if (option != null)
            {
                option.SetActive(false);
            }
        }
    }
}
