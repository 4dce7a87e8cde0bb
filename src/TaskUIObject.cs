/*
 * Shows a task's button in the scene and manages the option cards under it. ShowTask picks the
 * button icon from the current scene's project type. OpenTaskOptions rebuilds the cards from the
 * slot indices saved in task.SaveData.displayedOptions. In those slots -1 means empty and other
 * values index Definition.TaskOptions. It fills the gaps with random available options, hands the
 * cards to the shared OptionsHandler and registers as the TaskManager's open task. After a card's
 * progress tween, OnProgressAnimFinish commits the progress and rewrites the saved slots once the
 * task is no longer available. OnCloseTaskOptions undoes the camera lock, touch lock and
 * registration. The handler comes from Start, so it is only there once Start has run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using pellaNo;
using pellaNo.Objects;
using pellaNo.GameSystems;
using pellaNo.UI;
using pellaNo.Manager;

/// <summary>
/// Represents the task object on screen.
/// </summary>
public class TaskUIObject : gtTaskUIObject 
{
    #region Public Properties
    /// <summary>
    /// Set by AnimateProgress. Cleared when options open and after a finished tween while the task
    /// is still available, which is how the cards block overlapping clicks.
    /// </summary>
    public bool IsProgressing
    {
        get { return isProgressing; }
    }
    #endregion

    #region Public Variables
    public TaskOptionUIObject taskOptionPrefab;
	public gtImage ImageToRepalce;

    /// <summary>
    /// Set by ShowTask when the scene has a project. CreateTaskOptionFromData uses it as the
    /// fallback card icon.
    /// </summary>
    private ProjectManager.TypeIconDefinition myButtonType;
    
    private OptionsHandler optionsHandler;

    private bool isProgressing;

    /// <summary>
    /// Cards currently open, in display order. Their positions are written back into the saved slot
    /// array.
    /// </summary>
    private List<TaskOptionUIObject> displayedTaskOptions = new List<TaskOptionUIObject>();

    /// <summary>
    /// The gap between clickable options.
    /// </summary>
    public int optionGap = 5;

    [SerializeField]
    private Animator animator;

    /// <summary>
    /// How far off the bottom of the screen the options are.
    /// </summary>
    public int bottomScreenOffset = 125;

    /// <summary>
    /// How long it takes for each task option to animate in.
    /// </summary>
    public int optionsAnimateTime = 250;

    /// <summary>
    /// Makes Update set the animator's DateType only once. HideTask clears it so the check runs
    /// again after the next show.
    /// </summary>
    private bool dateStatSet = false;

    #endregion

    #region Public Methods
    /// <summary>
    /// Makes this object invisible.
    /// </summary>
    public override void HideTask()
    {
        this.gameObject.SetActive(false);

        dateStatSet = false;

        TaskManager tm = GameManager.Instance.GetGtComponent<TaskManager>();
        // Options are closed only if this task is the one open, so hiding another task leaves them
        // alone.
        if (tm && tm.CurrentlyOpenTask == this)
        {
            //close the task manually
            CloseTaskOptions();
        }
    }

    /// <summary>
    /// Makes this object visible.
    /// </summary>
    public override void ShowTask()
    {
        // Without task data the object stays hidden and a warning is logged.
        if (task)
        {
            ProjectManager projectMan = GameManager.Instance.GetGtComponent<ProjectManager>();
            ProjectManager.ProjectInstance projectInst = projectMan.GetProjectInstanceForScene(gtLocation.CurrentLocation.Data.UniqueId);
            if(projectInst != null)
            {
                myButtonType = projectMan.GetTypeIcon(projectInst.ProjectDefinition);

                if (myButtonType != null)
                {
                    // On 2x screens the 2x sprite fills both slots, so the image shows it at
                    // either resolution setting.
                    if (gtScreen.Use2xAssets())
                    {
                        ImageToRepalce.sprite = myButtonType.Sprite2x;
                        ImageToRepalce.sprite2x = myButtonType.Sprite2x;
                    }
                    else
                    {
                        ImageToRepalce.sprite = myButtonType.Sprite1x;
                    }

                    ImageToRepalce.SetNativeSize();
                }
            }

            this.gameObject.SetActive(true);
        }
        else
        {
           gtLogger.LogWarning("game", "Trying to show a task UI object without corresponding task data");
        }
    }

    /// <summary>
    /// Called when this task is selected.
    /// </summary>
    public void OpenTaskOptions()
    {
        if (task)
        {
          // Just in case the close animation is still playing
          if(task.IsTaskCompleted () == true)
          {
            // A completed task gets its options reset so it can be reopened.
            task.ResetTaskOptions(false);
          }

          VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
            
          TaskManager tm = (TaskManager)gtTaskManager.Instance;
          // Tapping the task that is already open takes the else branch and only hides its
          // options.
          if (tm.CurrentlyOpenTask != this)
          {
			// While the tutorial runs and task_lockcamera is 0, the camera pans to the task's
			// marker over 0.5 and locks. The options canvas also takes exclusive touch.
			// OnCloseTaskOptions undoes both.
			if(!GameManager.Instance.IsTutorialDone && varTable.GetValue("task_lockcamera") == 0) //prototype phase, ideally new ways of opening a task should be separated
			{
				SceneCamera camera = Camera.main.GetComponent<SceneCamera>();
                camera.PanCameraTo(camera.GetParallaxedMarkerPosition(this.task.GetComponent<gtMarker>(), gtLocation.CurrentLocation.mainScene, this.transform), 0.5f);
				camera.IsLocked = true;
				optionsHandler.GetComponent<gtCanvas>().exclusiveTouch = true; //these exclusive touches shouldnt even be needed but the gtEvent data isnt coming back correctly in OnCloseAllCallback
			}

            isProgressing = false;

            displayedTaskOptions.Clear();
            List<GameObject> displayedOptions = new List<GameObject>();

            // Restores saved cards slot by slot. Slots past the saved array's length or holding -1
            // are skipped.
            for (int i = 0; i < task.Definition.VisibleOptions; ++i)
            {
              if (i < task.SaveData.displayedOptions.Length)
              {
                if(task.SaveData.displayedOptions[i] != -1)
                {
					TaskOptionUIObject taskOption = CreateTaskOptionFromData(task.Definition.TaskOptions[task.SaveData.displayedOptions[i]]);
                    displayedTaskOptions.Add(taskOption);
					displayedOptions.Add(taskOption.gameObject);
                }
              }
            }

            // Counts how many slots are still empty. For example, 3 visible options with 1
            // restored gives 2 random picks. A null pick, when nothing is available, leaves the
            // slot empty.
            int count = task.Definition.VisibleOptions - displayedTaskOptions.Count;
            for(int i = count; i > 0; i--)
            {
              TaskOptionUIObject newOption = OpenRandomTaskOption();
              if(newOption != null)
              {
                displayedTaskOptions.Add(newOption);
                // Stores the option's definition index at the card's position in the list, so the
                // saved slots follow display order.
                task.SaveData.displayedOptions[displayedTaskOptions.Count-1] = task.Definition.TaskOptions.IndexOf(newOption.OptionData);
                displayedOptions.Add(newOption.gameObject);
              }
            }
            
            // OnCloseTaskOptions runs when the handler closes these cards.
            optionsHandler.OpenOptions(displayedOptions, OnCloseTaskOptions);

            if (animator != null)
                animator.SetBool("IsActive", true);

            //Hook for carreer missions in task
            GigTask gigtask = task as GigTask;
            if (gigtask != null)
                gigtask.OptionsOpened();

            // Registering as the open task lets a second tap, HideTask and OnCloseTaskOptions
            // recognise this object.
            tm.CurrentlyOpenTask = this;
            task.SaveTask();
          }
          else
          {
            // Only outside the tutorial, or when task_lockcamera is 1, does a second tap hide the
            // options.
            if(GameManager.Instance.IsTutorialDone || GameManager.Instance.GetGtComponent<VariableTable>().GetValue("task_lockcamera") == 1)
            {
              optionsHandler.HideCurrentOptions ();
            }
          }
        }
        else
        {
          gtLogger.LogError("game", "Trying to open a task UI without a task defined");
        }
    }

    public void CloseTaskOptions()
    {
        if (optionsHandler)
            optionsHandler.CloseOptions();
    }

    public void OnProgressAnimFinish(gtEvent e)
    {
        // The user data is the option data that AnimateProgress attached to the tween.
        gtTaskOption optionData = (gtTaskOption)e.UserData;
        if (optionData == null)
        {
          return;
        }
        
        task.Progressed(optionData);

        TaskOptionUIObject taskOption = GetTaskOptionByData(optionData);
        // If we have remove our current task do not refresh the UI
        if(task.IsAvailable() == false)
        {
          displayedTaskOptions.Remove(taskOption);
          // Clear the reference for the next queue of cards

          for(int i = 0; i < task.SaveData.displayedOptions.Length; ++i)
          {
            task.SaveData.displayedOptions[i] = -1;
          }

          for(int i = 0; i < displayedTaskOptions.Count; ++i)
          {
            TaskOptionUIObject option = displayedTaskOptions[i];
            if(taskOption != option)
            {
              task.SaveData.displayedOptions[i] = task.Definition.TaskOptions.IndexOf(option.OptionData);
            }
          }
        }
        else
        {
          if (taskOption != null)
          {
              // The task is still available, so the card shows the reduced remaining cost and
              // clicks are unblocked.
              taskOption.RefreshCostUI();
          }

          isProgressing = false;
        }

        AudioManager am = GameManager.Instance.GetGtComponent<AudioManager>();

        // The sound plays only when the task has just stopped being available.
        if(!task.IsAvailable() && am != null)
        {
            am.PlaySoundById("button_press_02");
        }
    }

    /// <summary>
    /// Matches by reference and returns null when the option has no open card.
    /// </summary>
    public TaskOptionUIObject GetTaskOptionByData(gtTaskOption optionData)
    {
        for (int i = 0; i < displayedTaskOptions.Count; ++i)
        {
            if (displayedTaskOptions[i].OptionData == optionData)
            {
	            return displayedTaskOptions[i];
            }
        }

        return null;
    }

    public void AnimateProgress(TaskOptionUIObject taskOption, gtTweenObject.TweenCallbackFunction callback)
    {
        if (taskOption != null &&
            taskOption.progressBar != null &&
            !gtTweener.HasTween(taskOption.progressBar))
        {
            isProgressing = true;

            float totalWitdh = taskOption.gameObject.GetComponent<RectTransform>().rect.width;
            float progress = Mathf.Clamp01((float)taskOption.OptionData.TotalClicks / (float)taskOption.OptionData.TotalClicksRequired);

            // Tweens the bar to the same width Init computes. For example, 3 of 4 clicks on a
            // 200-wide card gives 150. The option data goes along as user data for the callback.
            gtTweener.AddTween(taskOption.progressBar, 250, gtTweener.ProgressStyle.EaseInOut, false).TweenSizeDeltaX(totalWitdh * progress).WithCallback(callback, taskOption.OptionData);
        }
    }
    #endregion

    #region MonoBehavior
    protected override void Awake()
    {
        base.Awake();

        // Starts in the inactive state until options are opened.
        if (animator != null)
            animator.SetBool("IsActive", false);
    }

    protected void Start()
    {
        // Fetches the shared options canvas. OpenTaskOptions and CloseTaskOptions depend on it
        // being set here.
        optionsHandler = GameManager.Instance.GetGtComponent<UIManager>().GetUIObject("bottom_options_canvas").GetComponent<OptionsHandler>();
    }

    protected void Update()
    {
      if (!dateStatSet)
      {
        dateStatSet = true;

        ProjectManager projectMan = GameManager.Instance.GetGtComponent<ProjectManager>();
        ProjectManager.ProjectInstance projectInst = projectMan.GetProjectInstanceForScene(gtLocation.CurrentLocation.Data.UniqueId);

        // Only a project whose definition Type is exactly "date" turns DateType on. Otherwise it
        // is switched off.
        if (projectInst != null && projectInst.ProjectDefinition.Type == "date")
        {
          // Change to pink!
          animator.SetBool("DateType", true);
        }
        else
        {
          animator.SetBool("DateType", false);
        }
      }
    }

    #endregion

    #region private methods
    private void OnCloseTaskOptions(GameObject[] gameObjects)
    {
        if (animator != null && animator.gameObject.activeInHierarchy)
        {
            // The Hide trigger fires only from the pressed_idle state, and IsActive is cleared
            // either way.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("pressed_idle"))
            {
                animator.SetTrigger("Hide");
            }
            animator.SetBool("IsActive", false);
        }

        //make sure to unlock the camera even in midway
        SceneCamera camera = Camera.main.GetComponent<SceneCamera>();
        if (camera != null)
          camera.IsLocked = false;

        //change the option hanlder to be clickable everywhere else again
        if (optionsHandler != null && optionsHandler.GetComponent<gtCanvas>() != null)
        {
            optionsHandler.GetComponent<gtCanvas>().exclusiveTouch = false;
        }

        if (displayedTaskOptions != null)
        {
            displayedTaskOptions.Clear();
        }

        TaskManager tm = GameManager.Instance.GetGtComponent<TaskManager>();
        // Clears the registration only if this task is still the open one.
        if (tm != null && tm.CurrentlyOpenTask == this)
        {
            tm.CurrentlyOpenTask = null;
        }
    }

    private TaskOptionUIObject OpenRandomTaskOption()
    {
        List<gtTaskOption> availOptions = new List<gtTaskOption>();

        // get a list of available options so we can find a random option to use for this task option slot
        for (int i = 0; i < task.Definition.TaskOptions.Count; ++i)
        {
            gtTaskOption option = task.Definition.TaskOptions[i];

            // An option qualifies if it is not complete, passes its variable requirements and has
            // no open card. An option without a card maps to null and is not found in the list.
            if (!option.IsOptionComplete() &&
                option.PassVarReqs() &&
                !displayedTaskOptions.Contains(GetTaskOptionByData(option)))
            {
                availOptions.Add(option);
            }
        }
        if (availOptions.Count > 0)
        {
            // Each qualifying option has an equal chance. Null is returned when none qualify.
            int randOption = UnityEngine.Random.Range(0, availOptions.Count);
            TaskOptionUIObject newOptionUI = CreateTaskOptionFromData(availOptions[randOption]);

            return newOptionUI;
        }

        return null;
    }
    private TaskOptionUIObject CreateTaskOptionFromData(gtTaskOption optionData)
    {
        // Instantiated without a parent. The prefab's offsets are copied back so the card keeps
        // its stretch against the screen edges.
        TaskOptionUIObject taskOption = Instantiate(taskOptionPrefab).GetComponent<TaskOptionUIObject>();
        taskOption.transform.localScale = Vector3.one;

		//============================================================================
		//When Instantiated, these were altering the offsets
		//causing cards appear at a fixed distance from right edge, regardless of screen size.
		taskOption.GetComponent<RectTransform>().offsetMax = taskOptionPrefab.GetComponent<RectTransform>().offsetMax;
		taskOption.GetComponent<RectTransform>().offsetMin = taskOptionPrefab.GetComponent<RectTransform>().offsetMin;
		//============================================================================

        //Look for a mastery on this task and set the icon accordingly, otherwise fall back to the project type icon.
        Sprite loadedSprite = null;
        // A mastery's task icon is used when the mastery is known and its icon exists. Otherwise
        // the project type icon from ShowTask is used. The small sprite variants are chosen by
        // screen scale.
        if (!string.IsNullOrEmpty(optionData.Mastery))            
        {
            ProjectManager projectMan = GameManager.Instance.GetGtComponent<ProjectManager>();
            MasteryManager masteryMan = GameManager.Instance.GetGtComponent<MasteryManager>();
            // Get the owner entities tasks icons
            string taskIconName = string.Empty;

            if (masteryMan.Masteries.ContainsKey(optionData.Mastery))
            {
                taskIconName = masteryMan.Masteries[optionData.Mastery].taskIconName;
            }
            ProjectManager.TypeIconDefinition taskIcon = projectMan.GetTypeIcon(taskIconName);

            if (taskIcon != null)
            {
                if (gtScreen.Use2xAssets())
                {
                    loadedSprite = taskIcon.Sprite2xSmall;
                }
                else
                {
                    loadedSprite = taskIcon.Sprite1xSmall;
                }
            }
        }
        
        if (loadedSprite == null && myButtonType != null)
        {
			if(gtScreen.Use2xAssets())
            {
                loadedSprite = myButtonType.Sprite2xSmall;
            }
            else
            {
                loadedSprite = myButtonType.Sprite1xSmall;
            }
        }

        // The sprite may still be null here, in which case Init keeps the card's default icon.
        taskOption.Init(this, optionData, loadedSprite);

        return taskOption;
    }

    /// <summary>
    /// Walks up from obj through each parent to the root. Returns true as soon as one of them,
    /// including obj itself, carries a TaskOptionUIObject.
    /// </summary>
    private bool FindTextOptionInParents(Transform obj)
    {
        if (obj.gameObject.GetComponent<TaskOptionUIObject>())
        {
            return true;
        }
        else if (obj.parent)
        {
            return FindTextOptionInParents(obj.parent);
        }

        return false;
    }
    #endregion
}
