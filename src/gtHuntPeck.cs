using System;
using UnityEngine;

/// <summary>
/// A hunt-and-peck search in a scene: the player looks for a hidden target; a task option can
/// start it.
/// </summary>
public class gtHuntPeck : MonoBehaviour
{
    /// <summary>
    /// Starts the hunt; onFinished (may be null) is called when it ends.
    /// </summary>
    public virtual void ActivateHunt(Action onFinished)
    {
        throw new NotImplementedException();
    }
}
