using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's button: a UI button that, besides its onClick listeners, raises OnPress for code
/// that subscribes from script when it is clicked or submitted while active and interactable.
/// gtTweener can animate it (its size, position and the alpha of its image).
/// </summary>
public class gtButton : Button, IGtTweenable
{
    public event Action OnPress;

    #region Press

    public override void OnPointerClick(PointerEventData eventData)
    {
        bool pressed = IsActive() && IsInteractable();
        base.OnPointerClick(eventData);
        if (pressed)
        {
            RaisePress();
        }
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        bool pressed = IsActive() && IsInteractable();
        base.OnSubmit(eventData);
        if (pressed)
        {
            RaisePress();
        }
    }

    void RaisePress()
    {
        if (OnPress != null)
        {
            OnPress();
        }
    }

    #endregion

    #region IGtTweenable

    public virtual RectTransform rectTransform { get { return (RectTransform)transform; } }
    GameObject IGtTweenable.gameObject { get { return gameObject; } }

    /// <summary>
    /// Alpha acts on the button's image; without one it reads as opaque and setting it does
    /// nothing.
    /// </summary>
    public virtual float Alpha
    {
        get { return image != null ? image.color.a : 1f; }
        set
        {
            if (image != null)
            {
                Color colour = image.color;
                colour.a = value;
                image.color = colour;
            }
        }
    }

    public virtual Vector3 Position { get { return rectTransform.position; } set { rectTransform.position = value; } }
    public virtual Vector2 AnchoredPosition { get { return rectTransform.anchoredPosition; } set { rectTransform.anchoredPosition = value; } }
    public virtual Vector2 SizeDelta { get { return rectTransform.sizeDelta; } set { rectTransform.sizeDelta = value; } }

    public virtual void OnFadeTween(float fadeAmount) { }

    #endregion
}
