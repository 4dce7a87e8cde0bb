using System;
using UnityEngine;

/// <summary>
/// Resizes a RectTransform to toSize (a chat bubble growing to its text).
/// </summary>
public class TweenRectTransformSize : MonoBehaviour
{
    /// <summary>The size the tween ends at; callers set its parts before playing.</summary>
    public Vector2 toSize;

    public void Play()
    {
        throw new NotImplementedException();
    }
}
