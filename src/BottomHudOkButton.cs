/*
 * Configures a confirm button's label and three optional badges (a cart count, an old cost and a
 * current cost) from one Init call. Each badge is shown only for a positive amount. Both cost
 * icons switch between a supplied currency sprite and the sprites captured from the cost image on
 * the first call.
 */
using pellaNo.UI;
using UnityEngine;

public class BottomHudOkButton : MonoBehaviour {
	private Sprite defaultSprite;
	private Sprite defaultSprite2x;
	private bool defaultsCaptured;

    [SerializeField]
    private gtImage cart;
    [SerializeField]
    private gtUIText cartText;
    [SerializeField]
    private gtUIText mainText;
    
    [SerializeField]
    private GameObject oldCost;
    [SerializeField]
    private gtUIText oldCostText;
    [SerializeField]
    private gtImage oldCostImage;

    [SerializeField]
    private GameObject cost;
    [SerializeField]
    private gtUIText costText;
    [SerializeField]
    private gtImage costImage;
	
	/// <summary>
	/// Any amount of zero or below hides its badge; e.g. Init("Buy", 0, 0, 250) shows only the cost
	/// badge, reading 250.
	/// </summary>
	public void Init (string buttonText = "OK", int cartAmount = 0, int oldCostAmount = 0, int costAmount = 0, Sprite currencyIcon = null) {
		// Captures the inspector sprites on the first call only, so a later call without a custom
		// icon restores the original.
		if (!defaultsCaptured) {
			defaultSprite = costImage.sprite;
			defaultSprite2x = costImage.sprite2x;
			defaultsCaptured = true;
		}

		mainText.text = buttonText;
        if (cartAmount > 0) {
            cart.gameObject.SetActive(true);
            cartText.text = cartAmount.ToString();
        } else {
            cart.gameObject.SetActive(false);
        }

        if (oldCostAmount > 0) {
            oldCost.gameObject.SetActive(true);
            oldCostText.text = oldCostAmount.ToString();
        } else {
            oldCost.gameObject.SetActive(false);
        }

        if (costAmount > 0) {
            cost.gameObject.SetActive(true);
            costText.text = costAmount.ToString();
        } else {
            cost.gameObject.SetActive(false);
        }

        // The supplied icon goes into both sprite slots of both images, so old and new cost always
        // show the same currency.
        if (currencyIcon != null) {
            costImage.sprite = currencyIcon;
            costImage.sprite2x = currencyIcon;
            oldCostImage.sprite = currencyIcon;
            oldCostImage.sprite2x = currencyIcon;
        } else {
        	// The old cost image also gets the cost image's captured defaults, not its own; the
        	// plain sprite slot takes the 2x default when gtScreen.Use2xAssets() returns true.
        	costImage.sprite2x = defaultSprite2x;
        	oldCostImage.sprite2x = defaultSprite2x;
        	if(gtScreen.Use2xAssets()) {
        		costImage.sprite = defaultSprite2x;
        		oldCostImage.sprite = defaultSprite2x;
        	} else {
        		costImage.sprite = defaultSprite;
        		oldCostImage.sprite = defaultSprite;
        	}
        }
    }
}
