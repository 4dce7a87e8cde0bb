using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The saved state of one task: clicks and cooldown end per option, which options are on show
/// (an option index per visible slot, -1 for an empty slot) and the task's flags.
/// </summary>
public class TaskSaveData
{
	const string TotalClicksKey = "total_clicks";
	const string CooldownLeftKey = "cooldown_left";
	const string DisplayedOptionsKey = "displayed_options";
	const string IsActiveKey = "is_active";
	const string IsActiveChildKey = "is_active_child";
	const string IsDisabledKey = "is_disabled";

	public int[] totalClicks;
	public uint[] cooldownLeft;
	public int[] displayedOptions;
	public bool isActive;
	public bool isActiveChild;
	public bool isDisabled;

	/// <summary>
	/// Fresh save data for a task that has none yet: no clicks, no cooldowns, no option on show,
	/// and the task active.
	/// </summary>
	/// <param name="id">Every caller passes string.Empty; nothing is kept from it.</param>
	public TaskSaveData(int numOptions, int numVisibleOptions, string id)
	{
		totalClicks = new int[numOptions];
		cooldownLeft = new uint[numOptions];
		displayedOptions = new int[numVisibleOptions];
		for (int i = 0; i < displayedOptions.Length; ++i)
		{
			displayedOptions[i] = -1;
		}

		isActive = true;
	}

	/// <summary>
	/// Save data read back from what GetDataAsDictionary wrote (after a trip through the save file,
	/// the arrays come back as lists of numbers).
	/// </summary>
	public TaskSaveData(Dictionary<string, object> data)
	{
		long[] clicks = ReadNumbers(data, TotalClicksKey);
		totalClicks = new int[clicks.Length];
		for (int i = 0; i < clicks.Length; ++i)
		{
			totalClicks[i] = (int)clicks[i];
		}

		long[] cooldowns = ReadNumbers(data, CooldownLeftKey);
		cooldownLeft = new uint[cooldowns.Length];
		for (int i = 0; i < cooldowns.Length; ++i)
		{
			cooldownLeft[i] = (uint)cooldowns[i];
		}

		long[] displayed = ReadNumbers(data, DisplayedOptionsKey);
		displayedOptions = new int[displayed.Length];
		for (int i = 0; i < displayed.Length; ++i)
		{
			displayedOptions[i] = (int)displayed[i];
		}

		isActive = ReadBool(data, IsActiveKey, true);
		isActiveChild = ReadBool(data, IsActiveChildKey, false);
		isDisabled = ReadBool(data, IsDisabledKey, false);
	}

	public Dictionary<string, object> GetDataAsDictionary()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[TotalClicksKey] = new List<object>(Box(totalClicks));
		data[CooldownLeftKey] = new List<object>(Box(cooldownLeft));
		data[DisplayedOptionsKey] = new List<object>(Box(displayedOptions));
		data[IsActiveKey] = isActive;
		data[IsActiveChildKey] = isActiveChild;
		data[IsDisabledKey] = isDisabled;
		return data;
	}

	static IEnumerable<object> Box(IEnumerable values)
	{
		foreach (object value in values)
		{
			yield return value;
		}
	}

	static long[] ReadNumbers(Dictionary<string, object> data, string key)
	{
		object value;
		IList list = (data != null && data.TryGetValue(key, out value)) ? value as IList : null;
		if (list == null)
		{
			return new long[0];
		}

		long[] result = new long[list.Count];
		for (int i = 0; i < list.Count; ++i)
		{
			result[i] = Convert.ToInt64(list[i]);
		}

		return result;
	}

	static bool ReadBool(Dictionary<string, object> data, string key, bool fallback)
	{
		object value;
		if (data != null && data.TryGetValue(key, out value) && value != null)
		{
			return Convert.ToBoolean(value);
		}

		return fallback;
	}
}
