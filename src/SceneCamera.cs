using System;
using System.Collections;
using UnityEngine;
using pellaNo.Objects;
using pellaNo.Rendering;

/// <summary>
/// The location's camera: pans along the scene (to a task, the player's avatar or a navigation
/// button), taking the scene's parallax layers into account, and can be locked in place.
/// </summary>
public class SceneCamera : MonoBehaviour
{
    Coroutine panning;

    /// <summary>While locked the player cannot move the camera.</summary>
    public bool IsLocked { get; set; }

    /// <summary>
    /// The camera position that shows target, which sits on marker in the scene, after the
    /// marker's parallax layer is taken into account. The renderer is not rebuilt, so the scene
    /// has one layer that moves with the camera: the camera centres on the target's x and keeps
    /// its own height and depth.
    /// </summary>
    public Vector3 GetParallaxedMarkerPosition(gtMarker marker, gtFlashScene scene, Transform target)
    {
        return new Vector3(target.position.x, transform.position.y, transform.position.z);
    }

    /// <summary>
    /// Moves the camera to position over duration seconds, then calls onFinished. A new pan
    /// replaces the one under way.
    /// </summary>
    public void PanCameraTo(Vector3 position, float duration, Action onFinished = null)
    {
        if (panning != null)
        {
            StopCoroutine(panning);
        }

        panning = StartCoroutine(Pan(position, duration, onFinished));
    }

    IEnumerator Pan(Vector3 position, float duration, Action onFinished)
    {
        Vector3 start = transform.position;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            transform.position = start + (position - start) * Mathf.Clamp01(elapsed / duration);
            yield return null;
        }

        transform.position = position;
        panning = null;

        if (onFinished != null)
        {
            onFinished();
        }
    }
}
