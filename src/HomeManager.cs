/*
 * Loads two CSV tables at wake time and answers home queries from them. One table groups location
 * ids under an ownership variable for the player, and the other lists NPC home scenes with
 * inclusive fame ranges, split into romantic and professional lists. Each table is read from an
 * asset bundle by the name of its serialized asset, and the serialized asset itself is used when
 * that load returns nothing. Ownership questions read the shared VariableTable at call time, so
 * they reflect its current values rather than anything cached here. OnAwake must run before any
 * query, since it creates and fills the lists.
 */
using System.Collections.Generic;

using UnityEngine;

using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Settings;
using pellaNo.Utilities;

public class HomeManager : gtComponent
{

	/// <summary>
	/// One row of the player home table: the VariableTable key whose value 1 marks the group as
	/// owned, and the location ids in that group.
	/// </summary>
	public class PlayerHomeData
	{
		public string OwnedVariable;
		public List<string> LocationIds;
	}

	public class NPCHomeData
	{
		public string sceneId = string.Empty;
		public double minFame;
		public double maxFame;

		public NPCHomeData( string sceneId, double minFame, double maxFame )
		{
			this.sceneId = sceneId;
			this.minFame = minFame;
			this.maxFame = maxFame;
		}

	}

	private List<PlayerHomeData> playerHomeDatas;

	private List<NPCHomeData> romanticHomeDatas;
	private List<NPCHomeData> professionalHomeDatas;

	[SerializeField] private TextAsset playerHomeCSV;
	[SerializeField] private TextAsset npcHomeCSV;

	/// <summary>
	/// The lists are created before parsing because both parsers append to them.
	/// </summary>
	protected override void OnAwake()
	{
		playerHomeDatas = new List<PlayerHomeData>();
		romanticHomeDatas = new List<NPCHomeData>();
		professionalHomeDatas = new List<NPCHomeData>();

		ParsePlayerHomesCSV();
		ParseNPCHomesCSV();
	}

	/// <summary>
	/// Returns the scene id of the first entry, in file order, whose inclusive range holds the fame
	/// value. With ranges 0–100 and 100–500, a fame of 100 picks the first. Returns an empty string
	/// when no range matches or the list is empty.
	/// </summary>
	public string GetHomeLocationId( bool romantic, double fameValue )
	{
		if( romantic )
		{
			for( int i = 0; i < romanticHomeDatas.Count; i++ )
			{
				if( fameValue >= romanticHomeDatas[i].minFame && fameValue <= romanticHomeDatas[i].maxFame )
				{
					return romanticHomeDatas[i].sceneId;
				}
			}
		}
		else
		{
			for( int i = 0; i < professionalHomeDatas.Count; i++ )
			{
				if( fameValue >= professionalHomeDatas[i].minFame && fameValue <= professionalHomeDatas[i].maxFame )
				{
					return professionalHomeDatas[i].sceneId;
				}
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// The NPC id and first name are written to the VariableTable before the transition starts, so
	/// the destination scene can read them.
	/// </summary>
	public void GoToNpcHomeScene( NPC npc, gtLocationData locationData )
	{
		VariableTable table = gtManager<GameManager>.Instance.GetGtComponent<VariableTable>();
		table.SetString( "npc_home", npc.UniqueId );
		table.SetString( "npc_firstname", npc.FirstName );
		gtManager<GameManager>.Instance.GetGtComponent<SceneManager>().StartSceneTransition( locationData );
	}

	/// <summary>
	/// Only the first group that lists the location decides. The home counts as owned only when
	/// that group's variable is exactly 1, and an unlisted location returns false.
	/// </summary>
	public bool PlayerOwnsHome( string locationId )
	{
		for( int categoryIndex = 0; categoryIndex < playerHomeDatas.Count; categoryIndex++ )
		{
			PlayerHomeData homeCategory = playerHomeDatas[categoryIndex];
			for( int homeIndex = 0; homeIndex < homeCategory.LocationIds.Count; homeIndex++ )
			{
				if( locationId == homeCategory.LocationIds[homeIndex] )
				{
					VariableTable table = gtManager<GameManager>.Instance.GetGtComponent<VariableTable>();
					return table.GetValue( homeCategory.OwnedVariable ) == 1;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Only the romantic list is searched.
	/// </summary>
	public bool SceneIsNPCHome( string sceneId )
	{
		for( int i = 0; i < romanticHomeDatas.Count; i++ )
		{
			if( romanticHomeDatas[i].sceneId == sceneId )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counting starts at 1. Each group with at least one location id and a variable equal to 1
	/// adds one; the inner loop checks the same variable on every pass, so a group adds at most
	/// one. With three groups and two owned, the result is 3.
	/// </summary>
	public int GetNumOwnedHomes()
	{
		int returnVal = 1;
		VariableTable table = gtManager<GameManager>.Instance.GetGtComponent<VariableTable>();
		for( int categoryIndex = 0; categoryIndex < playerHomeDatas.Count; categoryIndex++ )
		{
			PlayerHomeData homeCategory = playerHomeDatas[categoryIndex];
			for( int homeIndex = 0; homeIndex < homeCategory.LocationIds.Count; homeIndex++ )
			{
				if( table.GetValue( homeCategory.OwnedVariable ) == 1 )
				{
					returnVal++;
					break;
				}
			}
		}

		return returnVal;
	}

	/// <summary>
	/// True when any group lists the location, whether or not it is owned.
	/// </summary>
	public bool IsOwnableHome( string locationId )
	{
		for( int categoryIndex = 0; categoryIndex < playerHomeDatas.Count; categoryIndex++ )
		{
			PlayerHomeData homeCategory = playerHomeDatas[categoryIndex];
			for( int homeIndex = 0; homeIndex < homeCategory.LocationIds.Count; homeIndex++ )
			{
				if( locationId == homeCategory.LocationIds[homeIndex] )
				{
					return true;
				}
			}
		}

		return false;
	}

	private void ParsePlayerHomesCSV()
	{
		TextAsset homeCsvAsset = gtAssetBundleManager.LoadFile<TextAsset>( playerHomeCSV.name );
		if( !homeCsvAsset )
		{
			homeCsvAsset = playerHomeCSV;
		}

		var homeData = gtCSV.GetCSVDataFromTextAsset( homeCsvAsset );

		// Row 0 is skipped as the header.
		for( int line = 1; line < homeData.Count; line++ )
		{
			var csvLineRead = homeData[line];

			// Check for comment symbol
			if( csvLineRead.Count > 0 && csvLineRead[0].Length > 0 && csvLineRead[0][0] == '#' )
			{ continue; }

			PlayerHomeData homeParse = new PlayerHomeData();
			// Column 0 is the ownership variable and every later non-blank cell is a location id,
			// so "loft_owned,loft_a,,loft_b" gives two ids.
			homeParse.OwnedVariable = GetCsvCell( homeData[line], 0 );
			homeParse.LocationIds = new List<string>();

			for( int cellIndex = 1; cellIndex < csvLineRead.Count; cellIndex++ )
			{
				if( !string.IsNullOrEmpty( csvLineRead[cellIndex] ) )
				{
					homeParse.LocationIds.Add( csvLineRead[cellIndex] );
				}
			}

			playerHomeDatas.Add( homeParse );
		}
	}

	private void ParseNPCHomesCSV()
	{
		TextAsset homeCsvAsset = gtAssetBundleManager.LoadFile<TextAsset>( npcHomeCSV.name );
		if( !homeCsvAsset )
		{
			homeCsvAsset = npcHomeCSV;
		}

		var homeData = gtCSV.GetCSVDataFromTextAsset( homeCsvAsset );

		// Unlike the player table, rows starting with '#' are not skipped here.
		for( int line = 1; line < homeData.Count; line++ )
		{
			string sceneId = GetCsvCell( homeData[line], 0 );
			// The type must be exactly "romantic"; any other value, including blank, files the row
			// as professional.
			bool romantic = GetCsvCell( homeData[line], 1 ) == "romantic";
			double minFame = 0;
			// A missing or unparsable fame cell leaves the bound at 0.
			double.TryParse( GetCsvCell( homeData[line], 2 ), out minFame );
			double maxFame = 0;
			double.TryParse( GetCsvCell( homeData[line], 3 ), out maxFame );

			NPCHomeData homeParse = new NPCHomeData( sceneId, minFame, maxFame );

			if( romantic )
			{
				romanticHomeDatas.Add( homeParse );
			}
			else
			{
				professionalHomeDatas.Add( homeParse );
			}
		}
	}

	/// <summary>
	/// Returns an empty string for an index past the end of a short row instead of throwing.
	/// </summary>
	private string GetCsvCell( List<string> csvLine, int index )
	{
		if( index < csvLine.Count )
		{ return csvLine[index]; }

		return string.Empty;
	}

}
