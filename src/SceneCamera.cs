using System;
using UnityEngine;
using pellaNo.Objects;
using pellaNo.Rendering;

/// <summary>
/// The location's camera: pans along the scene (to a task, the player's avatar or a navigation
/// button), taking the scene's parallax layers into account, and can be locked in place.
/// </summary>
public class SceneCamera : MonoBehaviour
{
    /// <summary>While locked the player cannot move the camera.</summary>
    public bool IsLocked { get; set; }

    /// <summary>
    /// The camera position that shows target, which sits on marker in the scene, after the
    /// marker's parallax layer is taken into account.
    /// </summary>
    public Vector3 GetParallaxedMarkerPosition(gtMarker marker, gtFlashScene scene, Transform target)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Moves the camera to position over duration seconds, then calls onFinished.
    /// </summary>
    public void PanCameraTo(Vector3 position, float duration, Action onFinished = null)
    {
        throw new NotImplementedException();
    }
}
