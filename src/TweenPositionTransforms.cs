using System;
using UnityEngine;

/// <summary>
/// Moves an object between transforms set up on the prefab (the feed's slide).
/// </summary>
public class TweenPositionTransforms : MonoBehaviour
{
    public void Play()
    {
        throw new NotImplementedException();
    }
}
