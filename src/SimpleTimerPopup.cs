using UnityEngine;
using pellaNo;
using pellaNo.UI;


/// <summary>
/// This popup has a timetamp in the body text field and counts down
/// to zero and always has 1 button at the bottom.
/// </summary>
public class SimpleTimerPopup : SimplePopup
{
    private string formatText;
    private uint timeLeft;
    private uint timeStart;

    public void Update()
    {
        // Remaining time is based on wall-clock seconds since Setup, e.g. timeLeft 120 and 30
        // seconds passed shows 1:30 style text for 90.
        uint timePast = gtTime.SecondsSince1970() - timeStart;
        
        // Clamp timepast to time left;       
        if (timePast > timeLeft)
        {
            timePast = timeLeft;
        }

        uint timerSecVal = timeLeft - timePast;
        string text = gtHelpers.SecondsAsClockString(timerSecVal);

        // formatText must contain a {0} placeholder for the clock string.
        this.SetMessage(string.Format(formatText, text));
    }

    public void Setup(string title, string buttonText, string formatText, uint timeLeft, PopupDelegate onClickCallback)
    {
        this.formatText = formatText;
        this.timeLeft = timeLeft;
        this.timeStart = gtTime.SecondsSince1970();

        SetTitle(title);
        SetButtonText(buttonText);
        SetButtonCallback(onClickCallback);

        // Fills the message immediately so the first frame does not show empty text.
        Update();
    }
}
