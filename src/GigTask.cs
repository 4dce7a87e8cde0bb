using System;
using System.Collections.Generic;
using pellaNo.GameSystems;
using UnityEngine;

/// <summary>
/// A scene task that belongs to a group gig: each of its options is assigned to one krew member,
/// shows that member's name, and progresses from the member's clicks as the server reports them.
/// </summary>
public class GigTask : Task
{
	/// <summary>The krew member shown on each option's card header.</summary>
	readonly Dictionary<gtTaskOption, string> memberNames = new Dictionary<gtTaskOption, string>();

	/// <summary>
	/// Whether the click being handled may progress the option; the gig manager sets it for each
	/// click (only the option's own member progresses it).
	/// </summary>
	public bool ActuallyProgress { get; set; }

	/// <summary>Tells the gig manager that this task's options were opened.</summary>
	public void OptionsOpened()
	{
		GameManager.Instance.GetGtComponent<TaskManager>().GigTaskOptionsOpened(this);
	}

	public void SetMemberName(gtTaskOption taskOption, string memberName)
	{
		memberNames[taskOption] = memberName;
		TaskOptionUIObject card = FindOptionCard(taskOption);
		if (card != null)
		{
			card.SetHeaderText(memberName);
		}
	}

	public void SetTaskOptionText(gtTaskOption taskOption, string text)
	{
		TaskOptionUIObject card = FindOptionCard(taskOption);
		if (card != null && card.optionText)
		{
			card.optionText.SetText(text);
		}
	}

	public void SetTaskOptionComplete(int optionIndex)
	{
		gtTaskOption taskOption = Definition.TaskOptions[optionIndex];
		taskOption.TotalClicks = taskOption.TotalClicksRequired;
		if (saveData != null)
		{
			saveData.totalClicks[optionIndex] = taskOption.TotalClicks;
		}
		SaveTask();
	}

	/// <summary>Progresses an option by another member's clicks.</summary>
	public void ManuallyProgress(int optionIndex, int clicks)
	{
		gtTaskOption taskOption = Definition.TaskOptions[optionIndex];
		taskOption.TotalClicks = Mathf.Min(taskOption.TotalClicks + clicks, taskOption.TotalClicksRequired);
		if (saveData != null)
		{
			saveData.totalClicks[optionIndex] = taskOption.TotalClicks;
		}
		SaveTask();
	}

	public void ResetTaskOption(gtTaskOption taskOption, bool saveTask, bool hardReset)
	{
		if (hardReset)
		{
			taskOption.ResetOption();
			memberNames.Remove(taskOption);
			if (saveData != null)
			{
				saveData.totalClicks[Definition.TaskOptions.IndexOf(taskOption)] = 0;
			}
		}
		if (saveTask)
		{
			SaveTask();
		}
	}

	/// <summary>
	/// A click goes to the gig manager first: it claims an unclaimed option through the server, and
	/// only the option's own member progresses it.
	/// </summary>
	public override bool Progress(gtTaskOption optionInfo)
	{
		ActuallyProgress = false;
		GameManager.Instance.GetGtComponent<TaskManager>().GigTaskOptionClicked(this, optionInfo, delegate (bool succeeded)
		{
			gtLogger.Log("gig", "Option claim of {0}: {1}", Definition.TaskId, succeeded);
		});
		return ActuallyProgress && base.Progress(optionInfo);
	}

	/// <summary>
	/// A completed option is reported to the gig manager, which keeps its rewards pending until the
	/// server confirms the completion.
	/// </summary>
	public override bool Progressed(gtTaskOption optionInfo)
	{
		if (optionInfo.IsOptionComplete())
		{
			GameManager.Instance.GetGtComponent<TaskManager>().GigTaskOptionCompleted(this, optionInfo, delegate (bool succeeded)
			{
				gtLogger.Log("gig", "Option completion of {0}: {1}", Definition.TaskId, succeeded);
			});
		}
		return IsTaskCompleted();
	}

	/// <summary>The open option card showing this option, if the task's options are open.</summary>
	TaskOptionUIObject FindOptionCard(gtTaskOption taskOption)
	{
		foreach (TaskOptionUIObject card in FindObjectsOfType<TaskOptionUIObject>())
		{
			if (card.OptionData == taskOption)
			{
				return card;
			}
		}
		return null;
	}
}
