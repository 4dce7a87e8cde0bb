using System;
using UnityEngine;

/// <summary>
/// A named UI animation driven by animation curves. Screens look theirs up by id
/// (FindTweenerAnimationCurveById), play them and are told through onFinished when they end.
/// </summary>
public class TweenerAnimationCurve : MonoBehaviour
{
    /// <summary>The name screens look this animation up by ("next", "list_open"...).</summary>
    public string id;

    /// <summary>Called with this animation when it has played to its end.</summary>
    public Action<TweenerAnimationCurve> onFinished;

    /// <summary>Seconds the animation lasts (the editor sets it; a blank one ends in the next frame).</summary>
    public float duration;

    private float elapsed = -1f;

    /// <summary>
    /// The animation with the given id on the container object or its children; null when there
    /// is none (or no container).
    /// </summary>
    public static TweenerAnimationCurve FindTweenerAnimationCurveById(string id, GameObject container)
    {
        if (container == null)
        {
            return null;
        }

        TweenerAnimationCurve[] curves = container.GetComponentsInChildren<TweenerAnimationCurve>();
        for (int i = 0; i < curves.Length; ++i)
        {
            if (curves[i].id == id)
            {
                return curves[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Plays the animation from its start (again, when it is playing); onFinished is called in
    /// the frame it reaches its end.
    /// </summary>
    public void Play()
    {
        elapsed = 0f;
    }

    private void Update()
    {
        if (elapsed < 0f)
        {
            return;
        }

        elapsed += Time.deltaTime;
        if (elapsed >= duration)
        {
            elapsed = -1f;
            if (onFinished != null)
            {
                onFinished(this);
            }
        }
    }
}
