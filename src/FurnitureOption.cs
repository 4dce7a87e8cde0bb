/*
 * Shows one button in the furniture options list. FurnitureClickable gives it a piece, a callback
 * and a button type, and a click hands the stored piece back to that callback.
 */
using UnityEngine;
using pellaNo.Objects;
using pellaNo.UI;

public class FurnitureOption : gtBehaviour {
	public delegate void ClickedCallback(FurnitureDef furnitureDef);
	
	FurnitureDef furnitureDef;
	ClickedCallback clickedCallback;
	
	bool initialized = false;
	
	public enum FurnitureButtonType {
		Normal,
		Cancel,
		Buy
	}
	
	// ------------------------------------------------------------------------------------------
	// References assigned in the inspector
	// ------------------------------------------------------------------------------------------
	[SerializeField] gtUIText optionText;
	[SerializeField] GameObject cashContainer;
	[SerializeField] gtUIText cashText;
	[SerializeField] GameObject starsContainer;
	[SerializeField] gtUIText starsText;
	[SerializeField] GameObject energyContainer;
	
	/// <summary>
	/// Cost containers start hidden. Normal shows the piece name, Cancel shows fixed text and
	/// accepts a null piece, and Buy shows place or buy according to purchase state.
	/// </summary>
	public void Setup(FurnitureDef furnitureDef, ClickedCallback clickedCallback, FurnitureButtonType buttonType) {
		this.furnitureDef = furnitureDef;
		this.clickedCallback = clickedCallback;

		// Turn off the cost containers to start with
		energyContainer.gameObject.SetActive(false);
		cashContainer.gameObject.SetActive(false);
		starsContainer.gameObject.SetActive(false);
		
		switch(buttonType) {
			case FurnitureButtonType.Normal:
				optionText.SetText(furnitureDef.Name);
				break;
			
			case FurnitureButtonType.Cancel:
				optionText.SetText("Cancel");
				break;
			
			case FurnitureButtonType.Buy:
				bool purchased = GameManager.Instance.GetGtComponent<FurnitureManager>().IsFurniturePurchased(furnitureDef.Id);
				optionText.SetText(purchased ? "place" : "buy");
				// Cost badges show only for unpurchased pieces whose cost is above zero. For
				// example, SoftCost 300 and HardCost 0 shows only the cash badge.
				cashContainer.gameObject.SetActive(!purchased && furnitureDef.SoftCost > 0);
				starsContainer.gameObject.SetActive(!purchased && furnitureDef.HardCost > 0);
				cashText.SetText(furnitureDef.SoftCost.ToString());
				starsText.SetText(furnitureDef.HardCost.ToString());
				break;
		}

		initialized = true;
	}
	
	public void OnClick() {
		// Clicks that arrive before Setup are ignored.
		if (!initialized) {
			return;
		}
		
		clickedCallback(furnitureDef);
	}
}
