using UnityEngine;

/// <summary>
/// Resizes a RectTransform to toSize (a chat bubble growing to its text).
/// </summary>
public class TweenRectTransformSize : MonoBehaviour
{
    /// <summary>The size the tween ends at; callers set its parts before playing.</summary>
    public Vector2 toSize;

    /// <summary>The rect resized; this object's when not set.</summary>
    [SerializeField] private RectTransform target = null;

    [SerializeField] private float duration = 0.25f;

    private Vector2 fromSize;
    private float elapsed = -1f;

    /// <summary>
    /// Grows (or shrinks) the rect from its size now to toSize, eased in and out, over the
    /// duration, in the frames after.
    /// </summary>
    public void Play()
    {
        if (target == null)
        {
            target = GetComponent<RectTransform>();
        }

        fromSize = target.sizeDelta;
        elapsed = 0f;
        Step();
    }

    private void Update()
    {
        if (elapsed < 0f)
        {
            return;
        }

        elapsed += Time.deltaTime;
        Step();
    }

    private void Step()
    {
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        float eased = t * t * (3f - 2f * t);
        target.sizeDelta = new Vector2(fromSize.x + (toSize.x - fromSize.x) * eased, fromSize.y + (toSize.y - fromSize.y) * eased);

        if (t >= 1f)
        {
            elapsed = -1f;
        }
    }
}
