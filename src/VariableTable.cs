using System;
using System.Text.RegularExpressions;

/// <summary>
/// The game's variable table: gtVariableTable's numbers and strings, plus removing a string,
/// filling variables into text, and a notification whenever a number is set.
/// </summary>
public class VariableTable : gtVariableTable
{
	/// <summary>Raised with the variable's name and new value each time a number is set.</summary>
	public event Action<string, int> OnValueSetEvent = delegate { };

	public override void SetValue(string key, int value)
	{
		// The base refuses a variable without a name; nothing is set then, so nothing is raised.
		// Raised before the value changes: a listener (GachaGifter) reads the old value.
		if (!string.IsNullOrEmpty(key))
		{
			OnValueSetEvent(key, value);
		}

		base.SetValue(key, value);
	}

	/// <summary>
	/// Forgets the string variable, so it reads empty again.
	/// </summary>
	public void RemoveString(string key)
	{
		if (key != null)
		{
			strings.Remove(key);
		}
	}

	/// <summary>
	/// The text with the variables it names replaced by their values (goal and quest names,
	/// location names, posts written by quest outcomes). A variable is named as %name% (the form
	/// the project texts use for %project_name%): a string variable gives its text, a number
	/// variable its value; a name that is neither stays as it is.
	/// </summary>
	public string FillInString(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}

		return VariablePattern.Replace(text, match =>
		{
			string key = match.Groups[1].Value;
			if (strings.ContainsKey(key))
			{
				return strings[key];
			}
			if (values.ContainsKey(key))
			{
				return values[key].ToString();
			}
			return match.Value;
		});
	}

	static readonly Regex VariablePattern = new Regex("%([A-Za-z0-9_]+)%");
}
