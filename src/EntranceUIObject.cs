/*
 * Builds and runs one travel button. One Init fills it from entrance data: it looks up the target
 * location, colours the backing for project or quest destinations and sets the label. The other
 * Init fills it for an NPC's home. Both then call RefreshCostUI, which shows the cost badges or a
 * level lock and caches the badge texts that FadeIn and FadeOut tween. ClickOption opens an
 * external link or the Customization screen, visits an NPC home, or pays for a scene transition
 * that may route through an air-travel scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntranceUIObject : pellaNo.Objects.gtBehaviour
{
    /// <summary>
    /// Set only by the entrance Init. It stays null for NPC-home buttons, and ClickOption uses that
    /// to tell the two kinds apart.
    /// </summary>
    private pellaNo.Objects.gtEntranceData entranceObject;
    /// <summary>
    /// Set only by the NPC Init. While it is non-null, RefreshCostUI hides every cost badge.
    /// </summary>
    private NPC homeNpc;
    public pellaNo.Objects.gtLocationData LocationData => locationData;
    private pellaNo.Objects.gtLocationData locationData;

    public pellaNo.UI.gtUIText optionText;
    public RectTransform   cashCost;
    public RectTransform starsCost;
    public RectTransform energyCost;

    public GameObject headerContainer;
    public pellaNo.UI.gtUIText headerText;

    public GameObject levelContainer;
    public pellaNo.UI.gtUIText levelText;

    /// <summary>
    /// RefreshCostUI reads these from child index 1 of each badge, so they stay null until a badge
    /// with at least two children has been shown.
    /// </summary>
    pellaNo.UI.gtUIText cashCostText;
    pellaNo.UI.gtUIText starsCostText;
    pellaNo.UI.gtUIText energyCostText;

    /// <summary>
    /// Negative, so badges step leftwards. It is both the spacing between badges and the first
    /// badge's inset from the anchor.
    /// </summary>
    static int costObjectGap = -10;
    /// <summary>
    /// Set by either Init. ClickOption requires it before an NPC-home visit or a scene transition.
    /// </summary>
    bool initialized = false;

    [SerializeField] Color defaultOptionColor = Color.white;
    [SerializeField] Color projectBackingColor = Color.green;

    [SerializeField] pellaNo.UI.gtImage optionBacking = null;
    [SerializeField] GameObject lockedBacking = null;

    public void Init(pellaNo.Objects.gtEntranceData ent)
    {
        // A null entrance leaves the button untouched: no text, no initialized flag and no
        // RefreshCostUI call.
        if (ent != null) {
            entranceObject = ent;
            locationData = GameManager.Instance.GetGtComponent<SceneManager>().GetLocationDataFromLocationId(entranceObject.targetLocation);

            // Fill in option name
            if (optionText != null && locationData != null) {
                var proMan = GameManager.Instance.GetGtComponent<ProjectManager>();
                var varTable = GameManager.Instance.GetGtComponent<VariableTable>();

                var auditionProject = proMan.GetAuditionProjectForScene(entranceObject.targetLocation);
                var actualProj = proMan.GetProjectInstanceForScene(entranceObject.targetLocation);

                string projName = string.Empty;

                // The backing is reset to the default colour each time, then any of the cases
                // below can switch it to the project colour.
                optionBacking.Colour = defaultOptionColor;

                // An audition project for the target takes precedence over a running project
                // instance. Either one supplies its title, falling back to its project name when
                // the title is empty.
                if (auditionProject != null) {              
                    optionBacking.Colour = projectBackingColor;

                    // Check for valid title
                    projName = auditionProject.ProjectTitle;

                    // Default to name of project to avoid issues with name lookups
                    if (string.IsNullOrEmpty(projName)) {
                        projName = auditionProject.ProjectName;
                    }
                }
                else if (actualProj != null) {
                    optionBacking.Colour = projectBackingColor;

                    projName = actualProj.ProjectTitle;

                    if (string.IsNullOrEmpty(projName)) {
                        projName = actualProj.ProjectDefinition.ProjectName;
                    }
                }

                string closestQuestSceneName = GameManager.Instance.GetGtComponent<SceneManager>().GetNameOfClosestLocationToGoal();

                // The location closest to the current goal is highlighted as well, even when no
                // project points there.
                if (closestQuestSceneName == locationData.UniqueId) {
                    optionBacking.Colour = projectBackingColor;
                }

                // With no project name, project_name keeps whatever value the table already held.
                if (!string.IsNullOrEmpty(projName)) {
                    varTable.SetString("project_name", projName);
                }

                string newString = locationData.label;

                // Truncation runs on the raw label before FillInString, so the 25-character limit
                // counts unexpanded text. A 30-character label becomes its first 25 characters
                // plus "...", 28 in all.
                if (newString.Length > 25) {
                    newString = newString.Remove(25) + "...";
                }

                optionText.SetText(varTable.FillInString(newString));
            } else if (entranceObject.targetLocation == "Link" || entranceObject.targetLocation == "Wardrobe") {
                optionText.SetText(entranceObject.buttonText);
            } else {
                optionText.SetText(">>> INVALID LOCATION <<<"); // Strictly for debugging if there is an issue with the entrance
            }

            initialized = true;
        }
        else {
            return;
        }

        RefreshCostUI();
    }

    public void Init(NPC npc)
    {
        homeNpc = npc;

        // Calculate location
        locationData = GameManager.Instance.GetGtComponent<SceneManager>().GetLocationDataFromLocationId(npc.HomeLocationId);

        // Set name
        optionText.SetText(string.Format("{0}'s place", npc.FirstName));

        initialized = true;

        // Because homeNpc is now set, this call hides every cost badge.
        RefreshCostUI();
    }

    /// <summary>
    /// NPC-home buttons travel and return here at once, because entranceObject is only set by the other Init.
    /// </summary>
    public void ClickOption()
    {
        if (entranceObject == null) {
            // All three must hold; otherwise the click is silently ignored.
            if (homeNpc != null && locationData != null && initialized) {
                GameManager.Instance.GetGtComponent<HomeManager>().GoToNpcHomeScene(homeNpc, locationData);
            }
            return;
        }

        // Link entrances log an analytics event with the player's data and current level, then
        // hand the entrance's androidLink to Application.OpenURL.
        if (entranceObject.targetLocation == "Link") {
            string linkToGo = string.Empty;	
            linkToGo = entranceObject.androidLink;
            var analyticsMan = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            var customParams = new System.Collections.Generic.Dictionary<string, object>();
            analyticsMan.AddPlayerData(customParams);
            analyticsMan.LogEvent(

                //category
                "w_ctr_storef_web",

                //action
                "ECO",

                //label
                "BRAND",

                //value
                null,

                //level
                GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel,

                //segment
                0,

                //customparams
                customParams
            );
            Application.OpenURL(linkToGo);
            return;
        }

        // Wardrobe entrances log a similar event and open the Customization screen with the
        // entrance's wardrobeLink instead of changing scene.
        if (entranceObject.targetLocation == "Wardrobe") {
            var analyticsMan = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            var customParams = new System.Collections.Generic.Dictionary<string, object>();
            analyticsMan.AddPlayerData(customParams);
            analyticsMan.LogEvent(

                //category
                "w_ctr_storef_cstore",

                //action
                "ECO",

                //label
                "BRAND",

                //value
                null,

                //level
                GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel,

                //segment
                0,

                //customparams
                customParams
            );
            GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Customization", entranceObject.wardrobeLink);
            return;
        }

        // Ordinary entrances need resolved location data and an initialized button; otherwise
        // nothing happens.
        if (locationData != null && initialized) {
            var sceneMan = GameManager.Instance.GetGtComponent<SceneManager>();

            // homeNpc is non-null here only if the NPC Init also ran on this object, and that
            // visit skips every cost and lock check.
            if (homeNpc != null) {
                GameManager.Instance.GetGtComponent<HomeManager>().GoToNpcHomeScene(homeNpc, locationData);
            } else if (!entranceObject.isLocked) {
                var popupMan = GameManager.Instance.GetGtComponent<PopupManager>();
                // Costs are checked in the order cash, gems, energy. The first shortfall shows a
                // popup and ends the click before anything is spent.
                if (!GameManager.Instance.CheckCost("cash", entranceObject.softCost)) {
                    popupMan.PopupNotEnoughCurrency("cash", entranceObject.softCost);
                    return;
                }

                if (!GameManager.Instance.CheckCost("gems", entranceObject.hardCost)) {
                    popupMan.PopupNotEnoughCurrency("gems", entranceObject.hardCost);
                    return;
                }

                if (!GameManager.Instance.CheckCost("energy", entranceObject.engeryCost)) {
                    popupMan.PopupNotEnoughCurrency("energy", entranceObject.engeryCost);
                    return;
                }

                // Air-travel entrances are checked for funds, but nothing is spent or logged here.
                // For other entrances each non-zero cost is spent. Cash and gems also log a
                // currency sink tagged with the location id; energy does not.
                if (entranceObject.buttonAppearance != pellaNo.Objects.gtEntranceData.EntranceButtonTypes.AIR_TRAVEL) {
                    if (entranceObject.softCost > 0) {
                        GameManager.Instance.SpendCost("cash", entranceObject.softCost);
                        GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(entranceObject.softCost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.SC_SINK, entranceObject.locationId, "Travel");
                    }

                    if (entranceObject.hardCost > 0) {
                        GameManager.Instance.SpendCost("gems", entranceObject.hardCost);
                        GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(entranceObject.hardCost, Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, entranceObject.locationId, "Travel");
                    }

                    if (entranceObject.engeryCost > 0) {
                        GameManager.Instance.SpendCost("energy", entranceObject.engeryCost);
                    }
                }

                // Air travel should be used as intermediary scene when traveling between locations (for loading screen purposes)
                if (entranceObject.buttonAppearance == pellaNo.Objects.gtEntranceData.EntranceButtonTypes.AIR_TRAVEL) {
                    // PrepForAirTravel receives the real destination, the entrance and the current
                    // scene's user-facing name. The transition below then targets the AirTravel
                    // location built on the next line.
                    sceneMan.PrepForAirTravel(locationData, entranceObject, pellaNo.GameSystems.gtLocation.CurrentLocation.Data.UserFacingSceneName);
                    locationData = new pellaNo.Objects.gtLocationData("AirTravel", "AirTravel", "Air Travel", true);
                }

                // npc_home is emptied in the variable table before every non-NPC transition.
                GameManager.Instance.GetGtComponent<VariableTable>().SetString("npc_home", string.Empty);
                sceneMan.StartSceneTransition(locationData);
            } else {
                // A locked entrance only shows this popup; no cost is checked or spent.
                string title = "Locked!";
                string body = "Sorry, you can't go there now. Try completing more quests or leveling up!";

                GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(title, body, "ok", iconName : "popup_lock");
            }
        }
    }

    public void FadeOut(float animationTime = 0)
    {
        // Only the backing tween carries the callback, so OnFinishClosing destroys the whole
        // button when the backing fade ends.
        pellaNo.gtTweener.AddTween(GetComponent<pellaNo.UI.gtImage>(), animationTime).TweenAlpha(0).WithCallback(OnFinishClosing, null); // Fade out backing
        pellaNo.gtTweener.AddTween(optionText, animationTime).TweenAlpha(0); // Fade out text

        // Hidden badges are skipped. The text fields tweened here are the ones RefreshCostUI
        // cached.
        if (cashCost.gameObject.activeInHierarchy) {
            pellaNo.gtTweener.AddTween(cashCost.GetComponent<pellaNo.UI.gtImage>(), animationTime).TweenAlpha(0); // Fade out currency background
            pellaNo.gtTweener.AddTween(cashCostText, animationTime).TweenAlpha(0); // Fade out currency text
        }

        if (energyCost.gameObject.activeInHierarchy) {
            pellaNo.gtTweener.AddTween(energyCost.GetComponent<pellaNo.UI.gtImage>(), animationTime).TweenAlpha(0); // Fade out energy background
            pellaNo.gtTweener.AddTween(energyCostText, animationTime).TweenAlpha(0); // Fade out energy text
        }

        if (starsCost.gameObject.activeInHierarchy) {
            pellaNo.gtTweener.AddTween(starsCost.GetComponent<pellaNo.UI.gtImage>(), animationTime).TweenAlpha(0); // Fade out star background
            pellaNo.gtTweener.AddTween(starsCostText, animationTime).TweenAlpha(0); // Fade out star text
        }
    }

    public void FadeIn(float animationTime = 0)
    {
        // Mirrors FadeOut toward full alpha, but with no callback, so the button stays alive.
        pellaNo.gtTweener.AddTween(GetComponent<pellaNo.UI.gtImage>(), animationTime).TweenAlpha(1); // fade in backing
        pellaNo.gtTweener.AddTween(optionText, animationTime).TweenAlpha(1); // fade in text

        if (cashCost.gameObject.activeInHierarchy) {
            pellaNo.gtTweener.AddTween(cashCost.GetComponent<pellaNo.UI.gtImage>(), animationTime).TweenAlpha(1); // fade in currency backing
            pellaNo.gtTweener.AddTween(cashCostText, animationTime).TweenAlpha(1); // fade in currency text
        }

        if (energyCost.gameObject.activeInHierarchy) {
            pellaNo.gtTweener.AddTween(energyCost.GetComponent<pellaNo.UI.gtImage>(), animationTime).TweenAlpha(1); // fade in energy backing
            pellaNo.gtTweener.AddTween(energyCostText, animationTime).TweenAlpha(1); // fade in energy text
        }

        if (starsCost.gameObject.activeInHierarchy) {
            pellaNo.gtTweener.AddTween(starsCost.GetComponent<pellaNo.UI.gtImage>(), animationTime).TweenAlpha(1); // fade in star backing
            pellaNo.gtTweener.AddTween(starsCostText, animationTime).TweenAlpha(1); // fade in star text
        }
    }

    public void RefreshCostUI()
    {
        // NPC-home buttons hide all costs and leave the level badge and locked backing as they
        // were.
        if (homeNpc != null) {
            cashCost.gameObject.SetActive(false);
            starsCost.gameObject.SetActive(false);
            this.energyCost.gameObject.SetActive(false);
            return;
        }

        // Below the entrance's minimum level, the costs give way to a level badge and the locked
        // backing. For minLevel 5 the badge reads LVL5.
        if (GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel < entranceObject.minLevel) {
            cashCost.gameObject.SetActive(false);
            starsCost.gameObject.SetActive(false);
            this.energyCost.gameObject.SetActive(false);

            levelContainer.SetActive(true);
            levelText.SetText("LVL" + entranceObject.minLevel);

            lockedBacking.SetActive(true);
            return;
        }

        levelContainer.SetActive(false);
        lockedBacking.SetActive(false);

        int softCost = entranceObject.softCost;
        int hardCost = entranceObject.hardCost;
        int energyCost = entranceObject.engeryCost;

        // offset counts the badges already shown. Visible badges therefore pack from the right in
        // the order cash, energy, stars, with no gaps for hidden ones.
        int offset = 0;

        // The implicit bool test is Unity's null-or-destroyed check, so a missing badge is
        // skipped.
        if (softCost != 0 && cashCost) {
            cashCost.gameObject.SetActive(true);
            // x = (-width + gap) * offset + gap. With a width of 60 and a gap of -10, the first
            // shown badge sits at -10, the second at -80 and the third at -150.
            cashCost.anchoredPosition = new Vector2((-cashCost.sizeDelta.x + costObjectGap) * offset + costObjectGap,
                                                        cashCost.anchoredPosition.y);

            if (cashCost.childCount >= 2) {
                cashCostText = cashCost.GetChild(1).GetComponent<pellaNo.UI.gtUIText>();
            }

            if (cashCostText) {
                cashCostText.SetText(softCost.ToString());
            }

            ++offset;
        } else if (cashCost) {
            cashCost.gameObject.SetActive(false);
        }

        // The local energyCost shadows the field. That is why the badge is written this.energyCost
        // and the bare name means the amount.
        if (energyCost != 0 && this.energyCost) {
            this.energyCost.gameObject.SetActive(true);
            this.energyCost.anchoredPosition = new Vector2((-this.energyCost.sizeDelta.x + costObjectGap) * offset + costObjectGap,
                                                            this.energyCost.anchoredPosition.y);

            if (this.energyCost.childCount >= 2) {
                energyCostText = this.energyCost.GetChild(1).GetComponent<pellaNo.UI.gtUIText>();
            }

            if (energyCostText) {
                energyCostText.SetText(energyCost.ToString());
            }

            ++offset;
        } else if (this.energyCost) {
            this.energyCost.gameObject.SetActive(false);
        }

        // Stars is placed last, so offset is not advanced after it.
        if (hardCost != 0 && starsCost) {
            starsCost.gameObject.SetActive(true);
            starsCost.anchoredPosition = new Vector2((-starsCost.sizeDelta.x + costObjectGap) * offset + costObjectGap,
                                                            starsCost.anchoredPosition.y);

            if (starsCost.childCount >= 2) {
                starsCostText = starsCost.GetChild(1).GetComponent<pellaNo.UI.gtUIText>();
            }
            if (starsCostText) {
                starsCostText.SetText(hardCost.ToString());
            }
        } else if (starsCost) {
            starsCost.gameObject.SetActive(false);
        }
    }

    public void SetHeaderText(string text)
    {
        // The container is hidden for null or empty text, but the text is still set.
        headerContainer.SetActive(!string.IsNullOrEmpty(text));
        headerText.SetText(text);
    }

    /// <summary>
    /// FadeOut's tween callback; the event argument is not used.
    /// </summary>
    void OnFinishClosing(pellaNo.gtEvent e)
    {
        Destroy(gameObject);
    }
}
