using UnityEngine.EventSystems;

/// <summary>
/// The raycaster a camera carries so that pointer events reach the 2D scene objects (furniture)
/// under it; FurnitureItem adds one to the main camera when it has none.
/// </summary>
public class gtRaycaster2D : BaseRaycaster
{
}
