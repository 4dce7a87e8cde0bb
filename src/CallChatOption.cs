/*
 * Shows the gems, cash and energy cost badges of a chat option, each as a backing object plus a
 * number text in both an "Off" and an "On" variant. SetupCosts first hides every badge through
 * HideAllCosts and then turns on only the kinds named in the cost list, so calling it again for a
 * new option clears badges left from the previous one.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo.GameSystems;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(gtButton))]
public class CallChatOption : MonoBehaviour
{
	public gtUIText optionText;
	public gtUIText optionTextOff;
	
	// cost backing
	public GameObject GemsCostOff;
	public GameObject CashCostOff;
	public GameObject EnergyCostOff;
	// cost text
	public gtUIText GemsCostTextOff;
	public gtUIText CashCostTextOff;
	public gtUIText EnergyCostTextOff;
	
	// cost backing
	public GameObject GemsCostOn;
	public GameObject CashCostOn;
	public GameObject EnergyCostOn;
	// cost text
	public gtUIText GemsCostTextOn;
	public gtUIText CashCostTextOn;
	public gtUIText EnergyCostTextOn;
	
	public void HideAllCosts()
	{
		GemsCostOff.SetActive(false);
		CashCostOff.SetActive(false);
		EnergyCostOff.SetActive(false);
		GemsCostTextOff.gameObject.SetActive(false);
		CashCostTextOff.gameObject.SetActive(false);
		EnergyCostTextOff.gameObject.SetActive(false);
		
		GemsCostOn.SetActive(false);
		CashCostOn.SetActive(false);
		EnergyCostOn.SetActive(false);
		GemsCostTextOn.gameObject.SetActive(false);
		CashCostTextOn.gameObject.SetActive(false);
		EnergyCostTextOn.gameObject.SetActive(false);
	}
	
	public void SetupCosts(List<ChatCostItem> optionData)
	{
		HideAllCosts();
		// A cost of zero or less keeps it hidden.
		
		if(optionData != null)
		{
			for(int i = 0; i < optionData.Count; i++)
			{
				var cost = optionData[i];
				if(cost.costName == "gems")
				{
					SetGemsCost(cost.costValue);
				}
				else if(cost.costName == "cash")
				{
					SetCashCost(cost.costValue);
				}
				else if(cost.costName == "energy")
				{
					SetEnergyCost(cost.costValue);
				}
			}
		}
	}

	public void SetGemsCost(int costToSetToo)
	{
		// Nothing is hidden here for a non-positive value; hiding relies on SetupCosts having
		// called HideAllCosts first, so a direct call with 0 leaves an earlier badge showing.
		if(costToSetToo > 0)
		{
			GemsCostOff.SetActive(true);
			GemsCostOn.SetActive(true);
			GemsCostTextOff.gameObject.SetActive(true);
			GemsCostTextOn.gameObject.SetActive(true);
			GemsCostTextOff.text = costToSetToo.ToString();
			GemsCostTextOn.text = costToSetToo.ToString();
		}
	}
	
	public void SetCashCost(int costToSetToo)
	{
		if(costToSetToo > 0)
		{
			CashCostOff.SetActive(true);
			CashCostOn.SetActive(true);
			CashCostTextOff.gameObject.SetActive(true);
			CashCostTextOn.gameObject.SetActive(true);
			CashCostTextOff.text = costToSetToo.ToString();
			CashCostTextOn.text = costToSetToo.ToString();
		}
	}
	
	public void SetEnergyCost(int costToSetToo)
	{
		if(costToSetToo > 0)
		{
			EnergyCostOff.SetActive(true);
			EnergyCostOn.SetActive(true);
			EnergyCostTextOff.gameObject.SetActive(true);
			EnergyCostTextOn.gameObject.SetActive(true);
			EnergyCostTextOff.text = costToSetToo.ToString();
			EnergyCostTextOn.text = costToSetToo.ToString();
		}
	}
}
