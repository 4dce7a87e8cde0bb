using System;
using System.Collections.Generic;
using pellaNo.Objects;
using pellaNo.Web;

/// <summary>
/// Player-to-player messages through the game server: sends a message of a type to another
/// player, and on Check fetches the messages waiting for this player and hands each type's
/// messages to the handlers registered for that type (gifts, krew invites...).
/// </summary>
public class MessagingManager : gtComponent
{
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
		throw new NotImplementedException();
	}

	/// <summary>
	/// Fetches this player's waiting messages and hands them to the registered handlers.
	/// </summary>
	public void Check()
	{
		throw new NotImplementedException();
	}
}
