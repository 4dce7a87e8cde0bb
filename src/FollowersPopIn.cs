using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// For showing pop ins for the followers HUD.
/// Dismisses itself automatically.
/// </summary>
public class FollowersPopIn : MonoBehaviour , IPersistentUI
{
    public enum PopInType
    {
        RankThreshold,
        ClubThreshold,
        RankChange
    }

    public struct PopInData
    {
        public PopInType popInType;
        public int oldRank;
        public int newRank;
        public string additionalData;

        public PopInData(PopInType type, int oldRank, int newRank, string additionalData)
        {
            this.popInType = type;
            this.oldRank = oldRank;
            this.newRank = newRank;
            this.additionalData = additionalData;
        }

        /// <summary>
        /// Rebuilds a saved entry. Missing keys are logged and keep the defaults RankChange, 0, 0
        /// and null. An unknown type string throws in Enum.Parse.
        /// </summary>
        public PopInData (Dictionary<string, object> data)
            : this(PopInType.RankChange, 0, 0, null)
        {
            object val = null;
            if(data.TryGetValue(PopInTypeKey, out val))
            {
                this.popInType = (PopInType)Enum.Parse(typeof(PopInType), val as string);
            }
            else
            {
                gtLogger.LogError("followers_pop-in", "Data does not contain key {0}", PopInTypeKey);
            }

            if(data.TryGetValue(PopInOldRankKey, out val))
            {
                this.oldRank = Convert.ToInt32(val);
            }
            else
            {
                gtLogger.LogError("followers_pop-in", "Data does not contain key {0}", PopInOldRankKey);
            }

            if(data.TryGetValue(PopInNewRankKey, out val))
            {
                this.newRank = Convert.ToInt32(val);
            }
            else
            {
                gtLogger.LogError("followers_pop-in", "Data does not contain key {0}", PopInNewRankKey);
            }

            if(data.TryGetValue(PopInAddDataKey, out val))
            {
                this.additionalData = val as string;
            }
            else
            {
                gtLogger.LogError("followers_pop-in", "Data does not contain key {0}", PopInAddDataKey);
            }
        }

        public Dictionary<string, object> ToDict()
        {
            return new Dictionary<string, object>()
            {
                {PopInTypeKey, this.popInType.ToString()},
                {PopInOldRankKey, this.oldRank},
                {PopInNewRankKey, this.newRank},
                {PopInAddDataKey, this.additionalData}
            };
        }
    }

    /// <summary>
    /// Holds queued entries only; the entry on screen is stored apart from the queue.
    /// </summary>
    private const int MaxQueueSize = 2; // max amount of things to display at once
    private const float SecondsToDismissShort = 5.0f; // for type Rank, how long to stay until dismiss
    private const float SecondsToDismissLong = 60.0f; // for Club & Threshold types, how long to stay until dismiss
    private const float CooldownSeconds = 30.0f; // how long of a cooldown for Rank Change popins
    private const string RankThresholdTextFormat = "#{0} on the Most Followed list!"; // format for rank threshold
    private const string ClubReachedTextFormat = "Reached the {0}!"; // format for reaching a club boundary
    private const string PassedSingleCharTextFormat = "Passed {0}!"; // format for passing another char by one spot
    private const string PassedMultiCharTextFormat = "Passed {0} people!"; // format for passing multiple chars
    private const string PassedBySingleCharTextFormat = "{0} passed you!"; // format for passed you
    private const string PassedByMultiCharTextFormat = "{0} people passed you!"; // format for multiple passed you

    private const string PopInTypeKey = "popInType";
    private const string PopInOldRankKey = "oldRank";
    private const string PopInNewRankKey = "newRank";
    private const string PopInAddDataKey = "additionalData";

    private readonly List<PopInData> popInQueue = new List<PopInData>( MaxQueueSize ); // list of things that need to be popped in
    private PopInData currentlyShownData = new PopInData( PopInType.RankChange, 0, 0, null ); // popIn we are currently showing
    private float dismissTimeLeft = 0f; // how much time left to dismiss popIn
    private Coroutine cooldown; // running cooldown before the rank change popins unblock
    private bool isShowingPopIn = false; // are we currently showing something?

    [SerializeField]
    private Animator anim;
    [SerializeField]
    private Text popInText;
    [SerializeField]
    private GameObject[] rankMovementMarkers;

    void Start()
    {
        ShowNextPopIn();
    }

    void Update()
    {
        // countdown if we are active
        if(dismissTimeLeft > 0f)
        {
            dismissTimeLeft -= Time.deltaTime;
            if(dismissTimeLeft <= 0f)
            {
                Dismiss();
            }
        }
    }

    /// <summary>
    /// Returns true if there is a pop-in currently displayed.
    /// </summary>
    public bool IsShowingPopin
    {
        get
        {
            return this.isShowingPopIn;
        }
    }

    /// <summary>
    /// Returns the data for a pop-in that is currently showing (if any).
    /// </summary>
    public PopInData CurrentlyShownData
    {
        get
        {
            return this.currentlyShownData;
        }
    }

    /// <summary>
    /// Queues up a new pop-in for displaying.
    /// </summary>
    /// <param name="type">The type of pop-in to display.</param>
    /// <param name="oldRank">The old mf rank.</param>
    /// <param name="newRank">The new mf rank.</param>
    /// <param name="additionalData">Additional text for the club & rank change pop-ins</param>
    public void QueuePopIn(PopInType type, int oldRank, int newRank, string additionalData)
    {
        if(this.cooldown != null &&
            type == PopInType.RankChange)
        {
            // only add rank change things if there isn't a cooldown going on, don't spam the user with rank change things
            return;
        }

        AddPopIn(new PopInData(type, oldRank, newRank, additionalData));

        ShowNextPopIn();
    }

    /// <summary>
    /// Returns the state of the pop-in.
    /// </summary>
    /// <returns></returns>
    public object SaveState()
    {
        List<object> saveData = null;

        // Only threshold pop-ins are saved, whether shown or queued; rank changes are left out.
        // Returns null when nothing qualifies.
        if(this.isShowingPopIn &&
            this.currentlyShownData.popInType != PopInType.RankChange)
        {
            if(saveData == null)
            {
                saveData = new List<object>();
            }

            // we are currently showing something that is not a rank thing,
            saveData.Add(this.currentlyShownData.ToDict());
        }

        var nonRankItemsInQueue = this.popInQueue.FindAll((queuedData) => {
            return queuedData.popInType != PopInType.RankChange;
        });

        if(nonRankItemsInQueue.Count > 0)
        {
            if(saveData == null)
            {
                saveData = new List<object>(nonRankItemsInQueue.Count);
            }

            for(int i = 0; i < nonRankItemsInQueue.Count; ++i)
            {
                saveData.Add(nonRankItemsInQueue[i].ToDict());
            }
        }

        return saveData;
    }

    /// <summary>
    /// Loads the saved state of the pop-in.
    /// </summary>
    /// <param name="data"></param>
    public void LoadState(object data)
    {
        var previouslyShowntPops = data as List<object>;
        if(previouslyShowntPops == null) { return; }

        // Goes through AddPopIn, so queue size and ordering rules apply to loaded entries too. The
        // entry shown at save time is loaded back ahead of the rest.
        for(int i = 0; i < previouslyShowntPops.Count; ++i)
        {
            AddPopIn(new PopInData(previouslyShowntPops[i] as Dictionary<string, object>));
        }
    }

    /// <summary>
    /// Clears the queue of any unshown pop-ins.
    /// </summary>
    public void ClearQueue()
    {
        this.popInQueue.Clear();
    }

    /// <summary>
    /// Dismisses the pop-in, and waits for another one to show up in the queue.
    /// </summary>
    public void Dismiss()
    {
        if(this.isShowingPopIn)
        {
            this.anim.SetTrigger("SlideUp");
            this.dismissTimeLeft = 0f;
            this.isShowingPopIn = false;
        }
    }

    /// <summary>
    /// Called by animation event on HUDFollowersPopIn.SlideUp_Long
    /// </summary>
    public void OnSlideUpComplete()
    {
        ShowNextPopIn();
    }

    /// <summary>
    /// Called by animation event on HUDFollowersPopIn.SlideDown_Long
    /// </summary>
    public void OnSlideDownComplete()
    {
        // The dismiss countdown starts only when the slide-down animation ends. RankChange gets 5
        // s, the other types get 60 s.
        this.dismissTimeLeft = this.currentlyShownData.popInType == PopInType.RankChange ? SecondsToDismissShort : SecondsToDismissLong;
    }
    
    /// <summary>
    /// The unique key for this persistent ui.
    /// Used in save file.
    /// </summary>
    public string SaveKey
    {
        get
        {
            return "FollowersPopIn";
        }
    }

    /// <summary>
    /// Pops the next entry from the queue.
    /// </summary>
    private void ShowNextPopIn()
    {
        // Only one pop-in is on screen at a time; the next one starts from OnSlideUpComplete after
        // the slide-up.
        if(this.isShowingPopIn || this.popInQueue.Count == 0) { return; }

        this.currentlyShownData = this.popInQueue[0];
        this.popInQueue.RemoveAt(0);

        // pick the marker for the direction of rank movement
        int barCount = this.currentlyShownData.oldRank.CompareTo(this.currentlyShownData.newRank) + 1;

        if(this.currentlyShownData.popInType ==  PopInType.RankThreshold)
        {
            // Ranks are zero-based here, so newRank 0 reads as "#1".
            this.popInText.text = string.Format(RankThresholdTextFormat, this.currentlyShownData.newRank + 1);
        }
        else
        {
            int distMoved = this.currentlyShownData.oldRank - this.currentlyShownData.newRank;
            int absMoved = Mathf.Abs(distMoved);
            float direction = Mathf.Sign(distMoved);

            if(this.currentlyShownData.popInType == PopInType.ClubThreshold)
            {
                this.popInText.text = string.Format(ClubReachedTextFormat, this.currentlyShownData.additionalData);
            }
            else if(absMoved == 1)
            {
                // A positive move, meaning the old rank number is larger, means the player passed
                // someone. Zero counts as passed by, because Mathf.Sign(0) is 1.
                this.popInText.text = string.Format(direction > 0 ? PassedSingleCharTextFormat : PassedBySingleCharTextFormat,
                    this.currentlyShownData.additionalData);
            }
            else
            {
                this.popInText.text = string.Format(direction > 0 ? PassedMultiCharTextFormat : PassedByMultiCharTextFormat,
                    absMoved);
            }
        }

        AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
        if(audioManager != null)
        {
            audioManager.PlaySoundById("follower_milestone");
        }

        EnableRankMovementMarker(barCount);

        this.isShowingPopIn = true;
        this.anim.SetTrigger("SlideDown");
    }

    /// <summary>
    /// Adds a pop in to the queue, obeys rules about queue size and stuff
    /// </summary>
    /// <param name="data"></param>
    private void AddPopIn(PopInData data)
    {
        // Threshold entries go to the front. When the queue is full, the entry at index 1 is
        // dropped first.
        if(data.popInType != PopInType.RankChange)
        {
            // this is a ranking award thing, take precedence

            if(this.popInQueue.Count == MaxQueueSize)
            {
                // remove the second item
                this.popInQueue.RemoveAt(1);
            }

            int insertAt = 0;
            if(data.popInType == PopInType.ClubThreshold)
            {
                // find the last rank threshold (because we don't insert these ahead of them)
                insertAt = this.popInQueue.FindLastIndex((queuedData) => {
                    return queuedData.popInType == PopInType.RankThreshold;
                }) + 1; // add one so we are inserting after the last rank threshold

                // only prepend the club thing if there's still room
                if(insertAt >= MaxQueueSize)
                {
                    // there's no where to insert the club reach thing, just forget about it
                    return;
                }
            }

            this.popInQueue.Insert(insertAt, data);
        }
        else if(this.cooldown == null)
        {
            // this is a rank change thing
            // rank changes are added after rankings reaches
            // they are skipped if there's a cooldown timer
            this.popInQueue.Add(data);

            // Filling the queue with rank changes starts a 30 s block; QueuePopIn and AddPopIn
            // both drop rank changes while it runs.
            if(this.popInQueue.Count == MaxQueueSize)
            {
                this.cooldown = StartCoroutine(CooldownCoroutine());
            }
        }
    }

    /// <summary>
    /// Cools down the system so other pop ins don't happen for a while.
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator CooldownCoroutine()
    {
        yield return new WaitForSeconds(CooldownSeconds);
        this.cooldown = null;
    }

    /// <summary>
    /// Shows the desired rank movement marker, disables the others.
    /// </summary>
    /// <param name="index"></param>
    private void EnableRankMovementMarker(int index)
    {
        for(int i = 0; i < this.rankMovementMarkers.Length; ++i)
        {
            // Activates only the marker at this index; an index beyond the array activates none.
            this.rankMovementMarkers[i].SetActive(i == index);
        }
    }
}
