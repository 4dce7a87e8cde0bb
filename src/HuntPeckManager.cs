/*
 * Keeps per-hunt save records in a dictionary stored inside this manager's own save file, keyed by
 * scene id and target name. During post-load init, the previously saved dictionary is adopted when
 * its version matches, expired entries are pruned, and the manager subscribes to save triggers.
 * Each hunt object is initialized with a freshly parsed record and a callback, and the callback
 * writes changes back into the stored dictionary. That dictionary is finalized and registered
 * whenever a save fires. Subclasses can extend the record through the virtual create, parse, write
 * and removal methods.
 */
using System.Collections.Generic;

using UnityEngine;

using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Actions;
using com.spacepuppy.Project;

public class HuntSaveData
{

	/// <summary>
	/// Time, in seconds since 1970, at which the hunt becomes available again.
	/// </summary>
	public int NextAvailable;

}

public class HuntPeckManager : gtHuntPeckManager
{

	/// <summary>
	/// Loaded data with any other version is discarded, and the hunts start empty.
	/// </summary>
	private const int currentSaveVersion = 1;

	private Dictionary<string, HuntSaveData> huntSaveDatas;
	private SaveFile saveData;

	// Delegates and Events 
	public delegate void HuntSaveDataUpdated( gtHuntPeckDef def, HuntSaveData saveData );

	// Public Functions
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();

		// Register Save Data
		SaveGameManager saveMan = GameManager.Instance.GetGtComponent<SaveGameManager>();
		// Save data is set up before the save hook is attached, since OnSaveTriggered reads
		// saveData.
		SetupSaveData( saveMan.GetSaveData( MetaKey ) as Dictionary<string, object> );
		saveMan.OnGameSaveHighestTriggered += OnSaveTriggered;
	}

	// Protected Functions
	protected override void SetupHuntPeck( gtHuntPeck gtHuntPeck, gtHuntPeckDef def )
	{
		// Hunts that are not HuntPeck instances receive no save record.
		HuntPeck huntPeck = gtHuntPeck as HuntPeck;
		if( huntPeck != null )
		{
			// Override if necessary, otherwise this entire function is redundant
			huntPeck.Initialize( def, GetHuntSaveData( GetHuntKey( def ) ), OnHuntSaveDataUpdated );
		}
	}

	protected virtual HuntSaveData CreateHuntSaveData()
	{
		return new HuntSaveData();
	}

	protected virtual void UpdateHuntSaveData( Dictionary<string, object> savedHunt, HuntSaveData huntSaveData )
	{
		savedHunt[ "next_available" ] = huntSaveData.NextAvailable;
	}

	protected virtual void ParseHuntSaveData( Dictionary<string, object> savedHunt, HuntSaveData huntSaveData )
	{
		// Convert.ToInt32 accepts any convertible boxed number the loaded dictionary holds, not
		// only an int.
		huntSaveData.NextAvailable = System.Convert.ToInt32( savedHunt[ "next_available" ] );
	}

	protected virtual bool CanRemoveHuntSaveData( HuntSaveData huntSaveData )
	{
		// An entry whose available time is now or earlier is removed during pruning at load.
		return huntSaveData.NextAvailable <= pellaNo.gtTime.SecondsSince1970();
	}

	// Private Functions
	private string GetHuntKey( gtHuntPeckDef def )
	{
		// Modify as need be
		return string.Format( "{0};{1}", def.SceneId, def.TargetName );
	}

	private bool OnSaveTriggered( string bucket )
	{
		if( saveData != null )
		{
			// Dirty is captured before DoFinalize, so the registration receives the state from
			// before finalizing.
			bool wasDirty = saveData.Dirty;
			if( saveData.DoFinalize() )
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData( saveData, bucket, wasDirty );
				return true;
			}
		}

		// Reached when there is no save file yet or when finalizing fails.
		gtLogger.LogWarning( "HuntPeckManager", "Failed to finalize save data!" );
		return false;
	}

	private void SetupSaveData( Dictionary<string, object> loadedData )
	{
		Dictionary<string, object> hunts = new Dictionary<string, object>();
		if( loadedData != null && loadedData.ContainsKey( "META" ) )
		{
			SaveMetaData metaData = new SaveMetaData( (Dictionary<string, object>)loadedData[ "META" ] );
			if( metaData.Version == currentSaveVersion && loadedData.ContainsKey( HuntJsonKey ) )
			{
				hunts = loadedData[ HuntJsonKey ] as Dictionary<string, object>;
			}
		}

		// A new save file is always built; loaded hunts carry over only through the hunts
		// dictionary added to it.
		saveData = new SaveFile( new SaveMetaData( MetaKey, currentSaveVersion ) );
		saveData.AddToSave( HuntJsonKey, hunts );

		PruneSaveData();
	}

	private void PruneSaveData()
	{
		Dictionary<string, object> hunts = saveData.GetFromSave( HuntJsonKey ) as Dictionary<string, object>;

		List<string> keysToRemove = new List<string>();
		// Keys are collected first and removed afterwards, because removing from a dictionary
		// while enumerating it throws.
		foreach( KeyValuePair<string, object> hunt in hunts )
		{
			if( CanRemoveHuntSaveData( GetHuntSaveData( hunt.Key ) ) )
			{
				keysToRemove.Add( hunt.Key );
			}
		}

		for( int i = 0; i < keysToRemove.Count; ++i )
		{
			hunts.Remove( keysToRemove[i] );
		}
	}

	private void OnHuntSaveDataUpdated( gtHuntPeckDef def, HuntSaveData huntSaveData )
	{
		UpdateSaveData( GetHuntKey( def ), huntSaveData );
	}

	private void UpdateSaveData( string huntKey, HuntSaveData huntSaveData )
	{
		Dictionary<string, object> hunts = saveData.GetFromSave( HuntJsonKey ) as Dictionary<string, object>;
		// The first update for a hunt creates its entry.
		if( !hunts.ContainsKey( huntKey ) )
		{
			hunts.Add( huntKey, new Dictionary<string, object>() );
		}

		UpdateHuntSaveData( hunts[ huntKey ] as Dictionary<string, object>, huntSaveData );
	}

	private HuntSaveData GetHuntSaveData( string huntKey )
	{
		Dictionary<string, object> hunts = saveData.GetFromSave( HuntJsonKey ) as Dictionary<string, object>;

		// Each call returns a new record, so edits to it are kept only when they come back through
		// OnHuntSaveDataUpdated. An unknown key yields default values.
		HuntSaveData data = CreateHuntSaveData();
		if( hunts.ContainsKey( huntKey ) )
		{
			ParseHuntSaveData( hunts[ huntKey ] as Dictionary<string, object>, data );
		}

		return data;
	}

}
