/*
 * Assigns the get, save and delete salt strings so they are set when the base Awake runs.
 */
using UnityEngine;
using pellaNo.Manager;

public class SaveGameManager : gtSaveGameManager
{
    public override void Awake()
    {
        GetSalt = "GET_SALT_PLACEHOLDER";
		SaveSalt = "SAVE_SALT_PLACEHOLDER";
        DeleteSalt = "DELETE_SALT_PLACEHOLDER";
		base.Awake();
	}
}
