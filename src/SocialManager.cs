using UnityEngine;
using System.Collections.Generic;
using Prime31;
using System;
using MiniJSON;

using pellaNo;
using pellaNo.Objects;
using pellaNo.Game;
using pellaNo.Web;
using pellaNo.Manager;
using pellaNo.Touch;
using pellaNo.Events;

/// <summary>
/// Middleman to communicate between game world and server for all FB related information
/// </summary>
public class SocialManager : gtComponent
{
  public delegate void OnShareComplete(bool didSucceed);
  public delegate void OnFriendFromServer(Friend friend);

  #region SaveData Integrity
  /// <summary>
  /// This is used to validate endpoint response integrity. Do not modify.
  /// </summary>
  private const string SaltCharSummary = "SALT_CHAR_SUMMARY_PLACEHOLDER";

  /// <summary>
  /// This is used to validate endpoint response integrity. Do not modify.
  /// </summary>
  private const string SaltFollowLabels = "SALT_FOLLOW_LABELS_PLACEHOLDER";

  /// <summary>
  /// This is used to validate endpoint response integrity. Do not modify.
  /// </summary>
  private const string SaltFollowSummaries = "SALT_FOLLOW_SUMMARIES_PLACEHOLDER";

  /// <summary>
  /// This is used to validate endpoint response integrity. Do not modify.
  /// </summary>
  private const string SaltAddLabel = "SALT_ADD_LABEL_PLACEHOLDER";

  /// <summary>
  /// This is used to validate endpoint response integrity. Do not modify.
  /// </summary>
  private const string SaltDropLabel = "SALT_DROP_LABEL_PLACEHOLDER";
  #endregion

  private const string GameCenterIdPrefixFormat = "gc_G:{0}";
  private const string FacebookIdPrefixFormat = "fb_{0}";

  #region SaveData
  /// <summary>
  /// These steps must be taken when pushing a new save data format version:
  /// 1) Increment the version number by one.
  /// 2) Modify LoadSaveData so that the game can load older save data formats into the new one.
  /// </summary>
  private const int currentSaveVersion = 1;

  /// <summary>
  /// Identifying string for this save bucket. This must be unique for each save bucket.
  /// Failure to be unique will result in the save failing and overwriting other bucket.
  /// It is highly recommended that this will be a user-readable string as well.
  /// </summary>
  private const string SaveDataId = "SocialManager";

  private const string FriendDataSaveKey = "FriendData";

  // Store your save fields here that need to be saved in between app sessions.
  private SaveFile saveData;
  #endregion
  public event OnShareComplete ShareCompleteEvent;
  public event System.Action<List<Friend>> OnFriendsListUpdated = delegate {};

  private List<Friend> friendsList = new List<Friend>();
  public List<Friend> Friends { get { return friendsList; } }

  private FacebookManager facebookManager = null;

  private string PlayerId
  {
    get
    {
      Player player = GameManager.Instance.GetGtComponent<Player>();
      return player == null ? null : player.PlayerId;
    }
  }

  private string attachingSocialAccount = string.Empty;

  #region Events
  public override void OnPostLoadInit()
  {
    base.OnPostLoadInit();

    if(Application.isPlaying) // Don't add if we're in editor and not running
    {
      SaveGameManager sgManager = GameManager.Instance.GetGtComponent<SaveGameManager>();

      // Attempt to load save data if we already have some.
      Dictionary<string,object> loadedData = sgManager.GetSaveData(SaveDataId) as Dictionary<string,object>;
      if(loadedData != null) LoadSaveData(loadedData);

      // Set up the save data with the newly loaded information (or defaults)
      SetupSaveData();

      // Listen for the save dialog being triggered so we can save our data to the manager on the menu screen.
      sgManager.OnGameSaveHighestTriggered += OnSaveTriggered;
    }

    facebookManager = GameManager.Instance.GetGtComponent<FacebookManager>();
    facebookManager.OnFacebookLogin += HandleFacebookLoggedIn;
    if (facebookManager.IsLoggedIn())
      HandleFacebookLoggedIn();

    #if UNITY_ANDROID || UNITY_IOS
      if (ASocial_Wrapper.Instance != null) {
        ASocial_Wrapper.Instance.OnMarketLoginSuccess += HandleGameCenterAuthenticated;
        ASocial_Wrapper.Instance.OnMarketLoginFailed += HandleGameCenterAuthenticateFailed;
        ASocial_Wrapper.Instance.OnMarketLogout += HandleGameCenterLoggedOut;
        
        if (ASocial_Wrapper.Instance.IsSignedIn())
          ASocial_Wrapper.Instance.HandleOnMarketLoginSuccess();
      }
    #endif

    GetFriends();
  }

	public void OnDestroy()
	{
		facebookManager.OnFacebookLogin -= HandleFacebookLoggedIn;
		
		base.OnDestroy();
	}

  public bool ServeContent(string[] args)
  {
    // Ensure we have at least one arg to share!
    if(args.Length > 0)
    {
      for(int i = 0; i < args.Length; ++i)
      {
        // Check our strings.
        if(string.IsNullOrEmpty(args[i]))
        {
          gtLogger.LogWarning("SharingManager", "One of the args to share was empty. Do not pass in empty elements.");
          return false;
        }
      }
    }
    else
    {
      return false;
    }

    return true;
  }

  public bool ServeContent(string imagePath, string caption, string shareURL)
  {
    if(CustomAndroidUtils.Instance != null && !string.IsNullOrEmpty(imagePath))
    {
      // Share the screendshot thingy and caption
      CustomAndroidUtils.Instance.ShowImageSharePopup(imagePath, caption);
    }
    else if(CustomAndroidUtils.Instance != null)
    {
      CustomAndroidUtils.Instance.ShowTextSharePopup(caption);
    }

    return true;
  }

  /// <summary>
  /// Get a player from the cache only.
  /// </summary>
  public Friend GetFriend(string friendId)
  {
    if(friendsList == null) return null;
    foreach(Friend f in friendsList)
    {
      if(f.Id == friendId) return f;
    }
    return null;
  }

  /// <summary>
  /// Will only be valid if the character is online at the time.
  /// </summary>
  public void GetFriendFromServer(string friendId, params OnFriendFromServer[] callbacks)
  {
    gtRequest gtr = gtRequest.GetRequestGameObject("SaveFriendRecordRequest");
    string endpoint = string.Format("/char_summary/{0}/{1}", friendId, "char_1");

    gtr.transform.SetParent(this.transform);
    gtr.Init(-1f, true, true); // Timeout in seconds (<= 0 goes for default), force over existing, dont destroy
    gtr.SetEndpoint(endpoint);
    gtr.BodyData = "{}";
    gtr.Method = gtRequest.RequestMethod.Get;

    gtr.CallOnComplete += delegate(gtResponse response)
    {
      OnGetFriendComplete(response, callbacks);
    };

    gtr.Send(SaltCharSummary);
  }

  public void HandleFacebookLoggedIn()
  {
    if (string.IsNullOrEmpty(PlayerId))
    {
      gtLogger.LogError("social", "Failed FB Login. Player ID not set.");
      return;
    }
    gtLogger.LogSuccess("social", "------Handle Facebook Logged In------");
    facebookManager.GetFriends(HandleFacebookGetFriends);
    facebookManager.GetMe(HandleFacebookGetMe);
  }

  public void HandleFacebookLoggedIn_NoSave()
  {
    if (string.IsNullOrEmpty(PlayerId))
    {
      gtLogger.LogError("social", "Failed FB Login. Player ID not set.");
      return;
    }
    gtLogger.LogSuccess("social", "------Handle Facebook Logged In------");
    facebookManager.GetFriends(HandleFacebookGetFriends);
    facebookManager.GetMe(HandleFacebookGetMe_NoSave);
  }

  private void HandleFacebookGetMe(string errorString, FacebookMeResult result)
  {
    if (result == null || string.IsNullOrEmpty(result.id))
    {
      string message = "HandleFacebookGetMe - the result or result.id was null/empty.";
      gtLogger.LogError(message);
      GameManager.Instance.GetGtComponent<gtCrittercism>().LogHandledException(new Exception(message));
      return;
    }

    if (string.IsNullOrEmpty(errorString))
    {
      AttachSocialAccount(string.Format(FacebookIdPrefixFormat, result.id), true);
    }
    else
    {
      gtLogger.LogError("social", "Error getting player data: "+errorString);
    }
  }

  private void HandleFacebookGetMe_NoSave(string errorString, FacebookMeResult result)
  {
    if (result == null || string.IsNullOrEmpty(result.id))
    {
      string message = "HandleFacebookGetMe - the result or result.id was null/empty.";
      gtLogger.LogError(message);
      GameManager.Instance.GetGtComponent<gtCrittercism>().LogHandledException(new Exception(message));
      return;
    }

    if (string.IsNullOrEmpty(errorString))
    {
      AttachSocialAccount(string.Format(FacebookIdPrefixFormat, result.id), false);
    }
    else
    {
      gtLogger.LogError("social", "Error getting player data: " + errorString);
    }
  }

  private void HandleFacebookGetFriends(string errorString, FacebookFriendsResult result)
  {
    if (!string.IsNullOrEmpty(errorString))
    {
      gtLogger.LogError("social", "Error getting Facebook friends: " + errorString);
      return;
    }

    List<FacebookFriend> fbFriendsList = result.data;
    int friendsCount = fbFriendsList.Count;
    List<string> friendIds = new List<string>(friendsCount);

    for (int i = 0; i < friendsCount; i++)
    {
      friendIds.Add(string.Format(FacebookIdPrefixFormat, fbFriendsList[i].id));
    }

    MakeFriends(friendIds);
  }

  public void HandleGameCenterAuthenticated()
  {
    if (string.IsNullOrEmpty(PlayerId))
    {
      gtLogger.LogError("social", "Failed GC Login. Player ID not set.");
      return;
    }
    gtLogger.LogSuccess("social", "--HandleGameCenterAuthenticated--");
    
    #if UNITY_ANDROID || UNITY_IOS
      if (ASocial_Wrapper.Instance != null)
      {
        AttachSocialAccount(ASocial_Wrapper.Instance.GetMarketPrefix() + ASocial_Wrapper.Instance.GetUserIdentifier(), true);                
      }
    #endif
  }

  public void HandleGameCenterAuthenticated_NoSave()
  {
    if (string.IsNullOrEmpty(PlayerId))
    {
      gtLogger.LogError("social", "Failed GC Login. Player ID not set.");
      return;
    }
    gtLogger.LogSuccess("social", "--HandleGameCenterAuthenticated--");

    #if UNITY_ANDROID || UNITY_IOS
      if (ASocial_Wrapper.Instance != null)
      {
        AttachSocialAccount(ASocial_Wrapper.Instance.GetMarketPrefix() + ASocial_Wrapper.Instance.GetUserIdentifier(), false);
      }
    #endif
  }

  private void HandleGameCenterAuthenticateFailed(string error)
  {
    gtLogger.LogWarning("playerFailedToAuthenticateEvent: " + error);
  }

  private void HandleGameCenterLoggedOut()
  {
    gtLogger.Log("social", "playerLoggedOutEvent");
  }

  private void ShareSuccessEvent(string data)
  {
    if(ShareCompleteEvent != null)
    {
      gtLogger.Log("debug", "Completed Share with {0}!", data);
      ShareCompleteEvent(true);
    }
  }

  private void ShareFailEvent()
  {
    if(ShareCompleteEvent != null)
    {
      gtLogger.Log("debug", "Failed Share VIA p31");
      ShareCompleteEvent(false);
    }
  }
  #endregion

  #region Saving
  private void SetupSaveData()
  {
    saveData = new SaveFile(new SaveMetaData(SaveDataId, currentSaveVersion));
    List<Dictionary<string, object>> friendData = new List<Dictionary<string, object>>();
    for(int i = 0; i < friendsList.Count; ++i)
    {
      friendData.Add(friendsList[i].GetDataAsDictionary());
    }

    saveData.AddToSave(FriendDataSaveKey, friendData);
  }

  private void LoadSaveData(Dictionary<string, object> loadedData)
  {
    // Check to see if there's any data at all
    if(loadedData.ContainsKey("META"))
    {
      // Get some meta data.
      SaveMetaData metaData = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);

      // Grab save data based on version number.
      if(metaData.Version == currentSaveVersion)
      {
        if(loadedData.ContainsKey(FriendDataSaveKey))
        {
          // Get the data from the save and convert it to the data type that our list is serialized as
          // when it is saved in JSON.
          List<object> friendDataList = loadedData[FriendDataSaveKey] as List<object>;
          if(friendDataList == null)
          {
            gtLogger.Log("social", "Couldn't parse friend data from the save data.");
            return;
          }

          for(int i = 0; i < friendDataList.Count; ++i)
          {
            // Make a new friend
            Friend friend = new Friend();
            Dictionary<string, object> dict = friendDataList[i] as Dictionary<string, object>;
            if(dict == null)
            {
              gtLogger.Log("social", "Couldn't parse friend data from the save data.");
              return; // We couldn't parse the save, so have nothing to do.
            }
            friend.LoadDataFromDictionary(dict);
            friendsList.Add(friend);
          }
        }
        else
        {
          gtLogger.Log("social", "Missing the friend data item from the save data.");
        }
      }
    }
  }

  protected bool OnSaveTriggered(string bucket)
  {
    if(saveData != null)
    {
      // Finalize before writing out, the number in data will have changed if the dirty bit is set but we need to register with the save manager using the old version of the save data.
      bool dirty = saveData.Dirty;
      if(saveData.DoFinalize())
      {
        GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, dirty);
        return true;
      }
    }
    gtLogger.LogWarning(SaveDataId, "Failed to finalize save data!");
    return false;
  }

  #endregion

  private void MakeFriends(List<string> friendsSocialIds)
  {
    if (friendsSocialIds == null || string.IsNullOrEmpty(PlayerId)) return;

    gtRequest gtr = gtRequest.GetRequestGameObject("MakeFriendsRequest");
    string endpoint = string.Format("/follow_labels/{0}", PlayerId);
    Dictionary<string, List<string>> bodyObject = new Dictionary<string, List<string>>()
    {
      { "labels", friendsSocialIds }
    };
    string bodyData = MiniJSON.Json.Serialize(bodyObject);

    gtr.Init(-1f, true, true); // Timeout in seconds (<= 0 goes for default), force over existing, dont destroy
    gtr.SetEndpoint(endpoint);
    gtr.BodyData = bodyData;
    gtr.Method = gtRequest.RequestMethod.Post;

    gtr.CallOnComplete += OnMakeFriendsComplete;

    gtr.Send(SaltFollowLabels);
  }

  private void OnMakeFriendsComplete(gtResponse response)
  {
    GetFriends();
  }

  public void GetFriends()
  {
    if (string.IsNullOrEmpty(PlayerId)) return;

    gtRequest gtr = gtRequest.GetRequestGameObject("GetFriendsRequest");
    string endpoint = string.Format("/follow_summaries/{0}", PlayerId);

    if (gtr != null)
    {
      gtr.Init(-1f, true, true); // Timeout in seconds (<= 0 goes for default), force over existing, dont destroy
      gtr.SetEndpoint(endpoint);
      gtr.Method = gtRequest.RequestMethod.Get;

      gtr.CallOnComplete += OnGetFriendsComplete;

      gtr.Send(SaltFollowSummaries);
    }
    else
    {
      gtLogger.LogError("debug", "SocialManager did not find a GetFriendsRequest object.");
    }
  }

  private void OnGetFriendsComplete(gtResponse response)
  {
    string responseString = response.ResponseString;
    Dictionary<string, object> responseObject = null;

    #region Parsing Validation
    try
    {
      responseObject = Json.Deserialize(responseString) as Dictionary<string, object>;
    }
    catch (Exception e)
    {
      GameManager.Instance.GetGtComponent<gtCrittercism>().LogHandledException(e);
      return;
    }

    if (responseObject == null)
    {
      gtLogger.LogError("social", "Failed to parse friends json: {0}", responseString);
      return;
    }

    if (!responseObject.ContainsKey("summaries"))
    {
      gtLogger.LogError("social", "Server's friends response contained no summaries section: {0}", responseString);
      return;
    }

    Dictionary<string, object> summaries = responseObject["summaries"] as Dictionary<string, object>;

    if (summaries == null)
    {
      gtLogger.LogError("social", "Failed to parse friends json's 'summaries' element: {0}", responseString);
      return;
    }
    #endregion

    NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
    List<Dictionary<string, object>> friendsJsonData = null;
    if (saveData != null)
    {
      friendsJsonData = saveData.GetFromSave(FriendDataSaveKey) as List<Dictionary<string, object>>;
    }
    else
    {
      gtLogger.LogError("social", "Trying to add friends before save data is loaded!");
    }

    #region Find Friends
    foreach (KeyValuePair<string, object> item in summaries)
    {
      Dictionary<string, object> friend = item.Value as Dictionary<string, object>;

      if (friend == null)
      {
        gtLogger.LogError("social", "Summary data not formatted properly!");
        continue;
      }

      Friend friendRecord = ProcessFriendRecord(item.Key, friend, responseString);

      if (friendRecord == null) continue;

      bool isFriendModifiedOrAdded = false;

      for (int i = 0; i < friendsList.Count; i++)
      {
        if (friendsList[i].Id == friendRecord.Id)
        {
          isFriendModifiedOrAdded = true;

          friendsList[i].Customizations = friendRecord.Customizations;
          friendsList[i].CustomizationColours = friendRecord.CustomizationColours;
          friendsList[i].Fame = friendRecord.Fame;
          friendsList[i].GroupID = friendRecord.GroupID;
          friendsList[i].GroupName = friendRecord.GroupName;
          friendsList[i].Relationship = friendRecord.Relationship;
          friendsList[i].LastHeadshotUpdateTime = friendRecord.LastHeadshotUpdateTime;

          if (friendsJsonData != null)
          {
            for (int j = 0; j < friendsJsonData.Count; j++)
            {
              if ((string)friendsJsonData[j]["Id"] == friendRecord.Id)
              {
                friendsJsonData[j] = friendRecord.GetDataAsDictionary();
                break;
              }
            }
          }
        }
      }

      if (!isFriendModifiedOrAdded)
      {
        friendsList.Add(friendRecord);
        if (friendsJsonData != null)
        {
          friendsJsonData.Add(friendRecord.GetDataAsDictionary());
        }
      }

      if (npcManager != null)
      {
        npcManager.AddOrUpdateSocialFriend(friendRecord);
        NPC friendNpc = npcManager.GetNPCByUniqueId(friendRecord.Id);
        npcManager.AddNPCtoContacts(friendNpc);
      }
      else
      {
        gtLogger.LogError("social", "Unable to update friend as NPC because NPCManager is null!");
      }
    }
    #endregion

    if (friendsJsonData != null)
    {
      saveData.UpdateInSave(FriendDataSaveKey, friendsJsonData);
    }

    if (npcManager != null)
    {
      npcManager.UpdateSocialFriends();
    }
    else
    {
      gtLogger.LogError("social", "Unable to update social friends because NPCManager is null!");
    }

    FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();

    if (fameManager != null)
    {
      fameManager.FameLeaderboard.RefreshLeaderboard();
    }
    else
    {
      gtLogger.LogError("social", "Unable to refresh leaderboard because FameManager is null!");
    }

    OnFriendsListUpdated(Friends);

    SocialNetwork socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();

    if (socialNetwork != null)
    {
      socialNetwork.RefreshGlobalFeed();
    }
    else
    {
      gtLogger.LogError("social", "Unable to refresh global feed because SocialNetwork is null!");
    }
  }

  private void OnGetFriendComplete(gtResponse response, params OnFriendFromServer[] callbacks)
  {
    if (response.StatusCode == 200)
    {
      gtLogger.LogSuccess("social", "Get char_summary succeeded");
      Dictionary<string, object> responseObject = null;
      try
      {
        responseObject = Json.Deserialize(response.ResponseString) as Dictionary<string, object>;
      }
      catch (Exception ex)
      {
        gtLogger.LogError("social", "Json.Deserialize failed with exception {0}", ex.Message);
      }

      // Validate DataObject
      if (responseObject == null || !responseObject.ContainsKey("content"))
      {
        gtLogger.LogError("social", "Get char_summary invalid JSON (NULL or no content):{0}", response.ResponseString);
        return;
      }
      
      // We should only receive results for a summary of 1 single character.
      Dictionary<string, object> content = responseObject["content"] as Dictionary<string, object>;
      if(content == null || !content.ContainsKey("accts"))
      {
        gtLogger.LogError("social", "Get char_summary invalid JSON (no accts):{0}", response.ResponseString);
        return;
      }

      Dictionary<string, object> accts = content["accts"] as Dictionary<string, object>;  

      foreach(KeyValuePair<string, object> item in accts)
      {
        Friend friendRecord = ProcessFriendRecord(item.Key,item.Value as Dictionary<string, object>, response.ResponseString);

        // Call all the callbacks requested
        for(int c = 0; c < callbacks.Length; ++c)
        {
          callbacks[c](friendRecord);
        }
        break;
      }
    }
    else
      gtLogger.Log("social", "Get char_summary failed {0} {1}", response.StatusCode, response.GetStatusString());
  }

  private Friend ProcessFriendRecord(string playerId, Dictionary<string,object> summaryObject, string jsonString)
  {
    if (summaryObject == null)
    {
      gtLogger.LogWarning("social", "Summary record is null: {0}", jsonString);
      return null;
    }

    if (summaryObject.ContainsKey("chars") == false)
    {
      gtLogger.LogWarning("social", "Summary record doesn't contain 'chars' field: {0}", jsonString);
      return null;
    }
    Dictionary<string, object> charList = summaryObject["chars"] as Dictionary<string, object>;
    if (charList == null)
    {
      gtLogger.LogWarning("social", "Couldn't parse 'chars' field: {0}", jsonString);
      return null;
    }

    if (charList.ContainsKey("char_1") == false)
    {
      gtLogger.LogWarning("social", "Character list doesn't have 'char_1' entry, wtf?");
      return null;
    }
    Dictionary<string, object> friend = charList["char_1"] as Dictionary<string, object>;
    if (friend == null)
    {
      gtLogger.LogWarning("social", "Could not parse '{0}' record: {1}", "char_1", jsonString);
      return null;
    }

    return this.BuildFriend(playerId, friend);
  }

  public Friend BuildFriend(string playerId, Dictionary<string, object> friendObject)
  {
    Friend friend = new Friend();

    friend.Id = playerId;
    friend.Name = GetJSONObject<string>(friendObject, "name");
    friend.Username = GetJSONObject<string>(friendObject, "username");
    // The krew the friend is in; none leaves them empty (the Group tab lists friends with a krew name).
    friend.GroupID = GetJSONObject<string>(friendObject, "group_id") ?? string.Empty;
    friend.GroupName = GetJSONObject<string>(friendObject, "group_name") ?? string.Empty;

    if (friendObject.ContainsKey("level"))
    {
      int level = 0;
      int.TryParse(friendObject["level"].ToString(), out level);
      friend.Level = level;
    }

    if (friendObject.ContainsKey("fame"))
    {
      double fame = 0;
      double.TryParse(friendObject["fame"].ToString(), out fame);
      friend.Fame = fame;
    }

    if (friendObject.ContainsKey("sex"))
    {
      int sex = 1;
      int.TryParse(friendObject["sex"].ToString(), out sex);
      friend.Sex = (Player.SexType)sex;
    }

    if (friendObject.ContainsKey("hard_currency"))
    {
      int hard_currency = 0;
      int.TryParse(friendObject["hard_currency"].ToString(), out hard_currency);
      friend.HardCurrency = hard_currency;
    }

    if (friendObject.ContainsKey("sort_currency"))
    {
      int sortCurrency = 0;
      int.TryParse(friendObject["sort_currency"].ToString(), out sortCurrency);
      friend.SoftCurrency = sortCurrency;
    }

    if (friendObject.ContainsKey("headshot_update_time"))
    {
      friend.LastHeadshotUpdateTime = Convert.ToUInt32(friendObject["headshot_update_time"]);
    }

    friend.Customizations = new Dictionary<string, string>();
    friend.CustomizationColours = new Dictionary<string, string>();

    if (friendObject.ContainsKey("avatar_customizations"))
    {
      Dictionary<string, object> customizationsDictionary = friendObject["avatar_customizations"] as Dictionary<string, object>;
      if (customizationsDictionary != null)
      {
        foreach (KeyValuePair<string, object> kvPair in friendObject["avatar_customizations"] as Dictionary<string, object>)
        {
          friend.Customizations.Add(kvPair.Key, Convert.ToString(kvPair.Value));
        }
      }
    }

    if (friendObject.ContainsKey("avatar_colours"))
    {
      Dictionary<string, object> coloursDictionary = friendObject["avatar_colours"] as Dictionary<string, object>;
      if (coloursDictionary != null)
      {
        foreach (KeyValuePair<string, object> kvPair in coloursDictionary)
        {
          friend.CustomizationColours.Add(kvPair.Key, Convert.ToString(kvPair.Value));
        }
      }
    }

    if (friendObject.ContainsKey("unlocked_items"))
    {
      System.Collections.IEnumerable unlockedItemsList = (System.Collections.IEnumerable)friendObject["unlocked_items"];
      List<string> friendUnlockedItems = new List<string>();

      foreach(string str in unlockedItemsList)
      {
        friendUnlockedItems.Add(str);
      }
      friend.UnlockedItems = friendUnlockedItems;
    }

    return friend;
  }

  private T GetJSONObject<T>(Dictionary<string, object> dict, string key)
  {
    if (!dict.ContainsKey(key))
      return default(T);
    return (T)dict[key];
  }

  public void AttachSocialAccount(string socialAccountId, bool checkForSave)
  {
    if(string.IsNullOrEmpty(PlayerId) || string.IsNullOrEmpty(socialAccountId))
    {
      gtLogger.LogError("social", "Attempting to attach social account with empty strings!");
      return;
    }

    SaveGameManager sgManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
    if (sgManager && checkForSave)
    {
      attachingSocialAccount = socialAccountId;

			sgManager.LoadSaveInfoFromServer(OnLoadComplete, socialAccountId);
    }
    else
    {
      SendAttachSocialAccountRequest(socialAccountId);
    }
  }

  private void OnLoadComplete(gtSaveGameInfo[] saveInfos)
  {
    if (saveInfos != null)
    {
			List<gtSaveGameInfo> saveFoundSaves = new List<gtSaveGameInfo>();

      foreach (gtSaveGameInfo info in saveInfos)
      {
        //Find the player id, auth code and save time of the save
        const string PLAYER_ID = "player_id";
        const string AUTH_CODE = "auth_code";
        const string SAVE_TIME = "save_time";
        string incomingPlayerId = (string)info.meta[PLAYER_ID];
        string incomingAuthCode = (string)info.meta[AUTH_CODE];
        int incomingSaveTime = Convert.ToInt32(info.meta[SAVE_TIME]);

        //If the stuff is different or the save time is more recent ask the player if they would rather use the save
        if (incomingPlayerId != PlayerPrefs.GetString(PLAYER_ID)
		    	|| incomingAuthCode != PlayerPrefs.GetString(AUTH_CODE)
				  || incomingSaveTime > PlayerPrefs.GetInt(SAVE_TIME))
        {
          saveFoundSaves.Add(info);
        }
      }
      // Setup the popup now and display it.
      if (saveFoundSaves.Count > 0)
      {
        PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        if (popupManager)
        {
          popupManager.PopupSaveGameFound(saveFoundSaves.ToArray(), true, OnUseCurrent: UsedCurrentSave);
        }
      }
      // The current save is the most recent one.
      else
      {
        SendAttachSocialAccountRequest(attachingSocialAccount);
      }
    }
    else
    {
      SendAttachSocialAccountRequest(attachingSocialAccount);
    }
  }

  private void UsedCurrentSave()
  {
    SendAttachSocialAccountRequest(attachingSocialAccount);
  }

  private void SendAttachSocialAccountRequest(string socialAccountId)
  {
    if (string.IsNullOrEmpty(socialAccountId) || string.IsNullOrEmpty(PlayerId)) return;

    gtRequest gtr = gtRequest.GetRequestGameObject("AttachSocialAccounts");
    string endpoint = string.Format("/labels_add/{0}", PlayerId);
    string body = MiniJSON.Json.Serialize(new Dictionary<string, List<string>>(){
        { "labels", new List<string>(){ socialAccountId } }
      });

    if (gtr != null)
    {
      gtr.Init(-1f, true, true); // Timeout in seconds (<= 0 goes for default), force over existing, dont destroy
      gtr.SetEndpoint(endpoint);
      gtr.BodyData = body;
      gtr.Method = gtRequest.RequestMethod.Post;

      gtr.CallOnComplete += OnAttachSocialAccountsComplete;

      gtr.Send(SaltAddLabel);
    }
    else
    {
      gtLogger.LogError("debug", "SocialManager did not find a AttachSocialAccounts object.");
    }
    attachingSocialAccount = string.Empty;
  }

  private void OnAttachSocialAccountsComplete(gtResponse response)
  {
    if (response.StatusCode == 200)
    {
      gtLogger.LogSuccess("social", "Successfully attached social account to player: " + PlayerId);
    }
    else
    {
      gtLogger.LogWarning("social", "Failed to create account label!\n{0}", response.GetStatusString());
    }
  }
}
