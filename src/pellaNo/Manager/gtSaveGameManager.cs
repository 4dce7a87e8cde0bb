using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;
using pellaNo.Objects;

namespace pellaNo.Manager
{
	/// <summary>
	/// Keeps the game's save: one JSON file under Application.persistentDataPath holding a bucket per
	/// saving component ({bucket id: {"META": {...}, key: value...}}). Load reads it before the game
	/// components start; each component then reads its bucket with GetSaveData. TriggerSave asks every
	/// component (OnGameSaveHighestTriggered) to hand in its finalized save file through
	/// RegisterSaveData, and writes the file when something changed (or the save is forced) and saving
	/// is on. The cloud-save calls (save info, download, delete on the server) belong to the server
	/// part of the save job.
	/// </summary>
	public class gtSaveGameManager : gtComponent
	{
		#region Constants

		/// <summary>Key of the AES cipher the player's data is encrypted with.</summary>
		public static readonly char[] CRYPT_KEY = "CRYPT_KEY_PLACEHOLDER_0123456789".ToCharArray();

		/// <summary>PlayerPrefs int: 0 turns saving off (console "togglesave"), 1 or missing = on.</summary>
		public const string SAVE_ENABLED_PLAYER_PREFS = "save_enabled";

		/// <summary>The save every component registers with (the highest level of save).</summary>
		const string LocalSaveBucket = "local";

		const string SaveFileName = "save.json";
		const string MetaKey = "META";
		const string SaveTimePlayerPrefs = "save_time";

		#endregion

		#region Fields

		/// <summary>Bucket id to bucket data, as loaded and as last registered.</summary>
		Dictionary<string, object> saveData = new Dictionary<string, object>();

		bool savingEnabled = true;
		bool savePending;
		bool saveForced;
		bool isSaving;
		bool registeredDirty;

		#endregion

		#region Properties

		/// <summary>Salt of the server's get-save request.</summary>
		protected string GetSalt { get; set; }

		/// <summary>Salt of the server's save request.</summary>
		protected string SaveSalt { get; set; }

		/// <summary>Salt of the server's delete-save request.</summary>
		protected string DeleteSalt { get; set; }

		/// <summary>
		/// Raised by every save with the save's bucket; each saving component finalizes its save
		/// file, hands it in with RegisterSaveData and answers whether it could.
		/// </summary>
		public event Func<string, bool> OnGameSaveHighestTriggered;

		static string SaveFilePath
		{
			get { return Path.Combine(Application.persistentDataPath, SaveFileName); }
		}

		#endregion

		#region Loading

		/// <summary>
		/// Reads the save file; onLoaded (may be null) gets true, or false with a message when the
		/// file exists but cannot be read. No file is a new game: true with no buckets.
		/// </summary>
		public void Load(Action<bool, string> onLoaded)
		{
			string failure = null;
			Dictionary<string, object> loaded = new Dictionary<string, object>();

			try
			{
				if (File.Exists(SaveFilePath))
				{
					loaded = Json.Deserialize(File.ReadAllText(SaveFilePath)) as Dictionary<string, object>;
					if (loaded == null)
					{
						failure = "Save data is damaged";
					}
				}
			}
			catch (Exception e)
			{
				failure = "Failed to read save data";
				gtLogger.LogError("save", "Reading {0} failed: {1}", SaveFilePath, e.Message);
			}

			if (failure == null)
			{
				saveData = loaded;
				gtLogger.Log("save", "Loaded save with {0} buckets.", saveData.Count);
			}

			if (onLoaded != null)
			{
				onLoaded(failure == null, failure);
			}
		}

		/// <summary>
		/// The loaded data of one bucket (a component's save id), or null when the save has none.
		/// </summary>
		public Dictionary<string, object> GetSaveData(string bucketId)
		{
			object data;
			if (bucketId != null && saveData.TryGetValue(bucketId, out data))
			{
				return data as Dictionary<string, object>;
			}

			return null;
		}

		#endregion

		#region Saving

		/// <summary>
		/// Asks for a save: on the next update, or at once when immediate. A forced save is written
		/// even when no component has changes. Saves to the server are not made here.
		/// </summary>
		public void TriggerSave(bool force = false, bool immediate = false, bool toServer = false)
		{
			savePending = true;
			saveForced |= force;

			if (immediate)
			{
				SaveNow();
			}
		}

		/// <summary>
		/// Drops a save that was asked for but not made yet.
		/// </summary>
		public void CancelSave(bool includeForced)
		{
			savePending = false;
			if (includeForced)
			{
				saveForced = false;
			}
		}

		/// <summary>
		/// Turns saving on or off (off while the clock is not yet synced with the server).
		/// </summary>
		public void ToggleSaving(bool enabled)
		{
			savingEnabled = enabled;
		}

		/// <summary>
		/// A component hands in its finalized save file for the given save. The file's data must
		/// hold its "META" (id and version); dirty tells whether it changed since the last save.
		/// </summary>
		public void RegisterSaveData(gtSaveFile saveFile, string bucket, bool dirty)
		{
			if (saveFile == null)
			{
				return;
			}

			Dictionary<string, object> data = saveFile.Data;
			object meta;
			if (data == null || !data.TryGetValue(MetaKey, out meta) || !(meta is Dictionary<string, object>))
			{
				gtLogger.LogError("save", "A save file for {0} has no META and is not saved.", bucket);
				return;
			}

			string bucketId = new gtSaveMetaData((Dictionary<string, object>)meta).UniqueId;
			if (string.IsNullOrEmpty(bucketId))
			{
				gtLogger.LogError("save", "A save file for {0} has no id and is not saved.", bucket);
				return;
			}

			saveData[bucketId] = data;
			registeredDirty |= dirty;
		}

		/// <summary>
		/// Deletes the save (bucketId empty), or one bucket of it. False while a save is being
		/// written.
		/// </summary>
		public bool WipeSaveData(string bucketId = "")
		{
			if (isSaving)
			{
				return false;
			}

			CancelSave(true);

			if (!string.IsNullOrEmpty(bucketId))
			{
				saveData.Remove(bucketId);
				return WriteSaveFile();
			}

			saveData = new Dictionary<string, object>();
			try
			{
				if (File.Exists(SaveFilePath))
				{
					File.Delete(SaveFilePath);
				}
			}
			catch (Exception e)
			{
				gtLogger.LogError("save", "Deleting {0} failed: {1}", SaveFilePath, e.Message);
				return false;
			}

			return true;
		}

		protected override void OnUpdate()
		{
			if (savePending)
			{
				SaveNow();
			}
		}

		void SaveNow()
		{
			if (isSaving)
			{
				return;
			}

			if (!IsSavingAllowed())
			{
				return;
			}

			isSaving = true;
			savePending = false;
			registeredDirty = false;

			try
			{
				if (OnGameSaveHighestTriggered != null)
				{
					foreach (Func<string, bool> handler in OnGameSaveHighestTriggered.GetInvocationList())
					{
						handler(LocalSaveBucket);
					}
				}

				if (registeredDirty || saveForced)
				{
					if (WriteSaveFile())
					{
						PlayerPrefs.SetInt(SaveTimePlayerPrefs, (int)gtTime.SecondsSince1970());
					}
				}
			}
			finally
			{
				saveForced = false;
				isSaving = false;
			}
		}

		bool IsSavingAllowed()
		{
			if (!savingEnabled)
			{
				return false;
			}

			if (PlayerPrefs.GetInt(SAVE_ENABLED_PLAYER_PREFS, 1) != 1)
			{
				return false;
			}

			gtGameManager manager = gtGameManager.Instance;
			return manager == null || !manager.savingDisabled;
		}

		bool WriteSaveFile()
		{
			try
			{
				string path = SaveFilePath;
				string temporary = path + ".tmp";
				File.WriteAllText(temporary, Json.Serialize(saveData));
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				File.Move(temporary, path);
				return true;
			}
			catch (Exception e)
			{
				gtLogger.LogError("save", "Writing {0} failed: {1}", SaveFilePath, e.Message);
				return false;
			}
		}

		#endregion

		#region Server saves

		/// <summary>
		/// Fetches the server's save summaries for the given save or social account ids.
		/// </summary>
		public void LoadSaveInfoFromServer(Action<gtSaveGameInfo[]> onLoaded, params string[] ids)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Downloads the chosen server save and makes it the game's save.
		/// </summary>
		public void LoadSaveDataFromServer(gtSaveGameInfo saveInfo, Action<bool> onLoaded, gtSaveGameInfo[] allSaveInfos)
		{
			throw new NotImplementedException();
		}

		public void DeleteSaveDataFromServer(gtSaveGameInfo saveInfo)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
