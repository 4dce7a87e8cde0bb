using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A HUD number that counts up (or down) to a new value instead of jumping: the top bar's cash,
/// gems, energy and xp, a post's likes and followers. With Min and Max set, a fill bar shows
/// where the value sits between them.
/// </summary>
public class ValueTicker : MonoBehaviour
{
    [SerializeField] private Text valueText = null;
    [SerializeField] private Image fillImage = null;
    [SerializeField] private float secondsToEnd = 1f;
    [SerializeField] private Animator highlightAnimator = null;

    private float start;
    private float end;
    private float current;
    private float elapsed;
    private int min;
    private int max;

    /// <summary>The value shown now.</summary>
    public int Current
    {
        get { return Mathf.RoundToInt(current); }
    }

    /// <summary>Counts from the value shown now to this one.</summary>
    public float End
    {
        set
        {
            start = current;
            end = value;
            elapsed = 0f;
        }
    }

    public int Min
    {
        set { min = value; Refresh(); }
    }

    public int Max
    {
        set { max = value; Refresh(); }
    }

    /// <summary>
    /// Shows startValue at once and counts from it to endValue.
    /// </summary>
    public void Initialize(double startValue, double endValue)
    {
        start = (float)startValue;
        current = (float)startValue;
        end = (float)endValue;
        elapsed = 0f;
        Refresh();
    }

    /// <summary>
    /// Plays the ticker's highlight animation.
    /// </summary>
    public void TriggerAnimation()
    {
        if (highlightAnimator != null)
        {
            highlightAnimator.SetTrigger("Highlight");
        }
    }

    private void Update()
    {
        if (current == end)
        {
            return;
        }

        elapsed += Time.deltaTime;
        current = secondsToEnd > 0f ? Mathf.Lerp(start, end, elapsed / secondsToEnd) : end;
        if (elapsed >= secondsToEnd)
        {
            current = end;
        }

        Refresh();
    }

    private void Refresh()
    {
        if (valueText != null)
        {
            valueText.text = Current.ToString();
        }

        if (fillImage != null)
        {
            fillImage.fillAmount = max > min ? Mathf.Clamp01((current - min) / (max - min)) : 1f;
        }
    }
}
