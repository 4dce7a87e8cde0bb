using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;
using pellaNo.Objects;
using pellaNo.Web;

namespace pellaNo.Manager
{
	/// <summary>
	/// Keeps the game's save: one JSON file under Application.persistentDataPath holding a bucket per
	/// saving component ({bucket id: {"META": {...}, key: value...}}). Load reads it before the game
	/// components start; each component then reads its bucket with GetSaveData. TriggerSave asks every
	/// component (OnGameSaveHighestTriggered) to hand in its finalized save file through
	/// RegisterSaveData, and writes the file when something changed (or the save is forced) and saving
	/// is on. Each written save is also uploaded to the server under the player's id while network
	/// saving is on (the kill switch "saving" off), with its meta (player_id, auth_code, save_time)
	/// and the character's summary; the server finds saves by player id or by a social account
	/// label attached to the player, hands one back to take the place of this device's save, and
	/// deletes one (on wipe, or when the player keeps the current game over a found one).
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

		/// <summary>POST uploads the player's save, GET downloads it: {"meta", "summary", "save"}.</summary>
		const string SaveEndpoint = "/save/{0}";
		/// <summary>GET: the saves of players with these ids or social account labels (comma separated).</summary>
		const string SaveInfoEndpoint = "/save_info?ids={0}";
		/// <summary>POST: deletes the player's save on the server.</summary>
		const string DeleteEndpoint = "/save_delete/{0}";

		const string PlayerIdKey = "player_id";
		const string AuthCodeKey = "auth_code";
		const string SaveTimeKey = "save_time";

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
		/// even when no component has changes. Every save written is uploaded too (UploadSave).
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
			// Nothing of the wiped game is saved again before the restart that follows a wipe.
			ToggleSaving(false);

			// The server's copy goes with it.
			gtPlayer player = gtGameManager.Instance.GetGtComponent<gtPlayer>();
			if (player != null && !string.IsNullOrEmpty(player.PlayerId))
			{
				DeleteSaveDataFromServer(MakeSaveInfo(player.PlayerId, player.AuthCode, 0));
			}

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
						uint saveTime = gtTime.SecondsSince1970();
						PlayerPrefs.SetInt(SaveTimePlayerPrefs, (int)saveTime);
						UploadSave(saveTime);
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
		/// Fetches the server's saves for the given player ids or social account labels (a label
		/// finds the saves of every player it is attached to). onLoaded gets their summaries, or
		/// null when the server could not be asked.
		/// </summary>
		public void LoadSaveInfoFromServer(Action<gtSaveGameInfo[]> onLoaded, params string[] ids)
		{
			List<string> escaped = new List<string>();
			foreach (string id in ids)
			{
				escaped.Add(gtNetworkManager.EscapeURL(id));
			}

			gtRequest request = gtRequest.GetRequestGameObject("SaveInfoRequest");
			request.Init();
			request.Method = gtRequest.RequestMethod.Get;
			gtErrorCode err = request.SetEndpoint(string.Format(SaveInfoEndpoint, string.Join(",", escaped.ToArray())));
			if (err == gtErrorCode.Success)
			{
				request.CallOnComplete = delegate(gtResponse response)
				{
					gtSaveGameInfo[] infos = ReadSaveInfos(response);
					gtLogger.Log("save", "Save info for {0}: {1}", string.Join(",", ids), infos == null ? response.GetStatusString() : infos.Length + " saves");
					if (onLoaded != null)
					{
						onLoaded(infos);
					}
				};
				err = request.Send(GetSalt);
			}

			if (err != gtErrorCode.Success)
			{
				gtLogger.LogError("save", err, "Save info for {0} could not be asked for", string.Join(",", ids));
				Destroy(request.gameObject);
				if (onLoaded != null)
				{
					onLoaded(null);
				}
			}
		}

		/// <summary>
		/// Downloads the chosen server save and makes it the game's save: it is written in place of
		/// this device's save, the player takes the save's player id and auth code, this device's
		/// previous player's server copy is deleted, and the game restarts on it. onLoaded (may be
		/// null) tells whether the save came.
		/// </summary>
		public void LoadSaveDataFromServer(gtSaveGameInfo saveInfo, Action<bool> onLoaded, gtSaveGameInfo[] allSaveInfos)
		{
			string playerId = Convert.ToString(saveInfo.meta[PlayerIdKey]);
			gtRequest request = gtRequest.GetRequestGameObject("LoadSaveRequest");
			request.Init();
			request.Method = gtRequest.RequestMethod.Get;
			gtErrorCode err = request.SetEndpoint(string.Format(SaveEndpoint, gtNetworkManager.EscapeURL(playerId)));
			if (err == gtErrorCode.Success)
			{
				request.CallOnComplete = delegate(gtResponse response)
				{
					bool loaded = TakeServerSave(response);
					if (onLoaded != null)
					{
						onLoaded(loaded);
					}
					if (loaded)
					{
						gtGameManager.Instance.Restart(true);
					}
				};
				err = request.Send(GetSalt);
			}

			if (err != gtErrorCode.Success)
			{
				gtLogger.LogError("save", err, "The save of {0} could not be asked for", playerId);
				Destroy(request.gameObject);
				if (onLoaded != null)
				{
					onLoaded(false);
				}
			}
		}

		/// <summary>
		/// Deletes the save of the info's player from the server.
		/// </summary>
		public void DeleteSaveDataFromServer(gtSaveGameInfo saveInfo)
		{
			string playerId = Convert.ToString(saveInfo.meta[PlayerIdKey]);
			gtRequest request = gtRequest.GetRequestGameObject("DeleteSaveRequest");
			request.Init();
			request.Method = gtRequest.RequestMethod.Post;
			request.BodyData = Json.Serialize(saveInfo.meta);
			gtErrorCode err = request.SetEndpoint(string.Format(DeleteEndpoint, gtNetworkManager.EscapeURL(playerId)));
			if (err == gtErrorCode.Success)
			{
				request.CallOnComplete = delegate(gtResponse response)
				{
					gtLogger.Log("save", "Deleting the server save of {0}: {1}", playerId, response.GetStatusString());
				};
				err = request.Send(DeleteSalt);
			}

			if (err != gtErrorCode.Success)
			{
				gtLogger.LogError("save", err, "The server save of {0} could not be deleted", playerId);
				Destroy(request.gameObject);
			}
		}

		/// <summary>
		/// Uploads the save just written, while network saving is on and the player has an id.
		/// </summary>
		void UploadSave(uint saveTime)
		{
			gtGameManager manager = gtGameManager.Instance;
			gtPlayer player = manager != null ? manager.GetGtComponent<gtPlayer>() : null;
			if (player == null || string.IsNullOrEmpty(player.PlayerId) || manager.savingServerDisabled)
			{
				return;
			}

			Dictionary<string, object> upload = new Dictionary<string, object>();
			upload["meta"] = MakeSaveInfo(player.PlayerId, player.AuthCode, saveTime).meta;
			upload["summary"] = CharacterSummary(player);
			upload["save"] = saveData;

			gtRequest request = gtRequest.GetRequestGameObject("SaveToServerRequest");
			request.Init();
			request.Method = gtRequest.RequestMethod.Post;
			request.BodyData = Json.Serialize(upload);
			gtErrorCode err = request.SetEndpoint(string.Format(SaveEndpoint, gtNetworkManager.EscapeURL(player.PlayerId)));
			if (err == gtErrorCode.Success)
			{
				request.CallOnComplete = delegate(gtResponse response)
				{
					if (response.StatusCode != 200)
					{
						gtLogger.LogWarning("save", "Uploading the save failed: {0}", response.GetStatusString());
					}
				};
				err = request.Send(SaveSalt);
			}

			if (err != gtErrorCode.Success)
			{
				gtLogger.LogError("save", err, "The save could not be uploaded");
				Destroy(request.gameObject);
			}
		}

		/// <summary>
		/// The character as the save-found popup shows it: the player's public record with its
		/// level, gems, cash and sex.
		/// </summary>
		static Dictionary<string, object> CharacterSummary(gtPlayer player)
		{
			Friend summary = new Friend();
			Player gamePlayer = player as Player;
			if (gamePlayer != null)
			{
				summary.LoadDataFromDictionary(gamePlayer.FriendRecord.GetDataAsDictionary());
				summary.Sex = gamePlayer.Sex;
			}
			summary.Id = player.PlayerId;
			summary.Level = player.Data.CurrentLevel;
			summary.HardCurrency = player.Data.GetValue("gems");
			summary.SoftCurrency = player.Data.GetValue("cash");
			return summary.GetDataAsDictionary();
		}

		static gtSaveGameInfo MakeSaveInfo(string playerId, string authCode, uint saveTime)
		{
			gtSaveGameInfo info = new gtSaveGameInfo();
			info.meta[PlayerIdKey] = playerId;
			info.meta[AuthCodeKey] = authCode;
			info.meta[SaveTimeKey] = saveTime;
			return info;
		}

		/// <summary>
		/// The saves of a save info answer, {"saves": [{"meta", "summary"}]}, or null when the
		/// request failed.
		/// </summary>
		static gtSaveGameInfo[] ReadSaveInfos(gtResponse response)
		{
			Dictionary<string, object> answer = response.StatusCode == 200 ? Json.Deserialize(response.ResponseString) as Dictionary<string, object> : null;
			List<object> saves = answer != null && answer.ContainsKey("saves") ? answer["saves"] as List<object> : null;
			if (saves == null)
			{
				return null;
			}

			List<gtSaveGameInfo> infos = new List<gtSaveGameInfo>();
			foreach (object entry in saves)
			{
				Dictionary<string, object> fields = entry as Dictionary<string, object>;
				Dictionary<string, object> meta = fields != null && fields.ContainsKey("meta") ? fields["meta"] as Dictionary<string, object> : null;
				if (meta == null || !meta.ContainsKey(PlayerIdKey))
				{
					gtLogger.LogWarning("save", "Skipping a save info without its meta.");
					continue;
				}

				gtSaveGameInfo info = new gtSaveGameInfo();
				info.meta = meta;
				info.charSummary = new Friend();
				info.charSummary.LoadDataFromDictionary(fields.ContainsKey("summary") ? fields["summary"] as Dictionary<string, object> : null);
				info.levelString = info.charSummary.Level.ToString();
				info.hardCurrencyString = info.charSummary.HardCurrency.ToString();
				info.softCurrencyString = info.charSummary.SoftCurrency.ToString();
				infos.Add(info);
			}
			return infos.ToArray();
		}

		/// <summary>
		/// Makes a downloaded save ({"meta", "save"}) this device's save. Saving stays off until the
		/// restart, so the game being replaced does not write over it.
		/// </summary>
		bool TakeServerSave(gtResponse response)
		{
			Dictionary<string, object> answer = response.StatusCode == 200 ? Json.Deserialize(response.ResponseString) as Dictionary<string, object> : null;
			Dictionary<string, object> meta = answer != null && answer.ContainsKey("meta") ? answer["meta"] as Dictionary<string, object> : null;
			Dictionary<string, object> save = answer != null && answer.ContainsKey("save") ? answer["save"] as Dictionary<string, object> : null;
			if (meta == null || save == null || isSaving)
			{
				gtLogger.LogError("save", "The server save could not be taken: {0}", response.GetStatusString());
				return false;
			}

			CancelSave(true);
			Dictionary<string, object> previous = saveData;
			saveData = save;
			if (!WriteSaveFile())
			{
				saveData = previous;
				return false;
			}
			ToggleSaving(false);

			gtPlayer player = gtGameManager.Instance.GetGtComponent<gtPlayer>();
			string newPlayerId = Convert.ToString(meta[PlayerIdKey]);
			if (player != null)
			{
				// This device's own game is given up: its copy on the server goes.
				if (!string.IsNullOrEmpty(player.PlayerId) && player.PlayerId != newPlayerId)
				{
					DeleteSaveDataFromServer(MakeSaveInfo(player.PlayerId, player.AuthCode, 0));
				}
				player.PlayerId = newPlayerId;
				player.AuthCode = Convert.ToString(meta[AuthCodeKey]);
			}
			PlayerPrefs.SetInt(SaveTimePlayerPrefs, Convert.ToInt32(meta[SaveTimeKey]));
			PlayerPrefs.Save();

			gtLogger.Log("save", "Took the server save of {0} with {1} buckets.", newPlayerId, saveData.Count);
			return true;
		}

		#endregion
	}
}
