/*
 * Holds another player's profile as plain properties and turns it to and from a string-keyed
 * dictionary. GetDataAsDictionary writes every property under a fixed key, copying the
 * collections. LoadDataFromDictionary reads such a dictionary back through Convert, so boxed
 * Int32, Int64 or Double all work. Scalars and strings keep their current values when a key is
 * missing or null, while the three collections are always rebuilt.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A real friend (another player) as the server describes them: profile, currencies, group, look
/// (customizations, colours and unlocked items). Friends are saved in the "SocialManager" bucket
/// as the dictionaries GetDataAsDictionary makes.
/// </summary>
public class Friend
{
	/// <summary>
	/// Writing and reading share these keys, so renaming one makes dictionaries written earlier
	/// load that field as its default.
	/// </summary>
	private const string IdKey = "Id";
	private const string NameKey = "Name";
	private const string UsernameKey = "Username";
	private const string LevelKey = "Level";
	private const string FameKey = "Fame";
	private const string SexKey = "Sex";
	private const string HardCurrencyKey = "HardCurrency";
	private const string SoftCurrencyKey = "SoftCurrency";
	private const string GroupIdKey = "GroupID";
	private const string GroupNameKey = "GroupName";
	private const string RelationshipKey = "Relationship";
	private const string HeadshotTimeKey = "LastHeadshotUpdateTime";
	private const string CustomizationsKey = "Customizations";
	private const string ColoursKey = "CustomizationColours";
	private const string UnlockedItemsKey = "UnlockedItems";

	public string Id { get; set; }

	public virtual string Name { get; set; }

	public virtual string Username { get; set; }

	public int Level { get; set; }

	public double Fame { get; set; }

	public Player.SexType Sex { get; set; }

	public int HardCurrency { get; set; }

	public int SoftCurrency { get; set; }

	public string GroupID { get; set; }

	public string GroupName { get; set; }

	public string Relationship { get; set; }

	public uint LastHeadshotUpdateTime { get; set; }

	/// <summary>Equipped item name by slot.</summary>
	public virtual Dictionary<string, string> Customizations { get; set; }

	/// <summary>Equipped colour id by colour category.</summary>
	public virtual Dictionary<string, string> CustomizationColours { get; set; }

	public virtual List<string> UnlockedItems { get; set; }

	public Friend()
	{
		// Strings and collections start non-null, so a fresh Friend can be written at once and a
		// partial load leaves no null fields.
		Id = string.Empty;
		Name = string.Empty;
		Username = string.Empty;
		GroupID = string.Empty;
		GroupName = string.Empty;
		Relationship = string.Empty;
		// A loaded dictionary without a Sex entry leaves this default in place.
		Sex = Player.SexType.girl;
		Customizations = new Dictionary<string, string>();
		CustomizationColours = new Dictionary<string, string>();
		UnlockedItems = new List<string>();
	}

	public Dictionary<string, object> GetDataAsDictionary()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[IdKey] = Id;
		data[NameKey] = Name;
		data[UsernameKey] = Username;
		data[LevelKey] = Level;
		data[FameKey] = Fame;
		// The enum is stored as its integer value, and LoadDataFromDictionary casts that number
		// back to Player.SexType.
		data[SexKey] = (int)Sex;
		data[HardCurrencyKey] = HardCurrency;
		data[SoftCurrencyKey] = SoftCurrency;
		data[GroupIdKey] = GroupID;
		data[GroupNameKey] = GroupName;
		data[RelationshipKey] = Relationship;
		data[HeadshotTimeKey] = LastHeadshotUpdateTime;
		// The copies keep the returned dictionary and this Friend from changing each other
		// afterwards. A null property is written as an empty collection.
		data[CustomizationsKey] = new Dictionary<string, string>(Customizations ?? new Dictionary<string, string>());
		data[ColoursKey] = new Dictionary<string, string>(CustomizationColours ?? new Dictionary<string, string>());
		data[UnlockedItemsKey] = new List<string>(UnlockedItems ?? new List<string>());
		return data;
	}

	/// <summary>
	/// Reads what GetDataAsDictionary wrote, as it comes back from the save (numbers as Int64 or
	/// Double, objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;). Missing keys keep
	/// their defaults.
	/// </summary>
	public void LoadDataFromDictionary(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}

		// Each string falls back to the property's current value, so loading a partial dictionary
		// over an existing Friend keeps the fields it lacks.
		Id = GetString(data, IdKey, Id);
		Name = GetString(data, NameKey, Name);
		Username = GetString(data, UsernameKey, Username);
		GroupID = GetString(data, GroupIdKey, GroupID);
		GroupName = GetString(data, GroupNameKey, GroupName);
		Relationship = GetString(data, RelationshipKey, Relationship);

		if (data.ContainsKey(LevelKey) && data[LevelKey] != null)
		{
			// Convert rounds a stored Double to the nearest integer, with ties going to even, so
			// 2.5 becomes 2. A value outside the Int32 range throws OverflowException.
			Level = Convert.ToInt32(data[LevelKey]);
		}
		if (data.ContainsKey(FameKey) && data[FameKey] != null)
		{
			Fame = Convert.ToDouble(data[FameKey]);
		}
		if (data.ContainsKey(SexKey) && data[SexKey] != null)
		{
			Sex = (Player.SexType)Convert.ToInt32(data[SexKey]);
		}
		if (data.ContainsKey(HardCurrencyKey) && data[HardCurrencyKey] != null)
		{
			HardCurrency = Convert.ToInt32(data[HardCurrencyKey]);
		}
		if (data.ContainsKey(SoftCurrencyKey) && data[SoftCurrencyKey] != null)
		{
			SoftCurrency = Convert.ToInt32(data[SoftCurrencyKey]);
		}
		if (data.ContainsKey(HeadshotTimeKey) && data[HeadshotTimeKey] != null)
		{
			// A negative stored number throws OverflowException here because the target is
			// unsigned.
			LastHeadshotUpdateTime = Convert.ToUInt32(data[HeadshotTimeKey]);
		}

		// Unlike the scalar fields, a missing or non-dictionary entry leaves an empty dictionary,
		// not the previous contents.
		Customizations = GetStringDictionary(data, CustomizationsKey);
		CustomizationColours = GetStringDictionary(data, ColoursKey);

		UnlockedItems = new List<string>();
		// Casting to IEnumerable accepts both the List<object> that comes back from the save and a
		// List<string> passed in directly.
		System.Collections.IEnumerable items = data.ContainsKey(UnlockedItemsKey) ? data[UnlockedItemsKey] as System.Collections.IEnumerable : null;
		if (items != null)
		{
			foreach (object item in items)
			{
				UnlockedItems.Add(Convert.ToString(item));
			}
		}
	}

	private static string GetString(Dictionary<string, object> data, string key, string fallback)
	{
		if (data.ContainsKey(key) && data[key] != null)
		{
			// A non-string value is turned into its text, so an Id stored as the number 42 reads
			// back as "42".
			return Convert.ToString(data[key]);
		}
		return fallback;
	}

	private static Dictionary<string, string> GetStringDictionary(Dictionary<string, object> data, string key)
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		System.Collections.IDictionary source = data.ContainsKey(key) ? data[key] as System.Collections.IDictionary : null;
		if (source != null)
		{
			foreach (System.Collections.DictionaryEntry entry in source)
			{
				// A null value becomes an empty string. If two keys convert to the same text, the
				// later entry wins.
				result[Convert.ToString(entry.Key)] = Convert.ToString(entry.Value);
			}
		}
		return result;
	}
}
