using UnityEngine;

/// <summary>
/// The frames-per-second display of editor and debug builds (the game manager makes it when
/// loading completes; the "togglefps" command shows and hides it).
/// </summary>
public class gtFPSHUD : MonoBehaviour
{
}
