using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hunt-and-peck search in a scene: once started (a task option does it), the items of its
/// definition are hidden in the scene, each a button; tapping one finds it, and when the last is
/// found the hunt is complete.
/// </summary>
public class gtHuntPeck : MonoBehaviour
{
    private readonly List<GameObject> hiddenItems = new List<GameObject>();
    private Action onHuntFinished;

    /// <summary>The hunt's definition, given by the hunt-and-peck manager that placed it.</summary>
    public gtHuntPeckDef Definition { get; set; }

    /// <summary>
    /// Starts the hunt; onFinished (may be null) is called when it ends. A hunt already running
    /// goes on as it is.
    /// </summary>
    public virtual void ActivateHunt(Action onFinished)
    {
        if (hiddenItems.Count > 0)
        {
            gtLogger.Log("hunt", "Hunt {0} is already running.", Definition.TargetName);
            return;
        }

        onHuntFinished = onFinished;
        for (int i = 0; i < Definition.Items.Count; ++i)
        {
            GameObject item = new GameObject(Definition.Items[i], typeof(RectTransform));
            item.transform.SetParent(transform, false);
            item.AddComponent<gtButton>().onClick.AddListener(() => FindItem(item));
            hiddenItems.Add(item);
        }

        gtLogger.Log("hunt", "Hunt {0} started: find {1}", Definition.TargetName, string.Join(", ", Definition.Items.ToArray()));
    }

    /// <summary>
    /// Called once every item is found, before onFinished.
    /// </summary>
    protected virtual void OnHuntComplete()
    {
    }

    private void FindItem(GameObject item)
    {
        if (!hiddenItems.Remove(item))
        {
            return;
        }

        Destroy(item);
        gtLogger.Log("hunt", "Found {0}; {1} left.", item.name, hiddenItems.Count);
        if (hiddenItems.Count > 0)
        {
            return;
        }

        OnHuntComplete();
        Action finished = onHuntFinished;
        onHuntFinished = null;
        if (finished != null)
        {
            finished();
        }
    }
}
