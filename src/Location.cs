using UnityEngine;
using pellaNo.Objects;

using pellaNo.GameSystems;
using pellaNo;
using pellaNo.Database;

/// <summary>
/// Inherits from gtLocation.
/// Shows the location notification when arriving in a scene
/// and removes it again when the location is destroyed.
/// </summary>
public class Location : gtLocation
{
	/// <summary>
	/// Start this instance.
	/// </summary>
	public void Start()
    {
        // The location banner needs the flag set to 1, a user-facing name, a scene that isn't a UI
        // screen and no project in the scene.
        bool hasValue = GameManager.Instance.GetGtComponent<VariableTable>().GetValue("show_bot_hud") == 1;
        ProjectManager projectMan = GameManager.Instance.GetGtComponent<ProjectManager>();

        //alert the player when arriving to a new scene by showing the location UI
        //except when we arent supposed to
        if(Data != null && 
           string.IsNullOrEmpty(Data.UserFacingSceneName) == false && 
           Data.isUIScreen == false && 
           hasValue &&
           projectMan.ProjectInScene(Data.UniqueId) == false)
        {
            //except when we just returned from the same scene
            if(PreviousGameLocationData == null || Data.SceneName != PreviousGameLocationData.SceneName)
            {
              LocationUI newLoc = GameManager.Instance.GetGtComponent<NotificationTray>().QueueItem("LocationNotif").GetComponent<LocationUI>();
              newLoc.Initialize (CurrentLocation.Data.UserFacingSceneName);
            }
        }
    }

  /// <summary>
  /// Called when the location is destroyed. Removes the queued location notifications.
  /// </summary>
  protected override void OnDestroy()
  {
    base.OnDestroy ();

      if (GameManager.Instance && GameManager.Instance.GetGtComponent<NotificationTray>())
      {
          // Removes location banners still queued so they don't show after leaving.
          GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems("LocationNotif");
      }
  }
}
