/*
 * Builds and runs a scrolling fame leaderboard. RefreshScreen rebuilds mfItemList from the
 * leaderboard entries plus each uncollected rank threshold, sorts it by rank and redraws the
 * scroller. The scroller then uses GetCount, GetItemHeight and GetItem to fill pooled contact or
 * collect rows. lastSelectedIndex and lastSelectedCircle are shared by GetItem and MFItemSelected,
 * and the selection decides which character placedCharacter shows. Start fetches the managers and
 * registers the item pools that RefreshScreen and GetItem rely on.
 */
using pellaNo.UI;
using pellaNo;
using pellaNo.Constants;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using pellaNo.Objects;

public class MostFollowedScreen : UICanvasScreen, gtScrollRectItemCreator
{
    private const string ContactItemIdentifier = "contact_item";
    private const string CollectItemIdentifier = "collect_item";

    /// <summary>
    /// Collect rows use these fixed heights, the larger one when a collect button is shown. Contact
    /// rows take their height from the prefab's RectTransform.
    /// </summary>
    private const float CollectItemNoButtonHeight = 83.05956f;
    private const float CollectItemWithButtonHeight = 145.0595f;

    /// <summary>
    /// The fields that matter depend on mfItemType. Contact rows use the npc fields, clubIndex and
    /// positionChange. Rank rows use the rewards and showCollectButton. rank is the sort key for
    /// both.
    /// </summary>
    public struct MFItemData
    {
        public int clubIndex;
        public int rank;
        public bool showCollectButton;
        public int energyReward;
        public int cashReward;
        public int gemsReward;
        public string npcName;
        public double npcFame;
        public string npcId;
        public FameLeaderboard.PositionChange positionChange;
        public MFItemType mfItemType;
    }

    public enum MFItemType
    {
        Contact = 0,
        Club = 1,
        Rank = 2
    }

    [SerializeField]
    private MFBaseUI mostFollowedItemPrefab = null;

    [SerializeField]
    private MFBaseUI mostFollowedCollectItemPrefab = null;

    [SerializeField]
    private PlacedCharacter placedCharacter;

    [SerializeField]
    private gtScrollRect scroller;

    [SerializeField]
    private Sprite rivalSticker;
    [SerializeField]
    private Sprite rivalSticker2x;
    [SerializeField]
    private Sprite friendSticker;
    [SerializeField]
    private Sprite friendSticker2x;

    /// <summary>
    /// Passed as the open event data. The rank and club types make the first scroll target the
    /// first rank or club row at or after the player's row, instead of the player's row.
    /// </summary>
    public const string OpenTypeNormal = "normal";
    public const string OpenTypeRank = "rank";
    public const string OpenTypeClub = "club";

    /// <summary>
    /// -1 means nothing is selected yet. In that case GetItem selects the player's row when it is
    /// drawn.
    /// </summary>
    private int lastSelectedIndex = -1;
    private string openType = string.Empty;

    private FameManager fameManager;
    private NPCManager npcManager;
    private Player player;

    private GameObject lastSelectedCircle;

    private List<MFItemData> mfItemList = new List<MFItemData>();

    /// <summary>
    /// The keys are the pool identifiers registered with the scroller, and GetItem requests pooled
    /// rows by the same strings.
    /// </summary>
    private Dictionary<string, GameObject> itemPrefabs = new Dictionary<string, GameObject>();

    protected override void Start()
    {
        fameManager = GameManager.Instance.GetGtComponent<FameManager>();
        npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
        player = GameManager.Instance.GetGtComponent<Player>();

        openType = OpenTypeNormal;

        itemPrefabs[ContactItemIdentifier] = mostFollowedItemPrefab.gameObject;
        itemPrefabs[CollectItemIdentifier] = mostFollowedCollectItemPrefab.gameObject;
        scroller.SetItemPools(itemPrefabs);

        BottomHUD.BottomHubButtonPressed buttonPressed = new BottomHUD.BottomHubButtonPressed(OnBackButton);
        // The bottom HUD OK button is wired to OnBackButton, which hides it again.
        BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, buttonPressed);

        placedCharacter.CacheCharacters = false;

        base.Start();
    }

    #region gtScrollRect
    public float GetItemHeight(int index)
    {
        float height = 0f;
        // index comes from the scroller and must be below GetCount.
        MFItemData data = mfItemList[index];
        if (data.mfItemType == MFItemType.Contact)
        {
            height = itemPrefabs[ContactItemIdentifier].GetComponent<RectTransform>().rect.height;
        }
        else 
        {
            if (data.showCollectButton)
            {
                height = CollectItemWithButtonHeight;
            }
            else
            {
                height = CollectItemNoButtonHeight;
            }
        }
        return height;
    }

    public int GetCount()
    {
        return mfItemList.Count;
    }

    /// <summary>
    /// Rows come from pools and may be reused, so each visible part of the row is set again here
    /// for the entry at index.
    /// </summary>
    public GameObject GetItem(gtScrollRect scrollRect, int index)
    {
        MFItemData data = mfItemList[index];
        List<Club> clubs = fameManager.Clubs;
        GameObject dataPrefab = null;

        switch(data.mfItemType)
        {
            case MFItemType.Contact:
                dataPrefab = scrollRect.GetPooledItem(ContactItemIdentifier);
                MFContactUI contactUI = dataPrefab.GetComponent<MFContactUI>();

                // The default frame is the sprite of the entry's club. Real friends and rival ids
                // replace it with a sticker, using the 2x sprite when gtScreen asks for 2x assets,
                // and also tint the backing.
                Sprite iconFrame = fameManager.GetClubSprite(clubs[data.clubIndex], false);
                NPC npc = npcManager.GetNPCByUniqueId(data.npcId);
                Color spriteColor = Color.white;
                // The friend check comes first, so an id that matches both cases gets friend
                // styling.
                if (npc != null && npc.isRealFriend)
                {
                    spriteColor = gtHelpers.Colour_FromHexString("fff6cbff");
                    iconFrame = gtScreen.Use2xAssets() ? friendSticker2x : friendSticker;
                }
                else if (data.npcId.Contains("rival"))
                {
                    spriteColor = gtHelpers.Colour_FromHexString("e1ffb1ff");
                    iconFrame = gtScreen.Use2xAssets() ? rivalSticker2x : rivalSticker;
                }

                // is this the player?
                string playerName;
                // The player's own row shows the name from the player's friend record rather than
                // the leaderboard's stored name.
                if (player.PlayerId == data.npcId)
                {
                    playerName = player.FriendRecord.Name;
                }
                else 
                {
                    playerName = data.npcName;
                }

                // Names over 15 characters are cut to 15 and given "...", e.g. a 20-character name
                // becomes 18 characters.
                if (playerName.Length > 15)
                {
                    playerName = playerName.Remove(15) + "...";
                }

                // rank is zero-based in the data and shown one-based, e.g. the top entry shows 1.
                contactUI.Base.Init(this, iconFrame, playerName, index, data.rank + 1);
                // The follower count is derived from the entry's fame by the fame manager.
                contactUI.Init(fameManager.GetFollowers(data.npcFame), data.npcId);
                contactUI.contactBacking.GetComponent<gtImage>().Colour = spriteColor;

                contactUI.SetPositionChange(data.positionChange);

                // While nothing is selected, the player's row claims the selection as it is drawn.
                // After that, only the remembered index shows its circle, and every other reused
                // row has its circle cleared so it doesn't keep a stale one.
                if ((lastSelectedIndex == -1 && data.npcId == player.PlayerId) || lastSelectedIndex == index)
                {
                    lastSelectedCircle = contactUI.SetSelected(true);
                    lastSelectedIndex = index;
                }
                else if (lastSelectedIndex != index)
                {
                    contactUI.SetSelected(false);
                }
                break;
            case MFItemType.Club:
                // Club and rank rows share the collect prefab. DisableOtherComponentObjects hides
                // the other threshold components on it before Init, so only the fetched one shows
                // its button and background.
                dataPrefab = scrollRect.GetPooledItem(CollectItemIdentifier);
                MFClubUI clubUI = dataPrefab.GetComponent<MFClubUI>();

                Sprite clubSprite = fameManager.GetClubSprite(clubs[data.clubIndex], false);

                clubUI.Base.Init(this, clubSprite, "Pass to Collect", index, 0);
                clubUI.DisableOtherComponentObjects();
                clubUI.Init(data.clubIndex, data.showCollectButton, data.energyReward, data.cashReward, data.gemsReward);
                break;
            case MFItemType.Rank:
                dataPrefab = scrollRect.GetPooledItem(CollectItemIdentifier);
                MFRankUI rankUI = dataPrefab.GetComponent<MFRankUI>();

                // Rank rows pass no icon and show rankToPass plus one.
                rankUI.Base.Init(this, null, "Pass to Collect", index, data.rank + 1);
                rankUI.DisableOtherComponentObjects();
                rankUI.Init(data.rank, data.showCollectButton, data.energyReward, data.cashReward, data.gemsReward);
                break;
        }
        return dataPrefab;
    }

    public void ClubCollected(int clubIndex)
    {
        // Only rebuilds and redraws the list.
        RefreshScreen();
    }

    public void RankCollected(int rank)
    {
        // The leaderboard is updated before RefreshScreen reads its collected ranks.
        fameManager.FameLeaderboard.RankCollected(rank);

        RefreshScreen();
    }

    public void MFItemSelected(int listIndex, string friendId, GameObject selectCircle)
    {
        // Returning early keeps the character view from being placed again when the same row is
        // pressed twice.
        if (lastSelectedIndex == listIndex)
        {
            // they selected the item that's already active
            return;
        }

        // Hides the previously selected row's circle. This is null before the first selection.
        if (lastSelectedCircle != null)
        {
            lastSelectedCircle.SetActive(false);
        }

        lastSelectedIndex = listIndex;
        lastSelectedCircle = selectCircle;

        // The player's id places the player's character. Any other id is looked up as an NPC.
        if (friendId != player.PlayerId)
        {
            placedCharacter.PlaceNPCCharacter(npcManager.GetNPCByUniqueId(friendId));
        }
        else
        {
            placedCharacter.PlacePlayerCharacter(true);
        }
    }
    #endregion


#region Getters and overrides
    public override string ScreenName { get { return "MostFollowed"; } }

    protected override void HandleUIOpenEvent(object data)
    {
        // The data is cast to string, so a non-string throws. Null leaves openType null, which is
        // neither the rank nor the club type.
        openType = (string)data;
    }

    protected override void OnOpenAnimFinished(TweenerAnimationCurve tweener)
    {
        // show the player's current character just by default
        placedCharacter.PlacePlayerCharacter(true);

        // The list is rebuilt each time the open animation finishes, before the scroll target is
        // worked out.
        RefreshScreen();

        // yPos adds the full height of each row before the target and half of the target row. For
        // example, in normal mode with the player at index 2 and 100-high contact rows, yPos is
        // 100 + 100 + 50 = 250. If no target is found, yPos is the total height.
        float yPos = 0f;
        bool foundItem = false;
        for (int i = 0; i < mfItemList.Count; ++i)
        {
            if (mfItemList[i].npcId == player.PlayerId)
            {
                // In rank and club mode, the player's row only sets foundItem and is counted at
                // full height. The search then goes on to the first later row of the wanted type.
                if (openType != OpenTypeRank && openType != OpenTypeClub)
                {
                    yPos += GetItemHeight(i) * 0.5f;
                    break;
                }
                else
                {
                    foundItem = true;
                }
            }

            if (openType == OpenTypeRank && foundItem)
            {
                if (mfItemList[i].mfItemType == MFItemType.Rank)
                {
                    yPos += GetItemHeight(i) * 0.5f;
                    break;
                }
            }

            if (openType == OpenTypeClub && foundItem)
            {
                if (mfItemList[i].mfItemType == MFItemType.Club)
                {
                    yPos += GetItemHeight(i) * 0.5f;
                    break;
                }
            }

            yPos += GetItemHeight(i);
        }

        scroller.content.localPosition = new Vector3(scroller.content.localPosition.x, yPos);
    }

    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        // Only an opening screen named "IAP" sets the flag passed to Shutdown.
        bool alwaysTransition = !string.IsNullOrEmpty(openingScreen) && openingScreen == "IAP";
        Shutdown(alwaysTransition);
    }
    public override void AndroidClose()
    {
        OnBackButton();
    }

    protected override void Shutdown()
    {
        // The icon cache is cleared, if present, before base shutdown.
        CustIconCache cache = GameManager.Instance.GetGtComponent<CustIconCache>();
        if (cache != null)
        {
            cache.ClearCache();
        }

        base.Shutdown();
    }

    public override void OnBackButton()
    {
        // Hides the OK button set up in Start before the base back handling runs.
        BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null);
        base.OnBackButton();
    }
#endregion

#region Helpers
    private void RefreshScreen()
    {
        // recreating this data structure
        mfItemList.Clear();
        FameLeaderboard fl = fameManager.FameLeaderboard;
        List<FameLeaderboard.LeaderboardItemData> leaderboard = fl.Leaderboard;
        List<int> rankCollected = fl.RankCollectedStatus;
        List<RankThreshold> rankThresholds = fameManager.RankThresholds;

        // Stays -1 if the player isn't on the leaderboard. Then every uncollected threshold shows
        // its button, because -1 <= any non-negative rankToPass.
        int playerRank = -1;

        var list = new List<MFItemData>(leaderboard.Count + rankCollected.Count);
        List<Club> clubs = fameManager.Clubs;
        for (int i = 0; i < leaderboard.Count; ++i)
        {
            FameLeaderboard.LeaderboardItemData entry = leaderboard[i];
            if (entry.npcId == player.PlayerId)
            {
                playerRank = i;
            }

            MFItemData mfData = new MFItemData()
            {
                rank = i,
                npcId = entry.npcId,
                npcName = entry.npcName,
                npcFame = entry.npcFame,
                clubIndex = clubs.IndexOf(fameManager.GetClub(entry.npcFame)),
                mfItemType = MFItemType.Contact,
                positionChange = entry.positionChange
            };

            list.Add(mfData);
        }

        for (int i = 0; i < rankThresholds.Count; ++i)
        {
            // Thresholds whose rankToPass is listed in RankCollectedStatus are skipped, so
            // collected rewards drop out of the list.
            if (!rankCollected.Contains(rankThresholds[i].rankToPass))
            {
                RankThreshold threshold = rankThresholds[i];

                MFItemData mfData = new MFItemData()
                {
                    npcName = null,
                    rank = threshold.rankToPass,
                    showCollectButton = playerRank <= threshold.rankToPass,
                    energyReward = threshold.energyReward,
                    cashReward = threshold.cashReward,
                    gemsReward = threshold.gemsReward,
                    mfItemType = MFItemType.Rank
                };

                list.Add(mfData);
            }
        }

        // Ties on rank are broken by clubIndex, highest first, and rank rows keep the default 0. A
        // contact at rank 5 with clubIndex 2 sorts before the rank-5 threshold. With equal
        // clubIndex, OrderBy is stable, so the contact, added first, still comes first.
        mfItemList.AddRange(list.OrderBy(item => item.rank).ThenByDescending(item => item.clubIndex));

        // Redraws the scroller after the list is rebuilt.
        scroller.RefreshContainer();
    }
#endregion
}
