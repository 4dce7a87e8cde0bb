using System;
using pellaNo.GameSystems;

/// <summary>
/// A scene task that belongs to a group gig: each of its options is assigned to one krew member,
/// shows that member's name, and progresses from the member's clicks as the server reports them.
/// </summary>
public class GigTask : Task
{
	/// <summary>
	/// Whether the click being handled may progress the option; the gig manager sets it for each
	/// click (only the option's own member progresses it).
	/// </summary>
	public bool ActuallyProgress { get; set; }

	/// <summary>Tells the gig manager that this task's options were opened.</summary>
	public void OptionsOpened()
	{
		throw new NotImplementedException();
	}

	public void SetMemberName(gtTaskOption taskOption, string memberName)
	{
		throw new NotImplementedException();
	}

	public void SetTaskOptionText(gtTaskOption taskOption, string text)
	{
		throw new NotImplementedException();
	}

	public void SetTaskOptionComplete(int optionIndex)
	{
		throw new NotImplementedException();
	}

	/// <summary>Progresses an option by another member's clicks.</summary>
	public void ManuallyProgress(int optionIndex, int clicks)
	{
		throw new NotImplementedException();
	}

	public void ResetTaskOption(gtTaskOption taskOption, bool saveTask, bool hardReset)
	{
		throw new NotImplementedException();
	}
}
