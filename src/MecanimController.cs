using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the Animator on its object by trigger, and keeps the callbacks to run when the
/// animation reaches a named animation event (the selfie screen's sliding option lists).
/// </summary>
public class MecanimController : MonoBehaviour
{
    readonly Dictionary<string, List<Action>> eventCallbacks = new Dictionary<string, List<Action>>();

    public void Trigger(string triggerName)
    {
        Animator animator = GetComponent<Animator>();
        if (animator == null)
        {
            gtLogger.LogError("ui", "MecanimController on {0} has no Animator for trigger {1}.", gameObject.name, triggerName);
            return;
        }

        animator.SetTrigger(triggerName);
    }

    public void RegisterMecanimEvent(string eventName, Action callback)
    {
        List<Action> callbacks;
        if (!eventCallbacks.TryGetValue(eventName, out callbacks))
        {
            callbacks = new List<Action>();
            eventCallbacks[eventName] = callbacks;
        }

        callbacks.Add(callback);
    }

    public void UnregisterMecanimEvent(string eventName, Action callback)
    {
        List<Action> callbacks;
        if (eventCallbacks.TryGetValue(eventName, out callbacks))
        {
            callbacks.Remove(callback);
        }
    }

    /// <summary>
    /// The animation event receiver: the animations' events name this method with their event
    /// name as the argument. Runs the callbacks registered for it.
    /// </summary>
    void OnMecanimEvent(string eventName)
    {
        List<Action> callbacks;
        if (eventCallbacks.TryGetValue(eventName, out callbacks))
        {
            // A copy, because a callback may unregister itself.
            foreach (Action callback in callbacks.ToArray())
            {
                callback();
            }
        }
    }
}
