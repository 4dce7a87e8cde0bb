/*
 * Runs the quest screen, which has two tabs. The quests tab fills a plain ScrollRect with pooled
 * QuestItemUI objects, one for each active quest. The achievements tab hands masteries to a
 * gtScrollRect, which calls GetCount, GetItemHeight and GetItem with indexes into defList.
 * RefreshAchievementsContainer must rebuild defList before it calls
 * masteryScroller.RefreshContainer, because those callbacks read that list. currentFilter gates
 * the callbacks, so on the quests tab they report no items. Start hooks QuestStarted to the
 * quest-start event so the list rebuilds when a quest begins, and OnDestroy unhooks it.
 */
using P31RestKit;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using pellaNo.Manager;
using pellaNo.UI;
using System;


//=========================================================================
// QuestScreenUI
//
// Handles the UI callbacks and updates for the Goals prefab.  The current
// goal the player has active is shown on the prefab below the tab bar.
// Clicking the achievement tab shows a list of all available achievements.
//=========================================================================

public class QuestScreenUI : UICanvasScreen, gtScrollRectItemCreator
{
	/// <summary>
	/// Picks which tab's content the scroll callbacks and refresh methods serve.
	/// </summary>
	private enum Filter
	{
		Quests		  = 0,
		Achievements  = 1
	};

  /// <summary>
  /// Pool key shared by Awake, which registers the achievement prefab under it, and GetItem, which
  /// fetches items by it; the two must match or GetItem gets null.
  /// </summary>
  private const string MasteryItemIdentifier = "mastery_item";

  [SerializeField] private GameObject AchievementButton = null;     // Reference to achievement button toggle
  [SerializeField] private GameObject QuestContainer = null;        // Reference to scroll view container
  [SerializeField] private QuestItemUI QuestItemPrefab = null;      // Reference to quest item gameobject
  [SerializeField] private AchievementItemUI AchievementPrefab = null; // Reference to achievement item gameobject
  [SerializeField] private gtUIText NoGoalsText = null;             // Reference to the 'No Goals in Progress' Text ui element
  [SerializeField] private GameObject masteryCallout = null;        // Reference to 'NEW' callout for quest button
  [SerializeField] private ScrollRect goalScroller = null;
  [SerializeField] private gtScrollRect masteryScroller = null;

  /// <summary>
  /// Created in Awake only when QuestItemPrefab is assigned; otherwise it stays null.
  /// </summary>
  private gtObjectPooler questItemObjectPool = null;
  /// <summary>
  /// Set in Start, or fetched on demand in Open and DeactivateCallouts if still null.
  /// </summary>
  private UIManager uiManager = null;

  private Filter currentFilter = Filter.Quests;

  /// <summary>
  /// Mastery rows in display order, rebuilt on every achievements refresh; while it is null,
  /// GetCount returns 0.
  /// </summary>
  private List<KeyValuePair<string, MasteryManager.MasteryDef>> defList = null;

  //=========================================================================
  // Handles the item management for the scroll view.  Returns item height.
  //=========================================================================
  ///*gtScrollRectItemCreator*/
  public float GetItemHeight(int index)
  {
    // Stays 0 when defList is null or the quests tab is active, so such rows get no height.
    float height = 0.0f;

    if (defList != null)
    {
      if (currentFilter == Filter.Achievements)
      {
        // Only the upper bound is checked; a negative index is not guarded here.
        if (index >= defList.Count)
        {
          gtLogger.LogError("debug", "QuestScreenUI.GetItemHeight - the index is outside the range of defList (count = {0}, index = {1}).", defList.Count, index);
          return 0.0f;
        }
  
        MasteryManager masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();
        if (masteryManager == null)
        {
          gtLogger.LogError("debug", "QuestScreenUI.GetItemHeight - MasteryManager is null.");
          return 0.0f;
        }
  
        // Stored levels are zero-based, so a stored 0 looks up level 1's description and reward.
        int level = masteryManager.GetMasteryLevel(defList[index].Key) + 1;    // since level 1 = 0
        MasteryManager.MasteryLevel levelDesc = masteryManager.GetMasteryLevelInfo(defList[index].Key, level);
        if (levelDesc == null)
        {
          gtLogger.LogError("debug", "QuestScreenUI.GetItemHeight - levelDesc is null (mastery = {0}, level = {1}).", defList[index].Key, level);
          return 0.0f;
        }
  
        // Uses the same shifted level as GetItem and RefreshAchievementsContainer, so a row's
        // height, content and sort group agree.
        bool maxLevel = masteryManager.MaxLevel(defList[index].Key, level);
  
        // Measures against the prefab rather than a pooled instance, so every row uses the
        // prefab's plate size and text settings.
        AchievementItemUI achievementUI = AchievementPrefab.GetComponent<AchievementItemUI>();
        if (achievementUI == null)
        {
          gtLogger.LogError("debug", "QuestScreenUI.GetItemHeight - The AchievementItemUI script was not found on the achievement_item prefab.");
          return 0.0f;
        }
  
        height = achievementUI.BasePlateSize.y;
  
        if (!string.IsNullOrEmpty(levelDesc.description))
        {
          // A width of the plate and a height of 0 let the text generator wrap to the plate width
          // and report the height it needs. Example: plate height 120 plus 40 of wrapped
          // description gives 160; at max level a reward container of 30 is removed, giving 130.
          TextGenerationSettings descTextGenSettings = achievementUI.AchievementDescription.GetGenerationSettings(new Vector2(achievementUI.BasePlateSize.x, 0.0f));
          float fDescriptionHeight =  achievementUI.AchievementDescription.cachedTextGenerator.GetPreferredHeight(levelDesc.description, descTextGenSettings);
          height += fDescriptionHeight;
        }
  
        // Rows at max level drop the reward area, so its height is taken off.
        if (maxLevel)
        {
          height -= achievementUI.RewardContainerHeight;
        }
      }
    }

    return height;
  }

  ///*gtScrollRectItemCreator*/
  public int GetCount()
  {
    // Non-zero only on the achievements tab after defList has been built.
    if (defList != null)
    {
      if (currentFilter == Filter.Achievements)
	    {
        return defList.Count;
	    }
    }

    return 0;
  }

  ///*gtScrollRectItemCreator*/
  public GameObject GetItem(gtScrollRect scrollRect, int index)
  {
    GameObject obj = null;       

    if (defList != null)
    {
      if (currentFilter == Filter.Achievements)
      {
        if (index >= defList.Count)
        {
          gtLogger.LogError("debug", "QuestScreenUI.GetItem - the index is outside the range of defList (count = {0}, index = {1}).", defList.Count, index);
          return null;
        }

        // Pulls from the pool that Awake registered under the same identifier.
        obj = scrollRect.GetPooledItem(MasteryItemIdentifier);
        if (obj == null)
        {
          gtLogger.LogError("debug", "QuestScreenUI.GetItem - obj is null. Failed to GetPooledItem for {0}.", MasteryItemIdentifier);
          return null;
        }
  
        MasteryManager masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();
        if (masteryManager == null)
        {
          gtLogger.LogError("debug", "QuestScreenUI.GetItem - MasteryManager is null.");
          return null;
        }
  
        AchievementItemUI achievementUI = obj.GetComponent<AchievementItemUI>();
        if (achievementUI == null)
        {
          gtLogger.LogError("debug", "QuestScreenUI.GetItem - The AchievementItemUI script was not found on the achievement_item prefab.");
          return null;
        }
  
        // Level, max-level test and description lookup match GetItemHeight, so the content fits
        // the height reported for this index.
        int level = masteryManager.GetMasteryLevel(defList[index].Key) + 1;            // since level 1 = 0
        int points = masteryManager.GetMasterPoints(defList[index].Key);
        bool maxLevel = masteryManager.MaxLevel(defList[index].Key, level);
        MasteryManager.MasteryLevel levelDesc = masteryManager.GetMasteryLevelInfo(defList[index].Key, level);
        if (levelDesc == null)
        {
          gtLogger.LogError("debug", "QuestScreenUI.GetItem - levelDesc is null (mastery = {0}, level = {1}).", defList[index].Key, level);
          return null;
        }
  
        Sprite masterySprite = masteryManager.GetMasterySprite(defList[index].Key, defList[index].Value);
        // The NEW label uses a callout keyed by the mastery id; DeactivateCallouts clears these
        // when the user leaves the tab.
        bool showNewLable = uiManager.IsCalloutVisible(defList[index].Key);
        achievementUI.SetAchievementItem(defList[index].Value, defList[index].Key, points, maxLevel, levelDesc, masterySprite, showNewLable);
      }
    }

    return obj;
  }

  //=========================================================================
  // Called after the object (and its script) have been properly
  // initialized by Unity.
  //=========================================================================

  protected override void Awake()
  {
	  base.Awake();
    
    if (QuestItemPrefab != null)
    {
      // Create our object pool for achievements
      questItemObjectPool = new gtObjectPooler(1, QuestItemPrefab.gameObject, true, true, false);
    }
    else
    {
      gtLogger.LogError("debug", "QuestScreenUI.Awake - QuestItemPrefab on the goals prefab is null. Please attach it in the inspector.");
    }

    if (AchievementPrefab != null)
    {
      // Maps the pool key to the achievement prefab so the gtScrollRect can build rows from it.
      Dictionary<string, GameObject> masteryItemPools = new Dictionary<string, GameObject>();
      masteryItemPools[MasteryItemIdentifier] = AchievementPrefab.gameObject;
 
      if (masteryScroller != null)
      {
        masteryScroller.SetItemPools(masteryItemPools);
      }
      else
      {
        gtLogger.LogError("debug", "QuestScreenUI.Awake - masteryScroller is null. Please attach it in the inspector.");
      }
    }
    else
    {
      gtLogger.LogError("debug", "AchievementPrefab on the goals prefab is null. Please attach it in the inspector.");
    }

    // Wires the bottom HUD OK button to OnBackButton, so OK closes the screen the same way Back
    // does.
    BottomHUD.BottomHubButtonPressed okButtonPressed = new BottomHUD.BottomHubButtonPressed(OnBackButton);
    BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, okButtonPressed);
  }

  //=========================================================================
  // Called just before any of the Update methods are called the first time.
  //=========================================================================

  protected override void Start()
  {
    base.Start();

    // Paired with the removal in OnDestroy, so the event stops calling into this screen once it is
    // destroyed.
    GameManager.Instance.GetGtComponent<QuestManager>().Data.OnQuestStart += QuestStarted;
    uiManager = GameManager.Instance.GetGtComponent<UIManager>();

    if (masteryCallout != null)
    {
      if (uiManager != null)
      {
        // Shows the tab-level NEW callout at start if the "mastery" callout is flagged visible.
        masteryCallout.SetActive(uiManager.IsCalloutVisible("mastery"));
      }
    }
    else
    {
      gtLogger.LogError("debug", "The masteryCallout on the goals prefab is null. Please attach it in the inspector.");
    }
  }

  void Update()
  {
    if (masteryCallout != null)
    {
      if (uiManager != null)
      {
        // Polled every frame so the callout follows visibility changes made elsewhere.
        masteryCallout.SetActive(uiManager.IsCalloutVisible("mastery"));
      }
    }
  }

  void OnDestroy()
  {
	  QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
    // Unsubscribes only when QuestManager and its Data are both present at teardown.
    if (questManager != null && questManager.Data != null)
    {
      questManager.Data.OnQuestStart -= QuestStarted;
    }
  }

  //=========================================================================
  // Called by the Unity Editor when the Goals Tab is selected.
  //=========================================================================

  public void OnGoalsButton()
  {
    // Runs while currentFilter still holds the previous tab, so per-mastery callouts are cleared
    // only when switching away from achievements.
    DeactivateCallouts();

    currentFilter = Filter.Quests;
    RefreshQuestContainer();
  }

  //=========================================================================
  // Called by the Unity Editor when the Achievements Tab is selected.
  //=========================================================================

  public void OnAchievementsButton()
  {
    currentFilter = Filter.Achievements;
    // Clears only the tab-level callout; per-mastery callouts stay so NEW labels still show in the
    // list.
    if (masteryCallout.activeSelf)
    {
      uiManager.EnableCalloutVisibility("mastery", false);
    }
    RefreshAchievementsContainer();
  }

  //=========================================================================
  //=========================================================================
  public override string ScreenName
  {
    get
    {
      // Name that other screens pass to OpenScreen, such as "Quest" from goal notifications.
      return "Quest";
    }
  }

  //=========================================================================
  //=========================================================================
  public override void Open(gtCanvas canvas, string overrideAnim = "")
  {
    base.Open(canvas, overrideAnim);

	  // A value of 0 hides the achievements tab; any other value leaves the button's active state
	  // unchanged.
	  if (GameManager.Instance.GetGtComponent<VariableTable>().GetValue("show_achievement_menu") == 0)
	  {
		  AchievementButton.SetActive(false);
	  }

    // make sure we open up to the correct tab
    if (overrideAnim == "open_mastery")
    {
      // Open can run before Start has set uiManager, and GetItem needs it for NEW labels.
      if (uiManager == null)
      {
        uiManager = GameManager.Instance.GetGtComponent<UIManager>();
      }

      currentFilter = Filter.Achievements;
      RefreshAchievementsContainer();
      // Turns on the achievements toggle so the tab visuals match the content shown.
      AchievementButton.GetComponent<pellaNo.UI.gtToggle>().isOn = true;
    }
    else
    {
      // Any other overrideAnim, including the empty default, opens on the quests tab.
      currentFilter = Filter.Quests;
      RefreshQuestContainer();
    }
  }

  //=========================================================================
  // Handles working the UI out when the screen closes.
  //=========================================================================

  protected override void HandleUICloseEvent(string openingScreen = "")
  {
    // True only when the screen being opened is "Contacts"; Shutdown receives it.
    bool isTransitioning = (!string.IsNullOrEmpty(openingScreen)) && (openingScreen == "Contacts");

    // Clears the OK button and its callback so the HUD no longer routes to this screen.
    BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null);

    Shutdown(isTransitioning);
  }

  //=========================================================================
  //=========================================================================
  public override void AndroidClose()
  {
    // The Android back action goes through the same close path as the OK button.
    OnBackButton();
  }

  //=========================================================================
  // Closes the screen if open.
  //=========================================================================

  public override void OnBackButton()
  {
    BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null);
    // Clears callouts before the base class closes the screen.
    DeactivateCallouts();
    base.OnBackButton();
  }

#region Private Functions

  //=========================================================================
  // We restart the quest screen and update the displayed text when new
  // quests are acquired.
  //=========================================================================

  void QuestStarted(ActiveQuest quest)
  {
    RefreshQuestContainer();
  }

  //=========================================================================
  // Item selection change callback.  When an item is selected it is highlighted
  // and the remaining items are dimmed.
  //=========================================================================

  void HandleQuestItemSelected(QuestItemUI item)
  {
    // GetComponentsInChildren skips inactive objects by default, so pooled items hidden by
    // ClearQuestContainer are left alone.
    QuestItemUI[] items = QuestContainer.GetComponentsInChildren<QuestItemUI>();

    for (int i = 0; i < items.Length; i++)
    {
      // Exactly the clicked item is selected; every other visible item is deselected.
      items[i].SetSelected(items[i] == item);
    }
  }

  //=========================================================================
  // Hides the quest item ui elements.
  //=========================================================================

  private void ClearQuestContainer()
  {
    // Hides children rather than destroying them so the pool can hand them out again.
    for (int i = 0; i < QuestContainer.transform.childCount; i++)
    {
      QuestContainer.transform.GetChild(i).gameObject.SetActive(false);
    }
  }

  //=========================================================================
  // Shows the quest tab specific ui element content.
  //=========================================================================

  private void RefreshQuestContainer()
  {
    if (goalScroller == null)
    {
      gtLogger.LogError("debug", "QuestScreenUI.RefreshQuestContainer - goalScroller is null. Please attach it in the inspector.");
      // Returns before anything is hidden or rebuilt if either scroller is missing.
      return;
    }
    goalScroller.gameObject.SetActive(true);

    if (masteryScroller == null)
    {
      gtLogger.LogError("debug", "QuestScreenUI.RefreshQuestContainer - masteryScroller is null. Please attach it in the inspector.");
      return;
    }
    masteryScroller.gameObject.SetActive(false);

    ClearQuestContainer();

    // Gather our quests to display
    QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
    // One row is spawned per active quest, in the order this list returns them.
    List<ActiveQuest> quests = questManager.Data.GetActiveQuests();

    for (int i = 0; i < quests.Count; i++)
    {
      // Get a box from the pool
      GameObject spawnedUIObj = questItemObjectPool.GetPooledObject();          // this grabs from object pool
      QuestItemUI spawnedContactUI = spawnedUIObj.GetComponent<QuestItemUI>();

      // Configure the contents with the quest info
      spawnedContactUI.SetQuestItem(quests[i]);
      spawnedContactUI.SetOnSelectCallback(HandleQuestItemSelected);

      // Turn on the gameobject and move forward
      spawnedUIObj.SetActive(true);
      // Reparents after activation; SetParent keeps world scale by default, so localScale is reset
      // to keep row size fixed.
      spawnedUIObj.transform.SetParent(QuestContainer.transform);
      spawnedUIObj.transform.localScale = Vector3.one;
    }

    // The "No Goals" text shows only when there are no active quests.
    if (quests.Count == 0)
    {
      NoGoalsText.gameObject.SetActive(true);
    }
    else
    {
      NoGoalsText.gameObject.SetActive(false);
    }
  }

  //=========================================================================
  // Shows the achievement tab specific ui element content.
  //=========================================================================

  private void RefreshAchievementsContainer()
  {
    if (goalScroller == null)
    {
      gtLogger.LogError("debug", "QuestScreenUI.RefreshAchievementsContainer - goalScroller is null. Please attach it in the inspector.");
      return;
    }
    goalScroller.gameObject.SetActive(false);

    if (masteryScroller == null)
    {
      gtLogger.LogError("debug", "QuestScreenUI.RefreshAchievementsContainer - masteryScroller is null. Please attach it in the inspector.");
      return;
    }
    masteryScroller.gameObject.SetActive(true);

    // The no-goals message never shows on the achievements tab.
    NoGoalsText.gameObject.SetActive(false);

    // Quest rows are hidden because achievements use the separate mastery scroller.
    ClearQuestContainer();

    // reset our mastery list
    defList = new List<KeyValuePair<string, MasteryManager.MasteryDef>>();

    MasteryManager masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();
    Dictionary<string, MasteryManager.MasteryDef> unsortedDefList = masteryManager.Masteries;

    List<KeyValuePair<string, MasteryManager.MasteryDef>> listCompleted = new List<KeyValuePair<string, MasteryManager.MasteryDef>>();
    List<KeyValuePair<string, MasteryManager.MasteryDef>> listStarted = new List<KeyValuePair<string, MasteryManager.MasteryDef>>();
    List<KeyValuePair<string, MasteryManager.MasteryDef>> listNew = new List<KeyValuePair<string, MasteryManager.MasteryDef>>();

    foreach (KeyValuePair<string, MasteryManager.MasteryDef> kvp in unsortedDefList)
    {
      int level = masteryManager.GetMasteryLevel(kvp.Key);
      // Same level+1 max-level test as GetItem, so completed masteries are the ones shown without
      // a reward area.
      bool maxLevel = masteryManager.MaxLevel(kvp.Key, (level + 1));
      // populate our completed list
      if (maxLevel)
      {
        listCompleted.Add(kvp);
        continue;
      }

      int points = masteryManager.GetMasterPoints(kvp.Key);
      // populate our new list
      if ((level == 0) && (points == 0))
      {
        listNew.Add(kvp);
        continue;
      }

      // populate started list
      // sort by levels and then points
      bool inserted = false;
      // Insertion sort, descending by level and then by points; the strict comparisons keep ties
      // in arrival order. Example: A(2,10) is appended; B(2,30) beats A on points and goes to
      // index 0; C(1,50) beats neither and is appended, giving B, A, C.
      for (int i = 0; i < listStarted.Count; ++i)
      {
        // Level and points are looked up again for each comparison rather than cached.
        int listLevel = masteryManager.GetMasteryLevel(listStarted[i].Key);
        int listPoints = masteryManager.GetMasterPoints(listStarted[i].Key);

        if ((level > listLevel) || ((level == listLevel) && (points > listPoints)))
        {
          listStarted.Insert(i, kvp);
          inserted = true;
          break;
        }
      }
      if (!inserted)
      {
        listStarted.Add(kvp);
      }
    }

    // add started masteries to the list
    foreach (KeyValuePair<string, MasteryManager.MasteryDef> kvp in listStarted)
    {
      // Final order is started, then new, then completed; order within new and completed follows
      // the dictionary's enumeration.
      defList.Add(kvp);
    }
    // add new masteries list
    foreach (KeyValuePair<string, MasteryManager.MasteryDef> kvp in listNew)
    {
      defList.Add(kvp);
    }
    // add completed masteries to the list
    foreach (KeyValuePair<string, MasteryManager.MasteryDef> kvp in listCompleted)
    {
      defList.Add(kvp);
    }

    // our items are ready to refresh today. so give the scroll view the go-ahead!
    masteryScroller.RefreshContainer(null, false);
  }

  //=========================================================================
  // Turn off all Callouts seen in the Mastery window
  //=========================================================================
  private void DeactivateCallouts()
  {
    if (uiManager == null)
    {
      uiManager = GameManager.Instance.GetGtComponent<UIManager>();
    }

    if (uiManager == null)
    {
      // Without a UIManager there are no callouts to clear.
      return;
    }

    // The tab-level mastery callout is always cleared, whatever the tab.
    uiManager.EnableCalloutVisibility("mastery", false);
    // Per-mastery callouts are cleared only when the achievements tab was the active one at call
    // time.
    if (currentFilter == Filter.Achievements)
    {
      MasteryManager masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();

      Dictionary<string, MasteryManager.MasteryDef> unsortedDefList = masteryManager.Masteries;
      var keys = unsortedDefList.Keys;
      foreach (string masteryId in keys)
      {
        // Clears only callouts currently visible, leaving the rest untouched.
        if (uiManager.IsCalloutVisible(masteryId))
        {
          uiManager.EnableCalloutVisibility(masteryId, false);
        }
      }
    }
  }

#endregion

}
