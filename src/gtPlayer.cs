/*
 * Keeps the local player's identity values (player id, auth code and IV) and mirrors every
 * assignment of them into PlayerPrefs, with the IV stored as Base64. It also owns the player data,
 * which Awake builds from the level-up table. Each frame, after the base update, it advances
 * energy unless the game manager reports that time is syncing with the server.
 */
using System;
using UnityEngine;
using pellaNo.Objects;
using P31.ThinJSON;
using pellaNo.Manager;
using pellaNo.GameSystems;

public class gtPlayer : gtStaticComponent<gtPlayer>
{
	#region Members
	
	protected string 		playerId = string.Empty;
	protected string 		authCode = string.Empty;
	protected byte[] 		iv;

	protected gtPlayerData 	playerData;
	
	public TextAsset 		levelUpTable;

	#endregion
	
	
	#region Properties
	
	public gtPlayerData Data { get { return playerData; } }
	
	
	public string PlayerId
	{
		get { return playerId; }
		set
		{
			playerId = value;
			PlayerPrefs.SetString("player_id", value);
		}
	}

	public string AuthCode
	{
		get { return authCode; }
		set
		{
			authCode = value;
			PlayerPrefs.SetString("auth_code", value);
		}
	}

	public byte[] IV
	{
		get { return iv; }
		set
		{
			// A null IV is rejected with a logged error, and both the field and the stored
			// PlayerPrefs value stay unchanged.
			if (value != null)
			{
				iv = value;
				PlayerPrefs.SetString("iv", System.Convert.ToBase64String(value));
			}
			else
				gtLogger.LogError("ERROR!", "ERROR tried to set a null IV!");
		}
	}
	
	#endregion
	
	#region Rest API Functions
	
	public void Awake()
	{
		base.Awake();
		
		// playerData stays null until Awake runs, so Data returns null before then.
		playerData = new gtPlayerData(levelUpTable);
	}
	

	#endregion
	
	protected override void OnUpdate ()
	{
		base.OnUpdate();
		
		// While the server time sync is running, energy is not advanced for that frame.
		if (GameManager.Instance.SyncingTimeWithServer)
			return;
		
		Data.EnergyUpdate();
	}
}
