using System;
using UnityEngine;

/// <summary>
/// Moves an object from one position to another over a duration, each axis eased by its own curve.
/// </summary>
public class TweenPositionVectors : MonoBehaviour
{
    public AnimationCurve XAnimCurve;
    public AnimationCurve YAnimCurve;

    /// <summary>
    /// Starts moving target from from to to over duration seconds, and returns the tween.
    /// </summary>
    public static TweenPositionVectors Begin(GameObject target, float duration, Vector3 from, Vector3 to)
    {
        throw new NotImplementedException();
    }
}
