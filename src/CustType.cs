/*
 * Drives one category tab of a customization screen. Setup stores an id and a selection callback,
 * and for a male player either hides the tab or swaps in male sprites, taking the 2x art when
 * gtScreen asks for it. ToggleSelected plays a click, reports the tab's id and category while the
 * toggle is on, and clears the category's callout both in UIManager and on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustType : MonoBehaviour
{
    private int id;
    private CustScreen.TypeSelectedCallback callback;

    [SerializeField]
    private Toggle tabToggle;

    [SerializeField]
    private string categoryId = string.Empty;
    public string CategoryId => categoryId;

    [SerializeField]
    private bool hideForMale = false;

    [SerializeField]
    private Sprite maleSprite = null;

    [SerializeField]
    private Sprite maleSprite2x = null;

    [SerializeField]
    private Sprite maleSpriteSelected = null;
    [SerializeField]
    private Sprite maleSpriteSelected2x = null;

    [SerializeField]
    private pellaNo.UI.gtImage normalImage;
    [SerializeField]
    private pellaNo.UI.gtImage selectedImage;
    [SerializeField]
    private pellaNo.UI.gtImage pressedImage;

    [SerializeField]
    private GameObject callout;

    public void Setup(int id, CustScreen.TypeSelectedCallback callback, Player.SexType sex)
    {
        this.id = id;
        this.callback = callback;

        // Only the boy case changes anything here; for any other sex the serialized sprites and
        // active state stay as they are.
        if (sex == Player.SexType.boy) {
            if (hideForMale) {
                gameObject.SetActive(false);
                // Returning early skips the callout update below, so a hidden tab keeps whatever
                // callout state it had.
                return;
            }

            gameObject.SetActive(true);

            normalImage.sprite = gtScreen.Use2xAssets() ? maleSprite2x : maleSprite;
            selectedImage.sprite = gtScreen.Use2xAssets() ? maleSpriteSelected2x : maleSpriteSelected;
            // The pressed state reuses the selected sprite.
            pressedImage.sprite = gtScreen.Use2xAssets() ? maleSpriteSelected2x : maleSpriteSelected;
        }

        callout.SetActive(GameManager.Instance.GetGtComponent<UIManager>().IsCalloutVisible(categoryId));
    }

    public void ToggleSelected()
    {
        var audioMan = GameManager.Instance.GetGtComponent<AudioManager>();
        if (audioMan != null) {
            audioMan.PlaySoundById("click_02", true);
        }

        // The callback fires only while the toggle is on, but the callout is cleared either way.
        if (tabToggle.isOn && callback != null) {
            callback(id, categoryId);
        }

        GameManager.Instance.GetGtComponent<UIManager>().EnableCalloutVisibility(categoryId, false);
        callout.SetActive(false);
    }
}
