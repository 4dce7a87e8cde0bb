/*
 * Shows a location name, cut to 36 characters plus "..." when longer, after the variable table has
 * filled in its placeholders.
 */
using pellaNo.UI;
using UnityEngine;

public class LocationUI : MonoBehaviour
{
    #region Members

    [SerializeField]
    private gtUIText text;

    #endregion Members

    public void Initialize(string locationName)
    {
        if (locationName.Length > 36)
        {
            locationName = locationName.Remove(36) + "...";
        }
        text.SetText(
            GameManager.Instance.GetGtComponent<VariableTable>().FillInString(locationName)
        );
    }
}
