using UnityEngine;

/// <summary>
/// Event reward UI item
/// </summary>
public class EventRewardUIItem : MonoBehaviour
{
    [SerializeField]
    private pellaNo.UI.gtImage image = null;

    /// <summary>
    /// Sets the image.
    /// </summary>
    /// <param name="itemSprite">Item sprite</param>
    public void SetImage(Sprite itemSprite)
    {
        image.sprite = itemSprite;
    }
}
