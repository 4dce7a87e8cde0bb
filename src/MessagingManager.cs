using System;
using System.Collections.Generic;
using pellaNo.Objects;
using pellaNo.Web;

/// <summary>
/// Player-to-player messages through the game server: sends a message of a type to another
/// player, and on Check fetches the messages waiting for this player and hands each type's
/// messages to the handlers registered for that type (gifts, krew invites...), then deletes the
/// handed messages from the server. The game manager checks every message_check_delay seconds.
/// </summary>
public class MessagingManager : gtComponent
{
	/// <summary>The player's message box: GET fetches its messages, POST (?id=sender&amp;type=) adds one.</summary>
	const string CheckEndpoint = "/msg/{0}";
	const string SendEndpoint = "/msg/{0}?id={1}&type={2}";
	/// <summary>POST {"ids": [...]}: takes handled messages out of the box.</summary>
	const string DeleteEndpoint = "/msg_delete/{0}";
	const string CheckSalt = "SALT_MESSAGE_CHECK_PLACEHOLDER";
	const string SendSalt = "SALT_MESSAGE_SEND_PLACEHOLDER";
	const string DeleteSalt = "SALT_MESSAGE_DELETE_PLACEHOLDER";

	/// <summary>True from a check's request until its handled messages are deleted.</summary>
	bool checking;
	/// <summary>A check was asked for while one was running: it runs when that one ends.</summary>
	bool checkAgain;

	readonly Dictionary<uint, List<Action<List<gtMessage>>>> handlers = new Dictionary<uint, List<Action<List<gtMessage>>>>();

	public void RegisterHandler(uint messageType, Action<List<gtMessage>> handler)
	{
		List<Action<List<gtMessage>>> typeHandlers;
		if (!handlers.TryGetValue(messageType, out typeHandlers))
		{
			typeHandlers = new List<Action<List<gtMessage>>>();
			handlers[messageType] = typeHandlers;
		}

		if (!typeHandlers.Contains(handler))
		{
			typeHandlers.Add(handler);
		}
	}

	public void DeregisterHandler(uint messageType, Action<List<gtMessage>> handler)
	{
		List<Action<List<gtMessage>>> typeHandlers;
		if (handlers.TryGetValue(messageType, out typeHandlers))
		{
			typeHandlers.Remove(handler);
		}
	}

	/// <summary>
	/// Sends a message of the given type with its data to the player recipientId.
	/// </summary>
	/// <param name="extraData">Every caller passes null.</param>
	public void Send(uint messageType, string recipientId, Dictionary<string, object> data, Dictionary<string, object> extraData, gtRequest.CompletionCallback callback)
	{
		Dictionary<string, object> payload = new Dictionary<string, object>();
		payload["msg_data"] = data;
		if (extraData != null)
		{
			foreach (KeyValuePair<string, object> extra in extraData)
			{
				payload[extra.Key] = extra.Value;
			}
		}

		gtRequest request = gtRequest.GetRequestGameObject("SendMessageRequest");
		request.Init();
		request.Method = gtRequest.RequestMethod.Post;
		request.BodyData = MiniJSON.Json.Serialize(payload);
		gtErrorCode err = request.SetEndpoint(string.Format(SendEndpoint, gtNetworkManager.EscapeURL(recipientId), gtNetworkManager.EscapeURL(PlayerId), messageType));
		if (err == gtErrorCode.Success)
		{
			request.CallOnComplete = delegate(gtResponse response)
			{
				gtLogger.Log("messaging", "Message of type {0} to {1}: {2}", messageType, recipientId, response.GetStatusString());
				if (callback != null)
				{
					callback(response);
				}
			};
			err = request.Send(SendSalt);
		}

		if (err != gtErrorCode.Success)
		{
			gtLogger.LogError("messaging", err, "Message of type {0} to {1} could not be sent", messageType, recipientId);
			Destroy(request.gameObject);
		}
	}

	/// <summary>
	/// Fetches this player's waiting messages and hands them to the registered handlers.
	/// </summary>
	public void Check()
	{
		string playerId = PlayerId;
		if (string.IsNullOrEmpty(playerId))
		{
			gtLogger.LogWarning("messaging", "No player id yet: there is no message box to check.");
			return;
		}

		if (checking)
		{
			checkAgain = true;
			return;
		}

		gtRequest request = gtRequest.GetRequestGameObject("CheckMessagesRequest");
		request.Init();
		request.Method = gtRequest.RequestMethod.Get;
		gtErrorCode err = request.SetEndpoint(string.Format(CheckEndpoint, gtNetworkManager.EscapeURL(playerId)));
		if (err == gtErrorCode.Success)
		{
			request.CallOnComplete = delegate(gtResponse response)
			{
				OnCheckComplete(response, playerId);
			};
			err = request.Send(CheckSalt);
		}

		if (err != gtErrorCode.Success)
		{
			gtLogger.LogError("messaging", err, "Messages could not be checked");
			Destroy(request.gameObject);
			return;
		}

		checking = true;
	}

	/// <summary>
	/// Hands the fetched messages to the handlers of their types, each type's messages in one
	/// list, and deletes the handed ones from the server. Messages of a type nobody handles stay
	/// there for a later check.
	/// </summary>
	void OnCheckComplete(gtResponse response, string playerId)
	{
		List<gtMessage> messages = ReadMessages(response);
		if (messages == null)
		{
			gtLogger.LogWarning("messaging", "Message check failed: {0}", response.GetStatusString());
			EndCheck();
			return;
		}

		List<uint> types = new List<uint>();
		Dictionary<uint, List<gtMessage>> byType = new Dictionary<uint, List<gtMessage>>();
		List<string> handled = new List<string>();
		foreach (gtMessage message in messages)
		{
			if (!handlers.ContainsKey(message.MsgType) || handlers[message.MsgType].Count == 0)
			{
				continue;
			}

			if (!byType.ContainsKey(message.MsgType))
			{
				types.Add(message.MsgType);
				byType[message.MsgType] = new List<gtMessage>();
			}
			byType[message.MsgType].Add(message);
			handled.Add(message.Id);
		}
		gtLogger.Log("messaging", "{0} messages waiting, {1} to handle.", messages.Count, handled.Count);

		// The handed messages are deleted before the handlers run, so that a handler that fails
		// does not get the same message again.
		if (handled.Count > 0)
		{
			Delete(playerId, handled);
		}
		else
		{
			EndCheck();
		}

		foreach (uint type in types)
		{
			foreach (Action<List<gtMessage>> handler in handlers[type].ToArray())
			{
				handler(byType[type]);
			}
		}
	}

	void Delete(string playerId, List<string> ids)
	{
		gtRequest request = gtRequest.GetRequestGameObject("DeleteMessagesRequest");
		request.Init();
		request.Method = gtRequest.RequestMethod.Post;
		request.BodyData = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "ids", ids } });
		gtErrorCode err = request.SetEndpoint(string.Format(DeleteEndpoint, gtNetworkManager.EscapeURL(playerId)));
		if (err == gtErrorCode.Success)
		{
			request.CallOnComplete = delegate(gtResponse response)
			{
				if (response.StatusCode != 200)
				{
					gtLogger.LogWarning("messaging", "Handled messages were not deleted: {0}", response.GetStatusString());
				}
				EndCheck();
			};
			err = request.Send(DeleteSalt);
		}

		if (err != gtErrorCode.Success)
		{
			gtLogger.LogError("messaging", err, "Handled messages could not be deleted");
			Destroy(request.gameObject);
			EndCheck();
		}
	}

	void EndCheck()
	{
		checking = false;
		if (checkAgain)
		{
			checkAgain = false;
			Check();
		}
	}

	/// <summary>
	/// The messages of a check's answer, {"messages": [{"id", "type", "from", "data"}]}, or null
	/// when the check failed.
	/// </summary>
	static List<gtMessage> ReadMessages(gtResponse response)
	{
		Dictionary<string, object> answer = response.StatusCode == 200 ? MiniJSON.Json.Deserialize(response.ResponseString) as Dictionary<string, object> : null;
		List<object> entries = answer != null && answer.ContainsKey("messages") ? answer["messages"] as List<object> : null;
		if (entries == null)
		{
			return null;
		}

		List<gtMessage> messages = new List<gtMessage>();
		foreach (object entry in entries)
		{
			Dictionary<string, object> fields = entry as Dictionary<string, object>;
			if (fields == null || !fields.ContainsKey("id") || !fields.ContainsKey("type"))
			{
				gtLogger.LogWarning("messaging", "Skipping a malformed message.");
				continue;
			}

			messages.Add(new gtMessage
			{
				Id = Convert.ToString(fields["id"]),
				MsgType = Convert.ToUInt32(fields["type"]),
				FromUuid = fields.ContainsKey("from") ? Convert.ToString(fields["from"]) : string.Empty,
				MsgData = fields.ContainsKey("data") ? fields["data"] as Dictionary<string, object> : null
			});
		}
		return messages;
	}

	/// <summary>This player's id: the box messages are fetched from, the sender of those sent.</summary>
	static string PlayerId
	{
		get
		{
			gtPlayer player = GameManager.Instance.GetGtComponent<gtPlayer>();
			return player != null ? player.PlayerId : string.Empty;
		}
	}
}
