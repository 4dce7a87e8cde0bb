using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;

/// <summary>
/// Icon sprites looked up by name (clothing, gift box, promo and currency icons), loaded once from
/// the icon folder and kept until the next scene change clears the cache.
/// </summary>
public class CustIconCache : gtComponent
{
	/// <summary>
	/// Folder under Resources (or in a bundle) that holds the icon sprites.
	/// </summary>
	[SerializeField]
	private string iconDirectory = string.Empty;

	private readonly Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();

	/// <summary>
	/// Null when no icon of that name exists; callers then try another name or hide the image.
	/// </summary>
	public Sprite GetIconFromCache(string iconName)
	{
		if (string.IsNullOrEmpty(iconName))
		{
			return null;
		}

		Sprite icon;
		if (icons.TryGetValue(iconName, out icon) && icon != null)
		{
			return icon;
		}

		icon = gtFileManager.LoadResource<Sprite>(new AssetPath(iconDirectory, iconName));
		if (icon != null)
		{
			icons[iconName] = icon;
		}
		return icon;
	}

	public void ClearCache()
	{
		icons.Clear();
	}
}
