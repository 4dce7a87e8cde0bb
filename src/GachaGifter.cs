/*
 * Tracks when the daily gift was last given for each non-event giftbox, and unlocks a giftbox once
 * its DailyTimerLength in hours has passed. The constructor needs gachaManager.Data already
 * loaded; it seeds the times and subscribes to VariableTable. Init then restores saved times, and
 * UpdateGiftTime checks the timers. Giving a gift sets that box's time to uint.MaxValue, which
 * blocks further gifts until Init or the daily_giftbox_available switch resets it.
 */
using UnityEngine;
using System.Collections.Generic;

public class GachaGifter
{
    private const uint secondsInHour = 3600;

    /// <summary>
    /// Times are seconds since 1970; uint.MaxValue marks a box that is waiting for a reset.
    /// </summary>
    public Dictionary<string, uint> PreviousGiftTimes { get; private set; } // the time a giftboxId was last given

    public uint SecondsInHour { get { return secondsInHour; } }

    private GachaManager gachaManager;
    private VariableTable variableTable;

    public GachaGifter(GachaManager gachaManager)
    {
        PreviousGiftTimes = new Dictionary<string, uint>();
        this.gachaManager = gachaManager;

        variableTable = GameManager.Instance.GetGtComponent<VariableTable>();
        variableTable.OnValueSetEvent += HandleOnValueSetEvent;

        uint secondsSince1970 = pellaNo.gtTime.SecondsSince1970();

        // setup previous giftTimes
        foreach (GachaDataManager.Giftbox giftbox in gachaManager.Data.Giftboxes.Values)
        {
            if (!giftbox.IsEventBox)
            {
                uint initNextGiftTime = secondsSince1970;

                // don't init to a next gift time if the daily gift isn't available
                if (!IsDailyGiftboxAvailable())
                {
                    // uint.MaxValue keeps the due check in UpdateGiftTime false until the
                    // availability switch fires.
                    initNextGiftTime = uint.MaxValue;
                }

                PreviousGiftTimes.Add(giftbox.UniqueId, initNextGiftTime);
            }
        }
    }

    private void HandleOnValueSetEvent(string key, int value)
    {
        // Acts only when the key is set to 1 while the table does not already hold 1. It then
        // resets every tracked box to now, so each box gets its first gift after one full timer
        // length.
        if (key == "daily_giftbox_available" && value == 1 && variableTable.GetValue(key) != 1)
        {
            uint secondsSince1970 = pellaNo.gtTime.SecondsSince1970();

            // init previous gift times
            string[] keys = new string[PreviousGiftTimes.Keys.Count];
            PreviousGiftTimes.Keys.CopyTo(keys, 0);

            NotificationManager notifMan = GameManager.Instance.GetGtComponent<NotificationManager>();

            foreach (string id in keys)
            {
                PreviousGiftTimes[id] = secondsSince1970;
            }
        }
    }

    /// <summary>
    /// Copies saved times only for ids the constructor already tracks; saved ids for event boxes or
    /// unknown boxes are ignored.
    /// </summary>
    public void Init(Dictionary<string, uint> previousGiftTimes)
    {
        string[] keys = new string[previousGiftTimes.Keys.Count];
        previousGiftTimes.Keys.CopyTo(keys, 0);

        foreach (string id in keys)
        {
            if (PreviousGiftTimes.ContainsKey(id))
            {
                PreviousGiftTimes[id] = previousGiftTimes[id];
            }
        }
    }

    /// <summary>
    /// Example: a DailyTimerLength of 24 gives 86400 seconds, so 3600 seconds after the last gift
    /// this returns 82800. The result goes negative once the timer has passed. Ids that are not
    /// tracked or not in the data return int.MaxValue.
    /// </summary>
    public int GetSecondsRemaining(string giftboxId)
    {
        if (PreviousGiftTimes != null && PreviousGiftTimes.ContainsKey(giftboxId) && gachaManager.Data.Giftboxes.ContainsKey(giftboxId))
        {
            uint secondsSince1970 = pellaNo.gtTime.SecondsSince1970();
            GachaDataManager.Giftbox giftbox = gachaManager.Data.Giftboxes[giftboxId];
            int totalTimerLengthSeconds = giftbox.DailyTimerLength * (int)secondsInHour;
            int timeElapsed = (int)secondsSince1970 - (int)PreviousGiftTimes[giftboxId];

            return totalTimerLengthSeconds - timeElapsed;
        }
        else
        {
            return int.MaxValue;
        }
    }

    // update giftbox times
    public void UpdateGiftTime()
    {
        if (!IsDailyGiftboxAvailable())
        {
            return;
        }

        uint secondsSince1970 = pellaNo.gtTime.SecondsSince1970();

        string[] keys = new string[PreviousGiftTimes.Keys.Count];
        PreviousGiftTimes.Keys.CopyTo(keys, 0);

        foreach (string giftboxId in keys)
        {
            if (string.IsNullOrEmpty(giftboxId))
            {
                continue;
            }

            if (!gachaManager.Data.Giftboxes.ContainsKey(giftboxId))
            {
                continue;
            }

            GachaDataManager.Giftbox giftbox = gachaManager.Data.Giftboxes[giftboxId];
            // A gift is due once now minus the timer length reaches the stored time. With a stored
            // time of 1000 and a 24-hour timer, that is from 87400 onward.
            if (secondsSince1970 - giftbox.DailyTimerLength * secondsInHour >= PreviousGiftTimes[giftboxId])
            {
                GiveDailyGift(giftboxId);
            }
        }
    }

    public void GiveDailyGift(string giftboxId)
    {
        if (gachaManager.GiftboxIsActive(giftboxId))
        {
            // The time is set to uint.MaxValue before unlocking, so later UpdateGiftTime calls
            // skip this box. Inactive giftboxes keep their time and are tried again on the next
            // call.
            PreviousGiftTimes[giftboxId] = uint.MaxValue;
            gachaManager.UnlockGiftbox(giftboxId, 1);
        }
    }

    private bool IsDailyGiftboxAvailable()
    {
        NetworkManager netMan = GameManager.Instance.GetGtComponent<NetworkManager>();
        Player player = GameManager.Instance.GetGtComponent<Player>();

        // Requires both variable flags at 1, a player who is not a full cheater, a NetworkManager
        // present and no gacha kill switch.
        if (variableTable != null
            && netMan != null
            && player != null
            && !player.IsFullCheater
            && variableTable.GetValue("daily_giftbox_available") == 1
            && variableTable.GetValue("giftbox_menu") == 1
            && !KillSwitchManager.IsKilled("gacha"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private void OnDestroy()
    {
        variableTable.OnValueSetEvent -= HandleOnValueSetEvent;
    }
}
