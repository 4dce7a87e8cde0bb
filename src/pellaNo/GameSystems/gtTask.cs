/*
 * Runs one clickable in-scene task: gtTask pairs a TaskDefinition with per-instance TaskSaveData
 * and a spawned UI object, and gtTaskOption holds one option's costs, rewards, cooldown and
 * variable requirements. Initialize builds the UI and then loads save data, copying saved clicks
 * and cooldowns into the definition's options by index. A click goes through Progress, which lets
 * the option spend costs and records the new count, and then Progressed, which finishes the option
 * once enough clicks have been made. Finishing grants rewards, stamps an absolute cooldown, may
 * start a child task chain through the task manager, and raises events that listeners use to save
 * and refresh. The save arrays are parallel to Definition.TaskOptions, so an option's list
 * position is its save slot.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.UI;
using pellaNo.Objects;
using pellaNo.Manager;
using System;
using pellaNo.Analytics;

namespace pellaNo.GameSystems
{
	public class gtTask : MonoBehaviour
	{
		/// <summary>
		/// Dictionary key under which GetSaveDataDictionary stores ParentId next to the other save
		/// fields.
		/// </summary>
		public const string ParentIdKey = "ParentId";

		protected TaskDefinition taskDefinition;
		public TaskDefinition Definition { get { return taskDefinition; } set { taskDefinition = value; } }

		public string ParentId { get; set; }

		/// <summary>
		/// Null until LoadDataFromSave or GetSaveDataDictionary builds it, and ClearSaveData sets
		/// it back to null; its totalClicks and cooldownLeft arrays are indexed by each option's
		/// position in Definition.TaskOptions.
		/// </summary>
		protected TaskSaveData saveData;
		public TaskSaveData SaveData { get { return saveData; } }

		/// <summary>
		/// Each event starts with an empty handler, so raising it with no subscribers does nothing
		/// instead of throwing.
		/// </summary>
		public event Action<gtTask> OnTaskComplete = delegate {};
		public event Action<gtTask> OnTaskDestroyed = delegate {};
		/// <summary>
		/// Raised through SaveTask after every click that succeeds, so subscribers can persist the
		/// updated save data.
		/// </summary>
		public event Action<gtTask> OnTaskProgressed = delegate{};
		public event Action<gtTask> OnTaskCooldownUpdate = delegate {};
		public event Action<gtTask> OnTaskAdded = delegate {};

		protected gtTaskUIObject taskUIObject;
		protected gtHuntPeck huntPeckObj;
		public gtHuntPeck HuntPeckObj { get{ return huntPeckObj; } set { huntPeckObj = value; } }

		protected gtMarker marker;

		/// <summary>
		/// Clears the UI object's back reference first so it no longer points at a task being
		/// destroyed, then notifies subscribers.
		/// </summary>
		public void OnDestroy ()
		{
			if(taskUIObject != null)
			{
				taskUIObject.Task = null;
			}
			if(OnTaskDestroyed != null)
			{
				OnTaskDestroyed(this);
			}
		}

		/// <summary>
		/// The UI object must exist before LoadDataFromSave runs, because an inactive save makes
		/// SetActive(false) hide that UI. A prefab without a gtCanvas gets a new world-space canvas
		/// on the "Hud" layer, parented under this task, to hold it. A prefab that has one is
		/// parented directly to the task.
		/// </summary>
		public void Initialize(gtTaskUIObject taskObjPrefab, Dictionary<string, object> loadingData = null)
		{
			marker = gameObject.GetComponent<gtMarker>();
			
			taskUIObject = Instantiate(taskObjPrefab) as gtTaskUIObject;
			gtCanvas cnva = taskUIObject.GetComponent<gtCanvas>();
			if(!cnva)
			{
				cnva = gtCanvas.CreateUICanvas("Canvas", RenderMode.WorldSpace, true);
				
				cnva.transform.SetParent(transform);
				cnva.transform.localPosition = Vector3.zero;
				
				cnva.canvas.sortingLayerName = "Hud";
				taskUIObject.transform.SetParent(cnva.transform);
			}
			else
			{
				taskUIObject.transform.SetParent(transform);
			}
			
			// A gtMarker on the same GameObject overrides whatever sorting the canvas got above.
			if(marker && cnva)
			{
				cnva.SortingLayerName = marker.sortingLayer;
				cnva.SortingOrder = marker.sortOrder;
			}
			
			taskUIObject.transform.localPosition = Vector3.zero;
			taskUIObject.Task = this;
			
			LoadDataFromSave(loadingData);
			// LoadDataFromSave leaves saveData non-null on every path, so isActive can be read
			// here.
			if(!saveData.isActive)
			{
				SetActive(false);
			}
		}
		//if loading data is not null then load from it, otherwise load from the save on the definition
		public void LoadDataFromSave(Dictionary<string,object> loadingData = null)
		{
			if(loadingData == null && saveData == null)
			{
				saveData = new TaskSaveData(Definition.TaskOptions.Count, Definition.VisibleOptions, string.Empty);
			}
			else if(loadingData != null)
			{
				saveData = new TaskSaveData(loadingData);
			}

			if(Definition.TaskOptions != null)
			{
				for(int i = 0; i < saveData.totalClicks.Length; i++)
				{
					//if the definition has this many options, pass the load to the definition
					if(i < Definition.TaskOptions.Count)
					{
						Definition.TaskOptions[i].TotalClicks = saveData.totalClicks[i];
					}
					else
					{
						gtLogger.LogWarning("tasks", "More task options saved than task options exist");
						break;
					}
				}
				
				for(int i = 0; i < saveData.cooldownLeft.Length; i++)
				{
					//if the definition has this many options, pass the load to the definition
					if(i < Definition.TaskOptions.Count)
					{
						Definition.TaskOptions[i].CooldownTimer = saveData.cooldownLeft[i];
					}
					else
					{
						gtLogger.LogWarning("tasks", "More task options saved than task options exist");
						break;
					}
				}
			}
		}

		public void ClearSaveData()
		{
			saveData = null;
		}
		
		/// <summary>
		/// Builds a fresh save if none exists, then adds the identifying fields. Dictionary.Add
		/// throws if GetDataAsDictionary already returned any of these keys.
		/// </summary>
		public virtual Dictionary<string,object> GetSaveDataDictionary ()
		{
			if(saveData == null)
			{
				saveData = new TaskSaveData(Definition.TaskOptions.Count, Definition.VisibleOptions, string.Empty);
			}
			
			Dictionary<string, object> saveDataDict = saveData.GetDataAsDictionary();
			
			saveDataDict.Add("task_id", taskDefinition.TaskId);
			saveDataDict.Add("category_id", taskDefinition.CategoryId);
			saveDataDict.Add("marker_name", taskDefinition.MarkerName);
			saveDataDict.Add(ParentIdKey,ParentId);
			
			return saveDataDict;
			
		}

		/// <summary>
		/// Called after a click to settle it: completes the option once its click count reaches the
		/// requirement, then reports whether every option is now complete.
		/// </summary>
		public virtual bool Progressed (gtTaskOption optionInfo) 
		{		
			if(optionInfo.IsOptionComplete())
			{
				CompleteTaskOption(optionInfo);
			}
			
			return IsTaskCompleted();
		}

		/// <summary>
		/// The option must belong to Definition.TaskOptions, because IndexOf gives its save slot
		/// and returns -1 otherwise. A refused click (already complete, or costs unaffordable)
		/// changes nothing and returns false.
		/// </summary>
		public virtual bool Progress (gtTaskOption optionInfo) 
		{
			if(optionInfo.Progress())
			{
				//update the save data
				if(saveData != null)
				{
					saveData.totalClicks[Definition.TaskOptions.IndexOf(optionInfo)] = optionInfo.TotalClicks;
					SaveTask();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Records the flag in the save data when one exists and shows or hides the UI, so the
		/// state survives a reload through the isActive check in Initialize.
		/// </summary>
		public virtual void SetActive(bool isActive)
		{
			if(saveData != null)
			{
				saveData.isActive = isActive;
			}
			
			if(taskUIObject != null)
			{
				if(isActive)
				{
					taskUIObject.ShowTask();
				}
				else
				{
					taskUIObject.HideTask();
				}
			}
		}

		public void SaveTask()
		{
			OnTaskProgressed(this);
		}

		/// <summary>
		/// Cooldowns are read from the parent's definition when the task manager returns one for
		/// this ParentId, so a child waits on its parent's timers. Variable requirements are still
		/// checked on this task's own options. The result is true only when every option is off
		/// cooldown and at least one option passes its requirements, so a task with no options is
		/// never available.
		/// </summary>
		public virtual bool IsAvailable()
		{
			bool hasVarReqMet = false;

			TaskDefinition actualDef = Definition;
			//if it has a parent, then get that second
			if(!string.IsNullOrEmpty(ParentId))
			{
				//get the original parent def
				gtTaskManager tm = gtGameManager.Instance.GetGtComponent<gtTaskManager>();
				TaskDefinition parentDef =  tm.GetTaskParentDef(this);
				if(parentDef != null)
				{
					actualDef = parentDef;
				}
			}

			for(int i = 0; i < actualDef.TaskOptions.Count; i++)
			{
				if(!actualDef.TaskOptions[i].IsFinishedCooldown())
				{
					return false;
				}
			}

			for(int i = 0; i < Definition.TaskOptions.Count; i++)
			{
				if(!hasVarReqMet && Definition.TaskOptions[i].PassVarReqs())
				{
					hasVarReqMet = true;
				}
			}

			return hasVarReqMet;

		}

		/// <summary>
		/// Without save data the task counts as active. IsDisabled and SetDisabled below instead
		/// require saveData to be present.
		/// </summary>
		public virtual bool IsActive()
		{
			if(saveData!=null)
			{
				return saveData.isActive;
			}
			return true;
		}
		public virtual bool IsDisabled()
		{
			return saveData.isDisabled;
		}

		public virtual void SetDisabled (bool disabled)
		{
			saveData.isDisabled = disabled;
		}
		
		public virtual bool CanCloseOption (gtTaskOption taskOption)
		{
			return taskOption.IsOptionComplete();
		}

		/// <summary>
		/// Returns true for a definition with no options.
		/// </summary>
		public virtual bool IsTaskCompleted()
		{
			for(int i = 0; i < Definition.TaskOptions.Count; i++)
			{
				if(!Definition.TaskOptions[i].IsOptionComplete())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// By default only completed options are reset, so partial progress on the others is kept.
		/// Requires saveData, since the matching saved click slot is zeroed too.
		/// </summary>
		public virtual void ResetTaskOptions(bool forceResetAll = false)
		{
			for(int i = 0; i < Definition.TaskOptions.Count; i++)
			{
				gtTaskOption option = Definition.TaskOptions[i];
				//only reset the options that are complete
				if(option.IsOptionComplete() || forceResetAll)
				{
					option.ResetOption();
					saveData.totalClicks[Definition.TaskOptions.IndexOf(option)] = 0;
				}
			}
			OnTaskCooldownUpdate(this);
		}

		/// <summary>
		/// Works in this order: option rewards, quest goal check, optional game event, hunt
		/// activation, saved cooldown, optional child chain, then events. The cooldown is stored as
		/// an absolute time: with a 3600 second cooldown at second 1,000,000, the slot becomes
		/// 1,003,600 and the option is off cooldown once the clock reaches it. The option's own
		/// CooldownTimer is stamped the same way inside its CompleteTaskOption.
		/// </summary>
		protected virtual void CompleteTaskOption (gtTaskOption optionInfo)
		{		
			optionInfo.CompleteTaskOption(transform.position, this);

			gtGameManager.Instance.GetGtComponent<gtQuestManager>().Data.GoalProgressCheck(gtHelpers.Hash("task"), gtHelpers.Hash(Definition.TaskId), 0, 0);

			if(optionInfo.Event != null)
			{
				GameManager.Instance.HandledGameEvent(optionInfo.Event.Name, optionInfo.Event.EventParams);
			}

			//investigate squares
			if(huntPeckObj != null)
			{
				huntPeckObj.ActivateHunt(null);
			}

			//reset the cooldown timer to countdown starting now, for recurring quest. 
			int cooldownInSeconds = optionInfo.Cooldown;
			if(saveData != null)
			{
				saveData.cooldownLeft[Definition.TaskOptions.IndexOf(optionInfo)] = (uint)(gtTime.SecondsSince1970() + cooldownInSeconds);
			}

			// Here saveData is used without a null check, so completing an option that has a
			// target requires save data. isActiveChild is cleared before the child is created and
			// set again only after OnTaskAdded has been raised.
			if(!string.IsNullOrEmpty(optionInfo.TaskTargetId))
			{
				gtTaskManager tm = GameManager.Instance.GetGtComponent<gtTaskManager>();
				//if this task option leads to an entire child chain, start the child chain
				saveData.isActiveChild = false;//this is just in case its still on for this task id for whatever reason

				//if we are not completing a parent, then reset the option
				if(!tm.IsTaskParent(this))
				{
					optionInfo.ResetOption();
					//save this reset
					for(int i = 0; i < Definition.TaskOptions.Count;i++)
					{
						saveData.totalClicks[i] = Definition.TaskOptions[i].TotalClicks;
					}
				}
				OnTaskCooldownUpdate(this);

				tm.InitializeChildTask(this, optionInfo.TaskTargetId);

				//if we are not completing a parent, then reset the option
				if(!tm.IsTaskParent(this))
				{
					optionInfo.ResetOption();
				}

				//broadcast new child is added
				OnTaskAdded(this);
				//turn on active child flag
				saveData.isActiveChild = true;
				//do NOT return becuase the the cooldown timer/updating list still needs to happen
			}

			// Raised on every completion, even when the child branch already raised it once.
			OnTaskCooldownUpdate(this);

			// Checked after any reset above. A non-parent task whose option was just reset for a
			// chain therefore does not report completion through this option.
			if(IsTaskCompleted())
			{
				OnTaskComplete(this);
			}
		}
	}

	//class that contains the information for one clickable option from a task.
	//this information can be saved into the saveData
	public class gtTaskOption
	{
		///<summary>
		///The id of the task to pull up when this task is completed. Used for task chains
		///</summary>
		public string TaskTargetId {get;set;}

		//text always necessary
		public const string TargetIdKey = "target_id";
		private string text = string.Empty;
		public const string TitleKey = "text";
		public string Text {get{return text;} set { text = value;}}

		public const string MinLevelKey = "min_level";
		public const string MaxLevelKey = "max_level";
		private int minLevel;
		private int maxLevel;
		public int MinLevel{get{return minLevel;} set {minLevel = value;}}
		public int MaxLevel{get{return maxLevel;} set {maxLevel = value;}}
		//following above
		public const string MinFameKey = "min_fame";
		public const string MaxFameKey = "max_fame";
		private double minFame;
		private double maxFame;
		public double MinFame {get{return minFame;} set {minFame = value;}}
		public double MaxFame {get{return maxFame;} set {maxFame = value;}}

		public const string TotalClicksKey = "total_clicks";
		private int totalClicksRequired;
		private int totalClicks;
		public int TotalClicksRequired {get{return totalClicksRequired;} set{totalClicksRequired = value;}}
		public int TotalClicks {get{return totalClicks;} set{totalClicks = value;}}
		
		public const string CostsKey = "costs";
		public const string PerClickCostsKey = "per_click_costs";
		public const string FirstTimeCostsKey = "first_time_costs";
		private List<TaskCurrency> perClickCosts = new List<TaskCurrency>();
		private List<TaskCurrency> firstTimeCosts = new List<TaskCurrency>();
		public List<TaskCurrency> PerClickCosts{get{return perClickCosts;} set {perClickCosts = value;}}
		public List<TaskCurrency> FirstTimeCosts{get{return firstTimeCosts;} set {firstTimeCosts = value;}}

		public const string ProjectKey = "project";
		public const string RewardsKey = "rewards";
		//NOTE: rewards contain fame besides project, cash/gems/promoevent are the other 'rewards'
		private List<TaskCurrency> rewards = new List<TaskCurrency>();
		public List<TaskCurrency> Rewards{get{return rewards;} set {rewards = value;}}

		public const string FameRewardKey = "famereward";
		private double fameReward;
		public double FameReward {get{return fameReward;} set{fameReward = value;}}

		private int gemReward;
		private float gemRewardChance;
		public int GemReward{get{return gemReward;} set{gemReward = value;}}
		public float GemRewardChance{get{return gemRewardChance;} set{gemRewardChance = value;}}

		public const string EnergyRewardKey = "energyreward";
		public const string EnergyRewardAmountKey = "amount";
		public const string EnergyRewardChanceKey = "chance";
		private int energyRewardAmount;
		private float energyRewardChance;
		public int EnergyRewardAmount{get{return energyRewardAmount;} set{energyRewardAmount = value;}}
		public float EnergyRewardChance{get{return energyRewardChance;} set{energyRewardChance = value;}}

		public const string CooldownKey = "cooldown";
		private int cooldown;
		public int Cooldown{get{return cooldown;} set{cooldown = value;}}
	

		private uint cooldownTimer;
		public uint CooldownTimer{get{return cooldownTimer;} set{cooldownTimer = value;}}

		public const string VarReqsKey = "var_reqs";
		private List<TaskVarReq> varReqs = new List<TaskVarReq>();
		public List<TaskVarReq> VarReqs{get{return varReqs;} set{varReqs = value;}}

		public const string VarChangesKey = "var_changes";
		private List<TaskVarChange> varChanges = new List<TaskVarChange>();
		public List<TaskVarChange> VarChanges{get{return varChanges;} set{varChanges = value;}}
		
		public const string EventNameKey = "name";
		public const string EventParamsKey = "params";
		public const string EventKey = "event";
		private TaskEvent evnt;
		public TaskEvent Event{get{return evnt;} set{evnt = value;}}
		
		public const string MasteryKey = "mastery";
		private string mastery = string.Empty;
		public string Mastery{get{return mastery;} set{mastery = value;}}

		/// <summary>
		/// An option that requires 0 clicks is complete from the start, so Progress always refuses
		/// it.
		/// </summary>
		public virtual bool IsOptionComplete()
		{
			return totalClicks >= totalClicksRequired;
		}

		/// <summary>
		/// CooldownTimer holds an absolute time in seconds since 1970, so a value of 0 means the
		/// option is ready.
		/// </summary>
		public virtual bool IsFinishedCooldown()
		{
			return CooldownTimer <= gtTime.SecondsSince1970();
		}
		public virtual bool PassVarReqs()
		{
			return CheckVarReqs();
		}

		public virtual void ResetOption()
		{
			totalClicks = 0;
		}
		
		/// <summary>
		/// Every cost is checked before any is spent, so a click that fails the check spends
		/// nothing. Costs are spent before the count increments, which is how first-time costs are
		/// charged only while TotalClicks is 0.
		/// </summary>
		public virtual bool Progress()
		{
			if(IsOptionComplete())
			{
				return false;
			}
			if(CanSpendCosts())
			{		
				SpendCosts();
				
				TotalClicks++;
				
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only when a promo is active, the current scene has a project instance, and the
		/// promo's type matches it. NormalDate matches a project that is neither a date, nor
		/// collaborative, nor of type "party".
		/// </summary>
		private bool EventValid()
		{
			PromoManager pm = GameManager.Instance.GetGtComponent<PromoManager>();
			var projectInstance = GameManager.Instance.GetGtComponent<ProjectManager>().GetProjectInstanceForScene(gtLocation.CurrentLocation.Data.UniqueId);
			if(pm != null && projectInstance != null && pm.HasActivePromo())
			{
				Promo pr = pm.GetActiveEventPromo();

				if(pr != null)
				{
					if(pr.PromoEventType == PromoEventTypes.Any){
						return true;
					}
					if(pr.PromoEventType == PromoEventTypes.Date && projectInstance.IsDate)

					{
						return true;
					}
					if(pr.PromoEventType == PromoEventTypes.CollaborativeProject && projectInstance.ProjectDefinition.IsCollab())
					{
						return true;
					}
					if(pr.PromoEventType == PromoEventTypes.HouseParty && projectInstance.ProjectDefinition.Type == "party")
					{
						return true;
					}
					if(pr.PromoEventType == PromoEventTypes.NormalDate && !projectInstance.IsDate && !projectInstance.ProjectDefinition.IsCollab() && projectInstance.ProjectDefinition.Type != "party")
					{
						return true;
					}


				}
			}

			return false;
		}

		/// <summary>
		/// A "project" reward is renamed "date" when the current active project is a date. A
		/// "promoEvent" reward is skipped unless EventValid passes. Cash and gem amounts are added
		/// to the analytics totals. Energy and bonus gems each roll separately: Random.Range(0, 1)
		/// below a chance of 0.25 pays out about a quarter of the time. Variable changes of type
		/// "set" replace the value, "change" adds to it, and any other type writes the value back
		/// unchanged.
		/// </summary>
		public virtual void CompleteTaskOption(Vector3 rewardPosition, gtTask task)
		{		
			gtRewardManager rm = gtGameManager.Instance.GetGtComponent<gtRewardManager>();
			gtVariableTable vt = gtGameManager.Instance.GetGtComponent<gtVariableTable>();
			gtAnalyticsManager analytics = gtGameManager.Instance.GetGtComponent<gtAnalyticsManager>() as gtAnalyticsManager;

			for(int i = 0; i < Rewards.Count; i++)
			{
				string name = Rewards[i].Name;

				if(string.Compare(name, ProjectKey) == 0)
				{
					gtProjectManager.ProjectInstance projectInstance = GameManager.Instance.GetGtComponent<ProjectManager>().CurrentActiveProject;
					if(projectInstance != null && projectInstance.IsDate)
					{
						name = "date";
					}
				}
				if(name == "promoEvent")
				{
					if(!EventValid())
					{
						continue;
					}
				}
				rm.GenerateReward(rewardPosition, name, Rewards[i].Amount, string.Empty, true);

				if(name == "cash")
				{
					analytics.TaskSCSourceTotal += Rewards[i].Amount;
				}
				else if(name =="gems")
				{
					analytics.TaskHCSourceTotal += Rewards[i].Amount;
				}
			}

			if(EnergyRewardAmount > 0 && EnergyRewardChance > 0 && UnityEngine.Random.Range(0.0f,1) < EnergyRewardChance)
			{
				rm.GenerateReward(rewardPosition, "energy", EnergyRewardAmount, string.Empty, true);
			}

			if(GemReward > 0 && GemRewardChance > 0 && UnityEngine.Random.Range(0.0f,1) < GemRewardChance)
			{
				rm.GenerateReward(rewardPosition, "gems", GemReward, string.Empty, true);
				analytics.TaskHCSourceTotal += GemReward;
			}

			for(int i = 0; i < VarChanges.Count; i++)
			{
				TaskVarChange varChange = VarChanges[i];
				int varValue = vt.GetValue(varChange.Name);
				
				switch(varChange.Type)
				{
				case "set":
					varValue = varChange.Amount;
					break;
				case "change":
					varValue += varChange.Amount;
					break;
				}
				vt.SetValue(varChange.Name, varValue);
			}

			CooldownTimer = (uint) (gtTime.SecondsSince1970() + cooldown);
		}
		
		/// <summary>
		/// On the first click, first-time costs must pass as well as per-click costs. Each cost is
		/// checked on its own through CheckCost.
		/// </summary>
		public virtual bool CanSpendCosts()
		{
			if(TotalClicks == 0)
			{
				for(int i = 0; i < FirstTimeCosts.Count; i++)
				{
					if(!gtGameManager.Instance.CheckCost(FirstTimeCosts[i].Name, FirstTimeCosts[i].Amount))
					{
						return false;
					}
				}
			}
			for(int i = 0; i < PerClickCosts.Count; i++)
			{
				if(!gtGameManager.Instance.CheckCost(PerClickCosts[i].Name, PerClickCosts[i].Amount))
				{
					return false;
				}
			}

			return true;
		}

		public virtual void SpendCosts()
		{
			if(TotalClicks == 0)
			{
				for(int i = 0; i < FirstTimeCosts.Count; i++)
				{
					gtGameManager.Instance.SpendCost(FirstTimeCosts[i].Name, FirstTimeCosts[i].Amount);
				}
			}
			for(int i = 0; i < PerClickCosts.Count; i++)
			{
				gtGameManager.Instance.SpendCost(PerClickCosts[i].Name, PerClickCosts[i].Amount);
			}
		}

		/// <summary>
		/// Every requirement must pass. A requirement named "##_costar" instead needs the current
		/// scene's project to exist and have a costar NPC id. Ranges are read as inclusive min/max
		/// pairs, and the value must fall inside every pair. With ranges [1,5,3,10], a value of 4
		/// passes and 2 fails the second pair. The pairing means Ranges must hold an even count.
		/// </summary>
		private bool CheckVarReqs()
		{
			for(int i = 0; i < VarReqs.Count; i++)
			{
				if(VarReqs[i].Name == "##_costar")
				{
					var projectInstance = GameManager.Instance.GetGtComponent<ProjectManager>().GetProjectInstanceForScene(gtLocation.CurrentLocation.Data.UniqueId);
					if(projectInstance == null || (projectInstance != null && string.IsNullOrEmpty(projectInstance.CostarNpcId)))
					{
						return false;
					}
				}
				else
				{
					int varValue = gtGameManager.Instance.GetGtComponent<gtVariableTable>().GetValue(VarReqs[i].Name);
					
					for(int j = 0; j < VarReqs[i].Ranges.Count; j+=2)
					{
						if(varValue < VarReqs[i].Ranges[j]
						   || varValue > VarReqs[i].Ranges[j+1])
						{
							return false;
						}
					}
				}
			}
			return true;
		}
	}
}
