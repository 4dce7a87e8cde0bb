/*
 * Plays an Animator state for each pointer event on a bottom bar button: the highlighted state on
 * enter, the pressed state on down, and the normal state on both exit and up. Each handler does
 * nothing when the Animator is unassigned or its state name is empty, so any of the three states
 * can be skipped by leaving its name blank in the inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Plays button animations.
/// </summary>
public class BottomHUDButtonAnim : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
{
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private string normalAnimName = string.Empty;
    [SerializeField]
    private string highlightedAnimName = string.Empty;
    [SerializeField]
    private string pressedAnimName = string.Empty;

    /// <see cref="IPointerEnterHandler"/>
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        if (this.anim != null && !string.IsNullOrEmpty(this.highlightedAnimName))
        {
            this.anim.Play(this.highlightedAnimName);
        }
    }

    /// <see cref="IPointerDownHandler"/>
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (this.anim != null && !string.IsNullOrEmpty(this.pressedAnimName))
        {
            this.anim.Play(this.pressedAnimName);
        }
    }

    /// <see cref="IPointerExitHandler"/>
    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (this.anim != null && !string.IsNullOrEmpty(this.normalAnimName))
        {
            this.anim.Play(this.normalAnimName);
        }
    }

    /// <see cref="IPointerUpHandler"/>
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        // Releasing the pointer returns to the normal state, not the highlighted one, even while
        // the pointer is still over the button.
        if (this.anim != null && !string.IsNullOrEmpty(this.normalAnimName))
        {
            this.anim.Play(this.normalAnimName);
        }
    }
}
