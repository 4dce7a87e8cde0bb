using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the open popups and UI screens in the order they opened, so the Android back key can be
/// sent to the one on top. Each popup and screen adds itself when created and removes itself when
/// it closes.
/// </summary>
public class BackKeyManager
{
    private static BackKeyManager instance;

    private readonly List<GameObject> stack = new List<GameObject>();

    public static BackKeyManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new BackKeyManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// True while the levelup popup is open as a cost confirmation (the back key then cancels),
    /// false when it opens as a levelup (the back key then confirms).
    /// </summary>
    public bool CustomizationPopup { get; set; }

    /// <summary>
    /// An object already on the stack is not added twice.
    /// </summary>
    public void AddToStack(GameObject obj)
    {
        if (obj != null && !stack.Contains(obj))
        {
            stack.Add(obj);
        }
    }

    public void removeFromStack(GameObject obj)
    {
        stack.Remove(obj);
    }

    /// <summary>
    /// The Android back key: the newest popup or screen still there (and shown) gets AndroidClose. A
    /// destroyed one is dropped from the stack on the way.
    /// </summary>
    public void PressBackKey()
    {
        for (int i = stack.Count - 1; i >= 0; i--)
        {
            GameObject top = stack[i];
            if (top == null)
            {
                stack.RemoveAt(i);
                continue;
            }

            // A popup waiting hidden in its layer's queue is not the one on top.
            if (!top.activeInHierarchy && top.GetComponent<Popup>() != null)
            {
                continue;
            }

            Popup popup = top.GetComponent<Popup>();
            if (popup != null)
            {
                popup.AndroidClose();
                return;
            }

            gtUIScreen screen = top.GetComponent<gtUIScreen>();
            if (screen != null)
            {
                screen.AndroidClose();
            }
            return;
        }
    }
}
