/*
 * Loads list data from a JSON file after the base post-load init has run, using the configurable
 * folder, file name and category cap.
 */
using UnityEngine;

using pellaNo.Manager;

public class ListManager : gtListManager
{
	public string JsonFolder		= "GameContent/Lists";
	public string JsonFile			= "lists";
	public int MaxListCategories	= 1024;

	public ListManager()
	{

	}

	public override void OnPostLoadInit ()
	{
		base.OnPostLoadInit ();

		// An empty folder or file name stops loading before Init is called.
		if(string.IsNullOrEmpty(JsonFolder) || string.IsNullOrEmpty(JsonFile))
		{
			Debug.LogError("Failed to load list manager due to missing configuration info.");
			return;
		}

		if(Init(JsonFolder, JsonFile, MaxListCategories) != gtDefaultResults.gtSuccess)
		{
			gtLogger.LogError("Failed load list manager with json file at '" + JsonFile + "'.");
		}
	}
}
