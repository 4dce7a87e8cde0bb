/*
 * Represents the loaded scene as a location and keeps only one instance of it. Init receives the
 * location data, tells the quest manager about the arrival and chooses the background music. Once
 * the flash scenes finish loading, it hides the party sprites when the location's visibility rule
 * says so. Static properties record the previous location and, separately, the previous location
 * that was not a UI screen.
 */
using UnityEngine;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.UI;

namespace pellaNo.GameSystems
{
	public class gtLocation : MonoBehaviour
	{
		public gtFlashScene		mainScene;

		public bool 			usePreviousSceneAudio;

		public AudioClip		locationAudio;
		
		private string			sceneName;
		
		private gtLocationData 	locationData;
		

		/// <summary>
		/// CurrentLocation fills this cache with FindObjectOfType on first access. It searches
		/// again whenever the cached reference compares as null, which through Unity's equality
		/// overload includes a destroyed object.
		/// </summary>
		private static gtLocation	currentLocation = null;
	
		public static gtLocation 	CurrentLocation
		{
			get
			{
				if (currentLocation == null)
					currentLocation = FindObjectOfType<gtLocation>();
				return currentLocation;
			}
		}
	
		
		
		
		public static gtLocationData 	PreviousLocationData { get; private set; }
	
		public static gtLocationData 	PreviousGameLocationData { get; private set; }
		
		
		public gtLocationData Data
		{
			get
			{
				if (locationData == null)
				{
					gtLogger.LogError("Location", "Tried to get the location data but it was null!");
					return null;
				}
				
				return locationData;
			}
		}
	

	
		public void Awake()
		{
			// Destroy any second instances of this object
			var locations = FindObjectsOfType<gtLocation>();
			
			// Every other gtLocation found has its whole GameObject destroyed, not just the
			// component.
			if (locations != null && locations.Length > 1)
			{
				for (int i = 0; i < locations.Length; i++)
				{
					if (locations[i] != this)
					{
						Destroy(locations[i].gameObject);
					}
				}
			}
	
			// sceneName is used here only in the warning about a missing sound category.
			sceneName = Application.loadedLevelName;
		}
		
		
		/// <summary>
		/// Removes the handler Init may have added, so the scene manager no longer calls into this
		/// destroyed location.
		/// </summary>
		protected virtual void OnDestroy()
		{
			var sceneManager = gtGameManager.Instance.GetGtComponent<gtSceneManager>();
			if (sceneManager != null)
				sceneManager.OnFlashScenesFinishedLoading -= SetPartyPeopleVisibility;
		}
	
	
		public static void SetPrevLocationData(gtLocationData prevLocationData)
		{	
			PreviousLocationData = prevLocationData;
			
			// A UI screen updates only PreviousLocationData; for example, game location A followed
			// by UI screen B gives Previous = B and PreviousGame = A.
			if (!prevLocationData.isUIScreen)
			{
				PreviousGameLocationData = prevLocationData;
			}
		}
		
		
		// Called active scene objects itself once it is loaded
		public void Init(gtLocationData locationData)
		{
			// A null argument keeps any earlier data and skips the quest notification; the music
			// and subscription steps below still use this.locationData.
			if (locationData != null)
			{
				this.locationData = locationData;
				
				// Call quest manager and notify it we've arrived in a scene
				gtGameManager.Instance.GetGtComponent<gtQuestManager>().Data.GoalProgressCheck(gtHelpers.Hash("location"), gtHelpers.Hash(locationData.UniqueId), 0, 0);
			}
			
			// Play location music
			var audioMan = gtGameManager.Instance.GetGtComponent<gtAudioManager>();

			if (audioMan != null && this.locationData != null)
			{
				// Keeping the previous audio skips only the music change; the party-visibility
				// subscription below still runs.
				if (this.usePreviousSceneAudio)
				{
					//no audio change
				}
				else if (!string.IsNullOrEmpty(this.locationData.soundCatagory))
				{
					 audioMan.PlayBGM(this.locationData.soundCatagory);
				}
				else
				{
					gtLogger.LogWarning("gtLocation", "No sound category specified for location: " + sceneName);
				}
			}
			
			//hide people in party
			if (mainScene != null)
			{
				// The subscription is made only when mainScene is assigned, because
				// SetPartyPeopleVisibility hides sprites on it.
				gtGameManager.Instance.GetGtComponent<gtSceneManager>().OnFlashScenesFinishedLoading += SetPartyPeopleVisibility;
			}
		}
		
		private void SetPartyPeopleVisibility()
		{
			// Hidden gives false and any other value gives true; ProjectOnly then shows the party
			// only if the project manager has a project instance for the current location's unique
			// id.
			var showParty = locationData.partyPeopleVisibility != gtLocationData.PartyPeopleVisibility.Hidden;
			if (locationData.partyPeopleVisibility == gtLocationData.PartyPeopleVisibility.ProjectOnly)
				showParty = gtGameManager.Instance.GetGtComponent<gtProjectManager>().GetProjectInstanceForScene(CurrentLocation.Data.UniqueId) != null;
			
			if (!showParty)
				mainScene.HideSprite(spriteName => !string.IsNullOrEmpty(spriteName) && spriteName.Contains("party"));
		}
	}
}
