using System;
using UnityEngine;

/// <summary>
/// The tutorial hint that shows which way to swipe the scene; created through the UI manager as a
/// UI prefab.
/// </summary>
public class SwipeGuide : MonoBehaviour
{
    /// <summary>
    /// The way to swipe. The value is saved as an int; None (0) means no hint is pending.
    /// </summary>
    public enum Direction
    {
        None,
        Left,
        Right
    }

    /// <summary>
    /// Starts the hint toward the given direction.
    /// </summary>
    public void Init(Direction start)
    {
        throw new NotImplementedException();
    }
}
