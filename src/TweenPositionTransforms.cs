using UnityEngine;

/// <summary>
/// Moves an object between transforms set up on the prefab (the feed's slide).
/// </summary>
public class TweenPositionTransforms : MonoBehaviour
{
    /// <summary>Where the move starts and ends.</summary>
    [SerializeField] private Transform fromTransform = null;
    [SerializeField] private Transform toTransform = null;

    /// <summary>The object moved; this object when not set.</summary>
    [SerializeField] private Transform target = null;

    [SerializeField] private float duration = 0.3f;

    private float elapsed = -1f;

    /// <summary>
    /// Puts the target on the start transform and moves it, eased in and out, onto the end one
    /// over the duration, in the frames after.
    /// </summary>
    public void Play()
    {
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
        if (fromTransform != null && toTransform != null)
        {
            Vector3 start = fromTransform.position;
            Vector3 end = toTransform.position;
            float eased = t * t * (3f - 2f * t);
            (target != null ? target : transform).position = new Vector3(start.x + (end.x - start.x) * eased,
                start.y + (end.y - start.y) * eased, start.z + (end.z - start.z) * eased);
        }

        if (t >= 1f)
        {
            elapsed = -1f;
        }
    }
}
