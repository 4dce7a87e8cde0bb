/*
 * Extends a task so a failed progress attempt tells the player which cost they cannot meet.
 * Progress defers to the base class and, when it returns false, ShowCantSpendPopup checks costs
 * and opens a popup for the first one that fails. First-time costs are checked before per-click
 * costs.
 */
using pellaNo;
using pellaNo.GameSystems;
using UnityEngine;

public class Task : gtTask
{
    /// <summary>
    /// Completion is read before base.Progressed runs, so the result reflects the state before that
    /// call.
    /// </summary>
    public bool DoProgressed(gtTaskOption optionInfo)
    {
        bool complete = optionInfo.IsOptionComplete();

        base.Progressed(optionInfo);

        return complete;
    }

    public override bool Progress(gtTaskOption optionInfo)
    {
        bool progressed = base.Progress(optionInfo);

        if (!progressed)
        {
            ShowCantSpendPopup(optionInfo);
        }

        return progressed;
    }

    public virtual void ShowCantSpendPopup(gtTaskOption optionInfo)
    {
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        if (popupManager)
        {
            // First-time costs count only while the option has no clicks.
            if (optionInfo.TotalClicks == 0)
            {
                for (int i = 0; i < optionInfo.FirstTimeCosts.Count; ++i)
                {
                    string name = optionInfo.FirstTimeCosts[i].Name;
                    int amount = optionInfo.FirstTimeCosts[i].Amount;
                    if (!GameManager.Instance.CheckCost(name, amount))
                    {
                        GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency(name, amount, string.Empty, null, null, null);
                        return;
                    }
                }
            }

			// Only the first failing cost shows a popup; if none fail, nothing is shown.
			for ( int i = 0; i < optionInfo.PerClickCosts.Count; ++i )
            {
                if (!GameManager.Instance.CheckCost(optionInfo.PerClickCosts[i].Name, optionInfo.PerClickCosts[i].Amount))
				{
                    string name = optionInfo.PerClickCosts[i].Name;
					int amount = optionInfo.PerClickCosts[i].Amount;
                    if (!GameManager.Instance.CheckCost(name, amount))
                    {
                        GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency(name, amount, string.Empty, null, null, null);
                        return;
                    }
				}
			}
		}
    }

	public void ResetClicks(gtTaskOption optionInfo)
	{
		optionInfo.ResetOption();
		// The option must be in Definition.TaskOptions, whose index picks the saved click count to
		// clear.
		saveData.totalClicks[Definition.TaskOptions.IndexOf(optionInfo)] = 0;
	}

	void OnFinishedClosing(gtEvent e)
	{
		Destroy(e.Target);
	}
}
