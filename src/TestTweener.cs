/*
 * Tweens an object over two seconds, with ease-in-out curves, to the spot under a UI rect by
 * converting the rect's screen point into world space through cam.
 */
using UnityEngine;

public class TestTweener : MonoBehaviour
{
    public GameObject tweenObj;
    public RectTransform tweenToTrans;
    public Camera cam;

    void Start()
    {
        TweenPositionVectors tween = TweenPositionVectors.Begin(tweenObj, 2.0f, tweenObj.transform.position, 
            cam.ScreenToWorldPoint(RectTransformUtility.WorldToScreenPoint(null, tweenToTrans.position)));
        tween.XAnimCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        tween.YAnimCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    }
}
