/*
 * Drives a navigation button placed on a scene marker. Start finds the name of the nearest marker
 * ancestor, looks up that marker's entrance list in the current location's data, and destroys the
 * button when the list is missing or empty. RefreshNavButton sets the locked state from the count
 * of unlocked entrances, then restyles the icon by priority: locked, date, project, then the last
 * available entrance's own appearance. A click travels through the scene manager to the only
 * entrance, to the project entrance, or to the last available entrance.
 */
using System.Collections.Generic;
using pellaNo.Objects;
using pellaNo.Manager;
using P31.ThinJSON;

using UnityEngine;
using pellaNo.UI;




namespace pellaNo.GameSystems
{
	public class gtNavigationButton : MonoBehaviour
    {
        /// <summary>
        /// One visual style per entrance button type; GetTypeForButton returns the first entry
        /// whose ButtonType matches, so later duplicates are never used.
        /// </summary>
        [System.Serializable]
        public class gtNavigationButtonTypeDefinition
        {
            public Sprite OnexSprite;
            public Sprite TwoxSprite;
            public Sprite OnexBacking;
            public Sprite TwoxBacking;
            public Color theColor;
            public gtEntranceData.EntranceButtonTypes ButtonType;
            public bool IsPointed;
        }

        /// <summary>
        /// When true, the button does not lock for lack of unlocked entrances, and a click on a
        /// button with several entrances does not travel automatically.
        /// </summary>
        public bool alwaysShowLocationList = false;
        public gtNavigationButtonTypeDefinition[] buttonTypesList;

        public gtImage ImageToUpdate;
		public gtImage ColourToUpdate;
		public gtImage SelectorToUpdate;
		public gtImage BackgroundToUpdate;

        /// <summary>
        /// Entrance list for this button's marker, taken by reference from the location data's
        /// LocationMarkersList.
        /// </summary>
        protected List<gtEntranceData> targetLocationNames;
        protected Color defaultColour = Color.white;
        protected bool  locked;
        protected bool  hasActiveProject;
		/// <summary>
		/// OnNavButtonClicked checks the entrance at this index for a PROJECT appearance; it
		/// defaults to 0, the first entrance.
		/// </summary>
		protected int	hasActiveProjectLocationIndex;

        #region navigation button Functions

        protected virtual void Start()
        {
            if (Application.isPlaying)
            {
                if (this.gameObject.transform.parent != null)
                {
                    // Without a parent, markerName keeps its inspector value; otherwise it becomes
                    // the name of the nearest object (self included) carrying a gtMarker, or
                    // empty.
                    markerName = GetMarkerName(this.gameObject);
                }

                gtLocationData currentSceneData = gtLocation.CurrentLocation.Data;

                if (currentSceneData != null && currentSceneData.LocationMarkersList != null && currentSceneData.LocationMarkersList.ContainsKey(markerName))
                {
                    targetLocationNames = currentSceneData.LocationMarkersList[markerName];

                    RefreshNavButton();
                }

                // This also covers a marker with no entry in the location data, since
                // targetLocationNames then stays null.
                if (targetLocationNames == null || targetLocationNames.Count == 0)
                {
                    //no options available kill button
                    Destroy(this.gameObject);
                    return;
                }
            }
        }

		public virtual void RefreshNavButton()
        {
            int numoptions = GetNumUnlockedOptions();

            // Example: entrances locked, locked, unlocked give 1, so the button is unlocked; all
            // locked gives 0 and locks it unless alwaysShowLocationList is set.
            if (numoptions == 0 && alwaysShowLocationList == false)
            {
                locked = true;
            }
            else
            {
                locked = false;
            }

            // Reset on every refresh, so the locked-click bypass below holds only until the next
            // refresh.
            hasActiveProject = false;
            UpdatePrefabIcon();
        }

        public void SetLocked(bool locked)
        {
            // An unchanged value returns early; otherwise RefreshNavButton recomputes locked from
            // the entrance list and redraws the icon.
            if (this.locked == locked)
                return;

            this.locked = locked;
            RefreshNavButton();
        }

        public virtual void OnNavButtonClicked()
        {
            // A locked button still travels when hasActiveProject is true.
            if (locked && !hasActiveProject)
            {
                gtLogger.Log("game","Nav button on marker {0} locked!", this.gameObject.name);
                return;
            }

            // If we only have one target scene then just travel there
            if (targetLocationNames.Count == 1)
            {
                // With one entrance the button travels there without checking its availability
                // flags.
                ChangeScene(gtGameManager.GetLocationDataFromLocationId(targetLocationNames[0].targetLocation));
            }
            else if (hasActiveProjectLocationIndex < targetLocationNames.Count &&  targetLocationNames[hasActiveProjectLocationIndex].buttonAppearance == gtEntranceData.EntranceButtonTypes.PROJECT && targetLocationNames.Count > 1)
            {
                // With several entrances, the one at hasActiveProjectLocationIndex is taken if its
                // appearance is PROJECT; the bounds check runs first so the index cannot run past
                // the list.
                ChangeScene(gtGameManager.GetLocationDataFromLocationId(targetLocationNames[hasActiveProjectLocationIndex].targetLocation));
			}
            else if (targetLocationNames.Count > 1)
            {
                gtLogger.LogWarning("game", "Warning, You have a navigation button defined with mutiple entrances but you are using gtNavigationButton");
                // With alwaysShowLocationList set, this branch only logs the warning; otherwise it
                // travels to the last available entrance, and does nothing when none is available
                // or its location id resolves to null.
                if (!alwaysShowLocationList)
                {
                    gtEntranceData loc = GetLastAvailableOption();
                    gtSceneManager sceneManager = gtGameManager.Instance.GetGtComponent<gtSceneManager>();

                    gtLocationData locLocationData = loc != null ? sceneManager.GetLocationDataFromLocationId(loc.targetLocation) : null;
                    if (locLocationData != null)
                    {
                        ChangeScene(locLocationData);
                    }
                }
            }
		}

        protected virtual void UpdatePrefabIcon()
        {
            gtNavigationButtonTypeDefinition definition = GetTypeForButton();

            if (definition != null)
            {
                gtImage primaryIcon = ImageToUpdate;
                gtImage backingIcon = BackgroundToUpdate;

                if (primaryIcon != null && backingIcon != null)
                {
                    // The displayed sprite follows the screen's 1x/2x choice, while sprite2x
                    // always receives the 2x art.
                    if (gtScreen.Use2xAssets())
                    {
                        primaryIcon.sprite = definition.TwoxSprite;
                        backingIcon.sprite = definition.TwoxBacking;
                    }
                    else
                    {
                        primaryIcon.sprite = definition.OnexSprite;
                        backingIcon.sprite = definition.OnexBacking;
                    }

                    primaryIcon.sprite2x = definition.TwoxSprite;
                    // SetNativeSize runs after the sprite is assigned so the image takes the new
                    // sprite's size.
                    primaryIcon.SetNativeSize();

                    backingIcon.sprite2x = definition.TwoxBacking;
                    backingIcon.SetNativeSize();

                    // recolor certain elements
					this.ColourToUpdate.color = definition.theColor;
					this.SelectorToUpdate.color = definition.theColor;
                    // defaultColour keeps the colour of the type most recently applied.
                    defaultColour = definition.theColor;
           		 }
            }
            else
            {
                gtLogger.LogError("NavButton", "ButtonType definition is null, check your prefab!");
           	}
        }

        /// <summary>
        /// Counts non-null entrances with isAvailable. With excludeVarLocked true (the default) the
        /// var-lock flag is ignored; with false, only entrances where isNotVarLocked also holds are
        /// counted. Returns 0 outside play mode or when the list is null.
        /// </summary>
        protected virtual int GetNumAvailableOptions(bool excludeVarLocked = true)
        {
            if (Application.isPlaying && targetLocationNames != null)
            {
                int numAvailable = 0;

                if (targetLocationNames.Count > 0)
                {
                    for (int i = 0; i < targetLocationNames.Count; i++)
                    {
                        gtEntranceData di = targetLocationNames[i];
                        if (di != null && di.isAvailable)
                        {
                            if (excludeVarLocked || di.isNotVarLocked)
                            {
                                numAvailable++;
                            }
                        }
                    }
                }

                return numAvailable;
            }
            return 0;
        }

        /// <summary>
        /// Counts non-null entrances whose isLocked is false; unlike GetNumAvailableOptions, it
        /// also counts outside play mode.
        /// </summary>
        protected virtual int GetNumUnlockedOptions()
        {
            if (targetLocationNames != null)
            {
                int numAvailable = 0;

                if (targetLocationNames.Count > 0)
                {
                    for (int i = 0; i < targetLocationNames.Count; i++)
                    {
                        gtEntranceData di = targetLocationNames[i];
                        if (di != null && !di.isLocked)
                        {
                            numAvailable++;
                        }
                    }
                }

                return numAvailable;
            }
            return 0;
        }

        /// <summary>
        /// Returns the last qualifying entrance in list order; for example, [A available, B not, C
        /// available] gives C. With ExcludeVarLock false, only available entrances whose
        /// isNotVarLocked is false qualify. Returns null outside play mode or when nothing
        /// qualifies.
        /// </summary>
        protected virtual gtEntranceData GetLastAvailableOption(bool ExcludeVarLock = true)
        {
            if (Application.isPlaying)
            {
                gtEntranceData lastAvailLoc = null;

                for (int i = 0; i < targetLocationNames.Count; i++)
                {
                    gtEntranceData di = targetLocationNames[i];
                    if (di != null && di.isAvailable)
                    {
                        if (ExcludeVarLock || !di.isNotVarLocked)
                        {
                            lastAvailLoc = di;
                        }
                    }
                }

                return lastAvailLoc;
            }

            return null;
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// A null location only logs a warning; otherwise the scene manager starts the transition
        /// with an empty string argument.
        /// </summary>
        protected virtual void ChangeScene(gtLocationData loc)
        {
            if (loc != null)
            {
                gtSceneManager sceneManager = gtStaticComponent<gtSceneManager>.Instance;
                sceneManager.StartSceneTransition(loc, string.Empty);
            }
            else
            {
                gtLogger.LogWarning("game", "Tried to travel to an invalid Location");
            }
        }

        /// <summary>
        /// Checks the object itself, then each parent in turn, and returns the name of the first
        /// one carrying a gtMarker; returns an empty string if it reaches the root without finding
        /// one.
        /// </summary>
        protected string GetMarkerName(GameObject checkObject)
        {
            if (checkObject.GetComponent<gtMarker>() != null)
            {
                return checkObject.name;
            }
            else if (checkObject.transform.parent != null)
            {
                return GetMarkerName(checkObject.transform.parent.gameObject);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns true as soon as the project manager reports a project in any entrance's target
        /// location.
        /// </summary>
        protected bool GetButtonHasProject()
        {
            gtProjectManager projectManager = gtGameManager.Instance.GetGtComponent<gtProjectManager>();

            for (int i = 0; i < targetLocationNames.Count; i++)
            {
                if (projectManager.ProjectInScene(targetLocationNames[i].targetLocation))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as GetButtonHasProject, using the project manager's DatetInScene check.
        /// </summary>
        protected bool GetButtonHasDate()
        {
            gtProjectManager projectManager = gtGameManager.Instance.GetGtComponent<gtProjectManager>();

            for (int i = 0; i < targetLocationNames.Count; i++)
            {
                if (projectManager.DatetInScene(targetLocationNames[i].targetLocation))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Key into the location data's LocationMarkersList; Start may overwrite it with the
        /// nearest marker's name.
        /// </summary>
        public string markerName;
        #endregion

        #region Logic

        /// <summary>
        /// Linear search that returns null when no definition matches, which UpdatePrefabIcon then
        /// logs as an error.
        /// </summary>
        private gtNavigationButtonTypeDefinition GetTypeForButton(gtEntranceData.EntranceButtonTypes buttonType)
        {
            for (int i = 0; i < buttonTypesList.Length; i++)
            {
                if (buttonTypesList[i].ButtonType == buttonType)
                {
                    return buttonTypesList[i];
                }
            }

            return null;
        }
       
        /// <summary>
        /// Example: an unlocked button with one entrance that has a project and none with a date
        /// gets the PROJECT style, whatever the last available entrance's own appearance. The last
        /// available entrance is looked up before the branches, whichever branch is taken.
        /// </summary>
        protected gtNavigationButtonTypeDefinition GetTypeForButton()
        {
            gtNavigationButtonTypeDefinition type = null;

            gtEntranceData lastAvailLoc = GetLastAvailableOption();

            if (locked)
            {
                type = GetTypeForButton(gtEntranceData.EntranceButtonTypes.LOCKED);
            }
            else if (GetButtonHasDate())
            {
                type = GetTypeForButton(gtEntranceData.EntranceButtonTypes.DATE);
            }
            else if (GetButtonHasProject())
            {
                type = GetTypeForButton(gtEntranceData.EntranceButtonTypes.PROJECT);
            }
            else if (lastAvailLoc != null)
            {
                type = GetTypeForButton(lastAvailLoc.buttonAppearance);
            }
            else
            {
                // Reached when the button is unlocked, no entrance has a date or project, and no
                // entrance is available; the method then returns null.
                gtLogger.LogError("NavButton", "targetLocationName[0] was empty or null!");
            }

            return type;
        }

        #endregion
    }
}
