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

    public void Play()
    {
        throw new NotImplementedException();
    }
}
