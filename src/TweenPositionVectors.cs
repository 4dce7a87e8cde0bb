using UnityEngine;

/// <summary>
/// Moves an object from one position to another over a duration, each axis eased by its own curve.
/// </summary>
public class TweenPositionVectors : MonoBehaviour
{
    public AnimationCurve XAnimCurve;
    public AnimationCurve YAnimCurve;

    private Vector3 from;
    private Vector3 to;
    private float duration;
    private float elapsed;

    /// <summary>
    /// Starts moving target from from to to over duration seconds, and returns the tween. The
    /// move runs in the frames after (a tween already on target starts over); an axis without a
    /// curve moves evenly.
    /// </summary>
    public static TweenPositionVectors Begin(GameObject target, float duration, Vector3 from, Vector3 to)
    {
        TweenPositionVectors tween = target.GetComponent<TweenPositionVectors>();
        if (tween == null)
        {
            tween = target.AddComponent<TweenPositionVectors>();
        }

        tween.from = from;
        tween.to = to;
        tween.duration = duration;
        tween.elapsed = 0f;
        tween.enabled = true;
        target.transform.position = from;
        return tween;
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        float x = XAnimCurve != null ? XAnimCurve.Evaluate(t) : t;
        float y = YAnimCurve != null ? YAnimCurve.Evaluate(t) : t;
        transform.position = new Vector3(from.x + (to.x - from.x) * x, from.y + (to.y - from.y) * y, from.z + (to.z - from.z) * t);

        if (t >= 1f)
        {
            enabled = false;
        }
    }
}
