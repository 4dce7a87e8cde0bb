/*
 * Runs the option flow for a spot that offers one or more furniture pieces. A click goes straight
 * to a buy/place and cancel pair when there is one piece, or opens a list of pieces plus a cancel
 * button. Choosing a piece previews it in place of what stands on the current node. Cash purchases
 * complete at once, while gem purchases wait for a confirmation alert that answers through
 * SpendGems. selectedFurnitureDef carries the chosen piece between these callbacks.
 */
using UnityEngine;
using pellaNo;
using pellaNo.Rendering;
using pellaNo.UI;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;
using Zenmetor;

public class FurnitureClickable : MonoBehaviour {
	
	public OptionsHandler optionsHandler;
	/// <summary>
	/// Set by SelectFurniture and read by the confirm buttons, the preview hiding and SpendGems, so
	/// it must be set before any of them run.
	/// </summary>
	FurnitureDef selectedFurnitureDef;
	
	List<FurnitureDef> furnitureDefs = new List<FurnitureDef>();
	
	// ------------------------------------------------------------------------------------------
	// References assigned in Inspector
	// ------------------------------------------------------------------------------------------
	[SerializeField] public FurnitureOption optionsPrefab;
	[SerializeField] gtImage taskIcon;

	/// <summary>
	/// While false, HideSelectedFurniture leaves the preview visible; it is false only while the
	/// gem confirmation alert is open.
	/// </summary>
	private bool hideFurniture = true;

	// ------------------------------------------------------------------------------------------
	// Public properties
	// ------------------------------------------------------------------------------------------
	public List<FurnitureDef> FurnitureDefs { get { return furnitureDefs; } set { furnitureDefs = value; } }
	
	// ------------------------------------------------------------------------------------------
	// Monobehavior methods
	// ------------------------------------------------------------------------------------------
	public void Start() {
		optionsHandler = GameManager.Instance.GetGtComponent<UIManager>().GetUIObject("bottom_options_canvas").GetComponent<OptionsHandler>();

		// Only the first entry decides the icon: if it is a pet, the task icon takes the pet type
		// sprites at both resolutions and resizes to fit.
		if(furnitureDefs.Count >= 1 && GameManager.Instance.GetGtComponent<FurnitureManager>().PetHandler.IsFurniturePet(furnitureDefs[0].Id))
		{
			ProjectManager projManager = GameManager.Instance.GetGtComponent<ProjectManager>();
			taskIcon.sprite = projManager.GetTypeIcon("pet").Sprite1x;
			taskIcon.sprite2x = projManager.GetTypeIcon("pet").Sprite2x;
			taskIcon.SetNativeSize();
		}
	}
	
	public virtual void OnClick() {
		// With one piece, go directly to its confirmation. With zero or several, show the list,
		// which opens nothing for an empty list.
		if(furnitureDefs.Count == 1) {
			SelectFurniture(furnitureDefs[0]);
		}
		else {
			ShowOptionButtons(null);
		}
	}
	
	/// <summary>
	/// Already-purchased pieces are placed directly. Unpurchased pieces with HardCost above zero go
	/// through gems whatever their SoftCost; otherwise cash is checked and spent here. For example,
	/// HardCost 0 and SoftCost 500 spends 500 cash, purchases, then falls through to placement.
	/// </summary>
	public void BuyPlaceButtonClicked(FurnitureDef furnitureDef) {
        FurnitureManager furnitureManager = GameManager.Instance.GetGtComponent<FurnitureManager>();

        if (!furnitureManager.IsFurniturePurchased(furnitureDef.Id)) {
            if (furnitureDef.HardCost > 0) {
                if (!GameManager.Instance.CheckCost("gems", furnitureDef.HardCost)) {
                    GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency("gems", furnitureDef.HardCost);
                } else {
					// Keeps the preview on screen while the alert is open; the cancel delegate
					// restores the flag before hiding.
					hideFurniture = false;
                    GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert(
                        "Spend K-Gems",
                        string.Format("Are you sure you want to spend {0} K-Gems?", furnitureDef.HardCost),
                        "spend", "cancel",
                        SpendGems,
                        delegate(Alert a) { 
							hideFurniture = true;
							HideSelectedFurniture(null); 
						} );
                }

                // Both gem branches stop here; placement happens in SpendGems after confirmation.
                return;
            }
            else if (!GameManager.Instance.CheckCost("cash", furnitureDef.SoftCost)) {
                GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency("cash", furnitureDef.SoftCost);
                return;
            }
            else {
                // Spend the cost and purchase the furniture.
                AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                if (furnitureManager.PetHandler.IsFurniturePet(furnitureDef.Id)) {
                    analyticsManager.LogCurrencySink(furnitureDef.SoftCost, ZenmetorAnalytic.CurrencySinkType.SC_SINK, furnitureDef.Id, "Pet");
                } else {
                    analyticsManager.LogCurrencySink(furnitureDef.SoftCost, ZenmetorAnalytic.CurrencySinkType.SC_SINK, furnitureDef.Id, "Furniture");
                }

                GameManager.Instance.SpendCost ("cash", furnitureDef.SoftCost);
                furnitureManager.PurchaseFurniture(furnitureDef.Id);
                // A dog purchase sets first_dog_purchase when a VariableTable component is
                // present.
                if (furnitureManager.PetHandler.IsPetDog(furnitureDef.Id)) {
                    VariableTable variables = GameManager.Instance.GetGtComponent<VariableTable>();
                    if (variables) {
                        variables.SetValue("first_dog_purchase", 1);
                    }
                }
            }
        }
        furnitureManager.PlaceFurniture(furnitureDef);

		optionsHandler.CloseOptions();
	}
	
	private void CancelButtonClicked(FurnitureDef furnitureDef) {
		HideSelectedFurniture(null);
		
		// If there was only one option, close all. Otherwise show the options again.
		if(furnitureDefs.Count == 1) {
			optionsHandler.CloseOptions();
		}
		else {
			ShowOptionButtons();
		}
	}
	
	private void CloseCancelButtonClicked(FurnitureDef furnitureDef) {
		HideSelectedFurniture(null);
		optionsHandler.CloseOptions();
	}	
	
	/// <summary>
	/// Builds one button per piece plus a trailing cancel. With three pieces, indices 0 to 2 select
	/// a piece and index 3 closes everything. HideSelectedFurniture is passed as the close
	/// callback.
	/// </summary>
	private void ShowOptionButtons(GameObject hideObj = null) {
		if(hideObj) {
			hideObj.SetActive(false);
		}
		
		if (furnitureDefs != null && furnitureDefs.Count > 0) {
			List<GameObject> optionButtons = new List<GameObject>();
			
			// Setup the call back function for when the options are clicked
			for(int i = 0; i < furnitureDefs.Count + 1; i++) {
				GameObject optionObject = GameObject.Instantiate(optionsPrefab.gameObject) as GameObject;
				
				FurnitureOption furnitureOption = optionObject.GetComponent<FurnitureOption>();
				if(i < furnitureDefs.Count) {
					furnitureOption.Setup(furnitureDefs[i], SelectFurniture, FurnitureOption.FurnitureButtonType.Normal);
				}
				else {
					furnitureOption.Setup(null, CloseCancelButtonClicked, FurnitureOption.FurnitureButtonType.Cancel);
				}
				
				optionButtons.Add(optionObject);
			}
			
			optionsHandler.OpenOptions(optionButtons, HideSelectedFurniture);
		}
	}
	
	private void ShowConfirmCancelButtons(GameObject hideObj = null) {
		if(hideObj != null) {
			hideObj.SetActive(false);
		}
		
		if (furnitureDefs != null && furnitureDefs.Count > 0) {
			List<GameObject> optionButtons = new List<GameObject>();
			
			// Setup the call back function for when the options are clicked
			for(int i = 0; i < 2; i++) {
				GameObject optionObject = GameObject.Instantiate(optionsPrefab.gameObject) as GameObject;
				
				FurnitureOption furnitureOption = optionObject.GetComponent<FurnitureOption>();
				if(i == 0) {
					furnitureOption.Setup(selectedFurnitureDef, BuyPlaceButtonClicked, FurnitureOption.FurnitureButtonType.Buy);
				}
				else {
					furnitureOption.Setup(null, CancelButtonClicked, FurnitureOption.FurnitureButtonType.Cancel);
				}
				
				optionButtons.Add(optionObject);
			}
			
			optionsHandler.OpenOptions(optionButtons, HideSelectedFurniture);
		}
	}
	
	private void SelectFurniture(FurnitureDef furnitureDef) {
		// Hides the old preview while selectedFurnitureDef still names it, then stores the new
		// piece for the buttons and preview.
		HideSelectedFurniture(null);
		selectedFurnitureDef = furnitureDef;
		ShowConfirmCancelButtons();
		ShowFurnitureItem(furnitureDef);
	}
	
	private void ShowFurnitureItem(FurnitureDef furnitureDef) {
		FurnitureManager furnitureManager = GameManager.Instance.GetGtComponent<FurnitureManager>();
		// A piece already loaded is reused by reactivating it. Otherwise PreviewFurniture builds
		// one and it is cached under its id. If the preview fails, nothing is hidden.
		if(furnitureManager.loadedFurnitureObjs.ContainsKey(selectedFurnitureDef.Id)) {
			furnitureManager.HideFurnitureOnCurrentNode(furnitureDef);
			furnitureManager.loadedFurnitureObjs[selectedFurnitureDef.Id].SetActive(true);
		}
		else {
			GameObject newFurnitureItem = furnitureManager.PreviewFurniture(furnitureDef);
			if(newFurnitureItem != null) {
				furnitureManager.HideFurnitureOnCurrentNode(furnitureDef);
				furnitureManager.loadedFurnitureObjs[furnitureDef.Id] = newFurnitureItem;
			}
		}
	}
	
	private void HideSelectedFurniture(GameObject[] closedObjects) {
		FurnitureManager furnitureManager = GameManager.Instance.GetGtComponent<FurnitureManager>();
		// Undoes ShowFurnitureItem by deactivating the cached preview and restoring the node's
		// current furniture.
		if (hideFurniture && selectedFurnitureDef != null) {
			if (furnitureManager.loadedFurnitureObjs.ContainsKey(selectedFurnitureDef.Id)) {
				furnitureManager.loadedFurnitureObjs[selectedFurnitureDef.Id].SetActive(false);
			}
			furnitureManager.ShowFurnitureOnCurrentNode(selectedFurnitureDef);
		}
	}
	
	/// <summary>
	/// Confirm callback of the gem alert: logs the hard-currency sink, spends gems, then purchases,
	/// places and closes, as the cash path does.
	/// </summary>
	private void SpendGems(Alert popup) {
		FurnitureManager furnitureManager = GameManager.Instance.GetGtComponent<FurnitureManager>();
        AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        if (furnitureManager.PetHandler.IsFurniturePet(selectedFurnitureDef.Id)) {
            analyticsManager.LogCurrencySink(selectedFurnitureDef.HardCost, ZenmetorAnalytic.CurrencySinkType.HC_SINK, selectedFurnitureDef.Id, "Pet");
        } else {
            analyticsManager.LogCurrencySink(selectedFurnitureDef.HardCost, ZenmetorAnalytic.CurrencySinkType.HC_SINK, selectedFurnitureDef.Id, "Furniture");
        }

        GameManager.Instance.SpendCost("gems", selectedFurnitureDef.HardCost);	
		// The alert is answered: previews are hidden again when the options close, as after a cancel.
		hideFurniture = true;
		furnitureManager.PurchaseFurniture(selectedFurnitureDef.Id);
		furnitureManager.PlaceFurniture(selectedFurnitureDef);
		optionsHandler.CloseOptions();
		if(furnitureManager.PetHandler.IsPetDog(selectedFurnitureDef.Id)) {
			VariableTable variables = GameManager.Instance.GetGtComponent<VariableTable>();
			if(variables) {
				variables.SetValue("first_dog_purchase", 1);
			}
		}
	}
}
