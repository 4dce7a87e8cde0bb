/*
 * Connects the game's gifting logic to the messaging service. Init stores the engine and two
 * result callbacks, then registers one receive handler for two message types. SendGifts posts an
 * outgoing gift list and reports the send status through those callbacks, and Destroy removes the
 * handlers. Incoming messages are unpacked from their "msg_data" dictionary and split by type:
 * type 1 carries a currency grant that is mapped to a game currency name, and every other type is
 * handled as an item gift from a friend. Init must run before SendGifts or Destroy, since both use
 * the manager it fetches.
 */
using System;
using System.Collections.Generic;
using pellaNo.Web;
using UnityEngine;

public class GiftingNetworkLayer
{
	/// <summary>
	/// Set only by Init. OnSendMessage invokes exactly one of these two for each send response.
	/// </summary>
	private GiftSendSuccessfulCallback OnGiftSendSuccessful;
	private GiftSendFailedCallback OnGiftSendFailed;

    private MessagingManager messagingManager;
    private GiftingEngine giftingEngine;

    /// <summary>
    /// If no MessagingManager is found, no handlers are registered and nothing is received, though
    /// the engine and callbacks are still stored.
    /// </summary>
    public void Init(GiftingEngine giftingEngine, GiftSendSuccessfulCallback giftSendSuccessfulCallback, GiftSendFailedCallback giftSendFailedCallback)
    {
        this.messagingManager = GameManager.Instance.GetGtComponent<MessagingManager>();
        this.giftingEngine = giftingEngine;
        OnGiftSendSuccessful = giftSendSuccessfulCallback;
        OnGiftSendFailed = giftSendFailedCallback;

        if (this.messagingManager != null)
        {
            // Both types go to the same handler, which tells them apart by MsgType: 1 is currency,
            // anything else (here 10) is an item gift.
            this.messagingManager.RegisterHandler(1u, OnGiftReceived);
            this.messagingManager.RegisterHandler(10u, OnGiftReceived);
        }
    }

    /// <summary>
    /// The array is stored under "gifts", the same key OnGiftReceived reads for item gifts. The
    /// outcome comes back through OnSendMessage.
    /// </summary>
    public void SendGifts(string[] gifts, string friendId)
    {
        Dictionary<string, object> giftData = new Dictionary<string, object> ();
        giftData ["gifts"] = gifts;

		gtLogger.Log("Sending gifts to: " + friendId);

        messagingManager.Send(200u, friendId, giftData, null, OnSendMessage);
    }

	public delegate void GiftSendFailedCallback();

	public delegate void GiftSendSuccessfulCallback();

    /// <summary>
    /// Removes the two registrations made in Init, passing the same handler method so each one
    /// matches.
    /// </summary>
    public void Destroy()
    {
        messagingManager.DeregisterHandler(1u, OnGiftReceived);
        messagingManager.DeregisterHandler(10u, OnGiftReceived);
    }

    /// <summary>
    /// Only status 200 counts as success, so a code such as 404 or 500 fires the failure callback.
    /// The code is logged after either callback.
    /// </summary>
    private void OnSendMessage(gtResponse response)
    {
        if (response.StatusCode == 200)
        {
            OnGiftSendSuccessful();
        }
        else
        {
            OnGiftSendFailed();
        }

        gtLogger.Log("GiftingEngine", "Message send returned with code: {0}", response.StatusCode);
    }

    /// <summary>
    /// Handles a batch of messages. Any malformed entry is logged and skipped with continue, so the
    /// rest of the batch is still processed.
    /// </summary>
    private void OnGiftReceived(List<gtMessage> messages)
    {
        foreach (var message in messages)
        {
            var msgData = GetMsgData(message);
            if (msgData == null)
            {
                continue;
            }

            // Stays null for currency gifts; only the item-gift branch fills it.
            string friendId = null;

            //Am I a currency gift message?
            if (message.MsgType == 1u)
            {
                if (!msgData.ContainsKey("type"))
                {
                    gtLogger.LogError("GiftingEngine", "Gift received msg did not contain a type!");
                    continue;
                }

                string currencyType = null;

                //Map from message.MSG_TYPE (string) to curency type used by game logic
                string messageTypeString = msgData ["type"] as string;
                // The type may arrive as a non-string value, for example a boxed 2, which ToString
                // turns into "2", so both forms map the same way.
                if (messageTypeString == null)
                {
                    messageTypeString = msgData ["type"].ToString();
                }
                // "0" to "3" map to cash, gems, energy_max and promoEvent. Any other value leaves
                // currencyType null, and the message is skipped below.
                if (messageTypeString.Equals("0"))
                {
                    currencyType = "cash";
                }
                else if (messageTypeString.Equals("1"))
                {
                    currencyType = "gems";
                }
                else if (messageTypeString.Equals("2"))
                {
                    currencyType = "energy_max";
                }
                else if (messageTypeString.Equals("3"))
                {
                    currencyType = "promoEvent";
                }

                if (currencyType == null)
                {
                    gtLogger.LogError("GiftingEngine", "The gift message did not have a recognized currency type (msgType = {0}).", messageTypeString);
                    continue;
                }

                // "val" goes through ToString before parsing, so both a stored 50 and "50" yield
                // 50.
                int currencyAmount = int.Parse(msgData ["val"].ToString());

				// Every currency gift gets this same fixed title; only the body text comes from
				// "msg".
				string title = "Thank You!";

				string msgToSendUser = msgData ["msg"].ToString();
                giftingEngine.OnCurrencyGiftReceived(currencyType, currencyAmount, title, msgToSendUser);

                if (!String.IsNullOrEmpty(message.FromUuid))
                {
                    // Analytics run only for these three sender ids, after the engine has already
                    // received the gift. If any needed component is missing, only the analytics
                    // are skipped.
                    if (message.FromUuid == "fyber" || message.FromUuid == "adcolony" || message.FromUuid == "unity_ads")
                    {
                        AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>() as AnalyticsManager;
                        Player player = GameManager.Instance.GetGtComponent<Player> ();
                        VariableTable variables = GameManager.Instance.GetGtComponent<VariableTable> ();
                        if(analytics != null && player != null && variables != null)
                        {
                            if (currencyType == "cash")
                            {
                                analytics.LogCurrencySource(currencyAmount, Zenmetor.ZenmetorAnalytic.CurrencySourceType.SC_SOURCE, message.FromUuid, "Ad");
                                // Each counter is incremented and then read back, so the event
                                // carries the new total: a stored 3 becomes 4, and 4 is logged.
                                variables.SetValue("num_ads_for_cash", variables.GetValue("num_ads_for_cash") + 1);

                                var parameters = new Dictionary<string, object>();
                                analytics.AddPlayerData(parameters);
                                analytics.LogEvent("cash_v", "ECO", "ADS", null, player.Data.CurrentLevel, variables.GetValue("num_ads_for_cash"), parameters);
                            }
                            else if (currencyType == "gems")
                            {
                                analytics.LogCurrencySource(currencyAmount, Zenmetor.ZenmetorAnalytic.CurrencySourceType.HC_SOURCE, message.FromUuid, "Ad");
                                variables.SetValue("num_ads_for_gems", variables.GetValue("num_ads_for_gems") + 1);

                                var parameters = new Dictionary<string, object>();
                                analytics.AddPlayerData(parameters);
                                analytics.LogEvent("kgems_v", "ECO", "ADS", null, player.Data.CurrentLevel, variables.GetValue("num_ads_for_gems"), parameters);
                            }
                            else if (currencyType == "energy_max")
                            {
                                // energy_max updates its counter and logs an event but records no
                                // currency source, unlike cash and gems.
                                variables.SetValue("num_ads_for_energy", variables.GetValue("num_ads_for_energy") + 1);

                                var parameters = new Dictionary<string, object>();
                                analytics.AddPlayerData(parameters);
                                analytics.LogEvent("energy_v", "ECO", "ADS", null, player.Data.CurrentLevel, variables.GetValue("num_ads_for_energy"), parameters);
                            }

                            // This check is separate from the currency branches, so a gift of any
                            // currency type from this sender also increments num_times_earn_ow.
                            if (message.FromUuid == "fyber")
                            {
                                variables.SetValue("num_times_earn_ow", variables.GetValue("num_times_earn_ow") + 1);

                                var parameters = new Dictionary<string, object>();
                                analytics.AddPlayerData(parameters);
                                analytics.LogEvent("offerwall", "ECO", "ADS", null, player.Data.CurrentLevel, variables.GetValue("num_times_earn_ow"), parameters);
                            }
                        }
                    }
                }
            }
            else
            {
                // Item gifts need a sender id to credit the gift to.
                friendId = GetFriendIdFromMsg(message);
                if (friendId == null)
                {
                    continue;
                }

                // The note is optional and defaults to an empty string when "msg" is absent.
                var messageToUser = string.Empty;
                if (msgData.ContainsKey("msg"))
                {
                    messageToUser = (string) msgData["msg"];
                }

                if (!msgData.ContainsKey("gifts"))
                {
                    gtLogger.LogError("GiftingEngine", "Gift received msg did not contain gifts!");
                    continue;
                }

                // Each entry is cast to string as the loop runs, then copied into a list so the
                // engine receives a string array.
                var itemStrings = (System.Collections.IEnumerable) msgData["gifts"];

                var itemStringList = new List<string>();
                foreach (string item in itemStrings)
                {
                    itemStringList.Add(item);
                }

                giftingEngine.OnItemGiftReceived(itemStringList.ToArray(), friendId, messageToUser);
            }

        }
    }

    /// <summary>
    /// Returns null after logging the whole MsgData as JSON when "msg_data" is absent. It also
    /// returns null, without logging, when the value is not a Dictionary&lt;string, object&gt;.
    /// </summary>
    private Dictionary<string, object> GetMsgData(gtMessage message)
    {
        if (message.MsgData == null || !message.MsgData.ContainsKey("msg_data"))
        {
            var jsonStr = MiniJSON.Json.Serialize(message.MsgData, false);
            gtLogger.LogError("GiftingEngine", "Message did not contain a msg_data!\n{0}", jsonStr);
            return null;
        }

        var msgData = message.MsgData["msg_data"] as Dictionary<string, object>;;
        return msgData;
    }

    /// <summary>
    /// The sender id serves as the friend id. A null or empty id is logged, but the value is
    /// returned unchanged either way.
    /// </summary>
    private string GetFriendIdFromMsg(gtMessage message)
    {
        var friendId = message.FromUuid;
        if (String.IsNullOrEmpty(friendId))
        {
            gtLogger.LogError("GiftingEngine", "Message did not contain a recipient friendId!");
        }
        return friendId;
    }

}
