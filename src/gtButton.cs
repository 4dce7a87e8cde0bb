using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pellaNo;

/// <summary>
/// The game's button: a UI button that, besides its onClick listeners, raises OnPress for code
/// that subscribes from script when it is clicked or submitted while active and interactable.
/// gtTweener can animate it (its size, position, the alpha and colour of its image).
/// </summary>
public class gtButton : Button, IGtTweenable
{
    public event Action OnPress;

    gtEventHandler eventHandler;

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
    /// Alpha and Colour act on the button's image; without one they read as opaque white and
    /// setting them does nothing.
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

    public virtual Color Colour
    {
        get { return image != null ? image.color : Color.white; }
        set
        {
            if (image != null)
            {
                image.color = value;
            }
        }
    }

    public virtual Vector2 Dimensions { get { return rectTransform.sizeDelta; } set { rectTransform.sizeDelta = value; } }
    public virtual Vector3 LocalScale { get { return rectTransform.localScale; } set { rectTransform.localScale = value; } }
    public virtual Vector3 LocalPosition { get { return rectTransform.localPosition; } set { rectTransform.localPosition = value; } }
    public virtual Vector3 Position { get { return rectTransform.position; } set { rectTransform.position = value; } }
    public virtual Vector2 AnchoredPosition { get { return rectTransform.anchoredPosition; } set { rectTransform.anchoredPosition = value; } }
    public virtual Vector2 SizeDelta { get { return rectTransform.sizeDelta; } set { rectTransform.sizeDelta = value; } }

    public virtual void OnFadeTween(float fadeAmount) { }
    public virtual void OnChildAlphaTween(float alpha, float progress) { }

    /// <summary>
    /// Calls back when the button is destroyed (a tween on it then stops).
    /// </summary>
    public virtual void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
    {
        if (eventHandler == null)
        {
            eventHandler = new gtEventHandler();
        }

        eventHandler.AddCallback(ObjectEventType.Destroyed, callback, listener);
    }

    public virtual void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
    {
        if (eventHandler != null)
        {
            eventHandler.RemoveCallbacks(ObjectEventType.Destroyed, callback);
        }
    }

    #endregion

    protected override void OnDestroy()
    {
        if (eventHandler != null)
        {
            eventHandler.Raise(new gtEvent(ObjectEventType.Destroyed, gameObject));
        }

        base.OnDestroy();
    }
}
