/*
 * Shows one button for a pet task option, laid out like the furniture option. Setup fills in the
 * text and cost badges and stores two callbacks, and a click runs them in two stages around a
 * progress animation.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo;
using pellaNo.SM;
using UnityEngine.EventSystems;
using pellaNo.UI;
using pellaNo.GameSystems;

public class PetOption : MonoBehaviour
{
	[SerializeField] gtUIText optionText;
	[SerializeField] GameObject cashContainer;
	[SerializeField] gtUIText cashText;
	[SerializeField] GameObject starsContainer;
	[SerializeField] gtUIText starsText;
	[SerializeField] GameObject energyContainer;
	[SerializeField] gtUIText energyText;
	FoodBowl.PetOptionDelegate callback;
	FoodBowl.PetOptionDelegate clickedCallback;
	gtTaskOption taskOption;
	TaskUIObject taskObject;

	bool initialized = false;

	public void Setup(TaskUIObject taskObject, gtTaskOption taskOption, FoodBowl.PetOptionDelegate callback, FoodBowl.PetOptionDelegate clickedCallback)
	{
		cashContainer.gameObject.SetActive(false);
		starsContainer.gameObject.SetActive(false);
		energyContainer.gameObject.SetActive(false);

		optionText.text = taskOption.Text;
		// Per-click costs are applied first and first-time costs second, so a currency in both
		// shows the first-time amount. For example, cash 10 per click and 50 first time shows 50.
		HandleCosts(taskOption.PerClickCosts);
		HandleCosts(taskOption.FirstTimeCosts);
		this.taskOption = taskOption;
		this.callback = callback;
		this.clickedCallback = clickedCallback;
		this.taskObject = taskObject;
		initialized = true;
	}
	
	public void OnClick()
	{
		if(!initialized)
		{
			return;
		}
		TaskOptionUIObject taskOptionUIObject = this.GetComponent<TaskOptionUIObject>();
		// The option data is stored on the sibling TaskOptionUIObject before it is animated.
		taskOptionUIObject.OptionData = taskOption;
		clickedCallback(taskOption);
		// clickedCallback has already fired; callback waits until this option's progress animation
		// finishes.
		taskObject.AnimateProgress(taskOptionUIObject, delegate(gtTweenEvent tween)
		{ 
			callback(taskOption);
		});
	}
	
	void HandleCosts(List<TaskCurrency> currencies)
	{
		foreach(TaskCurrency currency in currencies) {
			// Unlisted currency names are ignored, and a zero amount hides its badge.
			if(currency.Name == "cash") {
				cashText.text = currency.Amount.ToString();
				cashContainer.gameObject.SetActive(currency.Amount > 0);
			} else if (currency.Name == "gems") {
				starsText.text = currency.Amount.ToString();
				starsContainer.gameObject.SetActive(currency.Amount > 0);
			} else if (currency.Name == "energy") {
				energyText.text = currency.Amount.ToString();
				energyContainer.gameObject.SetActive(currency.Amount > 0);
			}
		}
	}
}
