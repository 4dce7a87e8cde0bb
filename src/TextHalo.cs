/*
 * Floating label with an optional icon that rises by yOffset and fades out over timeToFinish. When
 * the text's fade ends, it destroys its own GameObject.
 */
using UnityEngine;
using pellaNo.UI;
using pellaNo;

public class TextHalo : MonoBehaviour {

    public GameObject iconContainer;
    public gtImage icon;
    public gtUIText text;
    public double timeToFinish = 1000.0f;
    public float yOffset = 100f;

    public void Initialize(Vector3 pos, string textString, Color textColor, Sprite spr, Sprite spr2x)
    {
        transform.position = pos;

        text.SetText(textString);
        text.color = textColor;

        // Either sprite missing hides the icon container, though the icon tweens below are still
        // added.
        if (spr == null || spr2x == null)
        {
            iconContainer.SetActive(false);
        }
        else
        {
            icon.sprite = spr;
            icon.sprite2x = spr2x;
            icon.SetNativeSize();
        }

        gtTweener.AddTween(icon, timeToFinish, gtTweener.ProgressStyle.Linear)
            .TweenY(transform.position.y + yOffset);
        gtTweener.AddTween(icon, timeToFinish, gtTweener.ProgressStyle.Linear)
            .TweenAlpha(0.0f);

        gtTweener.AddTween(text, timeToFinish, gtTweener.ProgressStyle.Linear)
            .TweenY(transform.position.y + yOffset);
        // Only this tween has the callback, so the object is destroyed when the text fade
        // finishes.
        gtTweener.AddTween(text, timeToFinish, gtTweener.ProgressStyle.Linear)
            .TweenAlpha(0.0f)
            .WithCallback(RemoveSelf);
    }

    public void RemoveSelf(gtTweenEvent pEvent)
    {
        Destroy(gameObject);
    }
}
