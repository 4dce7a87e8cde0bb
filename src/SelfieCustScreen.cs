/*
 * Runs the selfie customization screen. Awake groups every customization option by type, the
 * category toggles open one option list at a time, and selections, purchases, drags, clicks and
 * pinches on the preview go to the selfie engine. The flow has two stages. First the player picks
 * options. HandleNextButtonPressed then checks levels and payment before showing the text field,
 * and on the next press posts through a share or project-complete popup. One coroutine handle,
 * contentListsAnimCoroutine, serializes list animations, and toggles and cell taps are ignored
 * while it is set. The "SelfieTutDone" variable and the tutorial flag change how back, close and
 * next behave.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo.Core;

/// <summary>
/// Screen controller; its list animations are driven by Mecanim events on contentListAnimator, and
/// its bottom HUD button is rebound whenever the text stage changes.
/// </summary>
public class SelfieCustScreen : UISceneScreen
{
	/// <summary>
	/// Mecanim event names. Each animation coroutine registers a callback for one of these before
	/// firing the matching trigger, then polls until the event arrives.
	/// </summary>
	private const string AnimEventClosed = "Closed";
	private const string AnimEventOpened = "Opened";
	private const string AnimEventLeftShown = "LeftShown";
	private const string AnimEventRightShown = "RightShown";

	/// <summary>
	/// Animator triggers. SlideUpKrew replaces SlideUp when the KrewVIP list opens, and
	/// SlideLeft/SlideRight move the NPC emotions list in and out.
	/// </summary>
	private const string AnimTriggerSlideDown = "SlideDown";
	private const string AnimTriggerSlideUp = "SlideUp";
	private const string AnimTriggerSlideUpKrew = "SlideUpKrew";
	private const string AnimTriggerSlideLeft = "SlideLeft";
	private const string AnimTriggerSlideRight = "SlideRight";

	/// <summary>
	/// Variable-table key whose string is parsed as a double for the fame shown in the share popup;
	/// OnDestroy removes it.
	/// </summary>
	public const string OpenSelfieFameVar = "open_selfie_fame";

	/// <summary>
	/// Bottom HUD labels: Next during option selection, Done once the text field is active.
	/// </summary>
	private const string NextText = "Next";
	private const string DoneText = "Done";

	#region Private Enum Data

	/// <summary>
	/// Payload for HandleUIOpenEvent. A non-null projInstance sends submission to the
	/// project-complete popup instead of the plain share popup.
	/// </summary>
	public class Data
	{
		public gtProjectManager.ProjectInstance projInstance;
		public string selfieText;
	}

	#endregion

	[SerializeField] private RawImage selfiePreview = null;
	/// <summary>
	/// A button's index in this array is cast straight to CustType in ToggleCategory and HideList,
	/// so the array order must follow the enum values.
	/// </summary>
	[SerializeField] private gtToggle[] categoryButtons = null;
	/// <summary>
	/// Three list builders: general options, Krew VIPs, and the NPC emotions of the chosen VIP; all
	/// three are wired up in Start.
	/// </summary>
	[SerializeField] private SelfieCustListItemCreator optionsItemCreator = null;
	[SerializeField] private SelfieCustListItemCreator krewVipItemCreator = null;
	[SerializeField] private SelfieCustListItemCreator npcEmotionsItemCreator = null;
	[SerializeField] private RectTransform optionCellsParent = null;
	[SerializeField] private RectTransform krewVipCellsParent = null;
	[SerializeField] private InputField textField = null;
	[SerializeField] private MecanimController contentListAnimator = null;

	/// <summary>
	/// Category whose list is open, or null when none. Back, click and drag handlers use it to
	/// decide whether input goes to the list or to the preview.
	/// </summary>
	private SelfieCustDataSource.CustType? currentlySelectedType;
	/// <summary>
	/// True between the end of ShowNPCEmotionsList and the end of HideNPCEmotionsList; purchase
	/// handling uses it to pick which selection handler re-applies the bought option.
	/// </summary>
	private bool isNpcEmotionsListVislble;
	/// <summary>
	/// Non-null while a list animation runs. Each animation coroutine clears it when it finishes,
	/// and ToggleCategory and both cell handlers return early while it is set.
	/// </summary>
	private Coroutine contentListsAnimCoroutine;
	private EventTrigger selfiePreviewEventTrigger;
	/// <summary>
	/// Built once in Awake with one entry per CustType value, so indexing by any category finds a
	/// list, possibly empty.
	/// </summary>
	private Dictionary<SelfieCustDataSource.CustType, List<ISelfieCustData>> categorizedCustOptions;

	/// <summary>
	/// Pointers currently down on the preview: added on pointer down, removed on pointer up. Two or
	/// more switches the drag handlers into pinch mode.
	/// </summary>
	private List<PointerEventData> touches = new List<PointerEventData>();
	/// <summary>
	/// Distance between the first two touches at the previous pinch step, seeded when the second
	/// finger goes down.
	/// </summary>
	private float pinchPreviousDistance;

	// Private Variables (cached references)
	private GameManager gameManager;
	private SelfieEngine selfieEngine;
	private PopupManager popupManager;
	private SelfieCustDataSource selfieDataSource;
	private Player player;
	private VariableTable varTable;

	// Data objects
	private Data screenData;

	/// <summary>
	/// Caches manager components and builds the per-category option lists. It also numbers the
	/// category cells and subscribes to the canvas open event, which starts the headshot wait.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		gameManager = GameManager.Instance;
		selfieEngine = gameManager.GetGtComponent<SelfieEngine>();
		popupManager = gameManager.GetGtComponent<PopupManager>();
		selfieDataSource = gameManager.GetGtComponent<SelfieCustDataSource>();
		player = GameManager.Instance.GetGtComponent<Player>();
		varTable = GameManager.Instance.GetGtComponent<VariableTable>();

		// Build a Dictionary that categorizes the loaded customization list
		List<ISelfieCustData> allOptions = null;
		// Without a data source the dictionary is still filled with empty lists, so later lookups
		// do not fail on a missing key.
		if (selfieDataSource != null)
		{
			allOptions = selfieDataSource.AllCustOptions;
		}
		else
		{
			// Use an empty list for the editor (splash only)
			allOptions = new List<ISelfieCustData>();
		}

		// FindAll runs its predicate at once, so capturing the loop variable i is safe. Every enum
		// value gets a key, with an empty list when no option has that type.
		SelfieCustDataSource.CustType[] categories = (SelfieCustDataSource.CustType[])Enum.GetValues(typeof(SelfieCustDataSource.CustType));
		categorizedCustOptions = new Dictionary<SelfieCustDataSource.CustType, List<ISelfieCustData>>(categories.Length);
		for (int i = 0; i < categories.Length; i++)
		{
			categorizedCustOptions[categories[i]] = allOptions.FindAll((ISelfieCustData option) => option.OptionType == categories[i]);
		}

		// Cache unresolved components
		selfiePreviewEventTrigger = selfiePreview.GetComponent<EventTrigger>();
		// Each category cell gets its button index, the same number ToggleCategory later casts to
		// CustType.
		for (int i = 0; i < categoryButtons.Length; i++)
		{
			gtToggle toggle = categoryButtons[i];
			SelfieCustCategoryCell cell = toggle.GetComponent<SelfieCustCategoryCell>();
			if (cell != null)
			{
				cell.Init(i);
			}
		}

		// Hook to the Canvas open event.
		gtCanvas canvas = GetComponent<gtCanvas>();
		// Fires on every open, including reopening after an overlaying canvas closes, so
		// WaitForHeadshotComplete can run more than once.
		canvas.OnStartOpen += OnCanvasOpen;
	}

	/// <summary>
	/// Gives each list builder the data source, engine and callbacks. The emotions list routes taps
	/// to HandleNPCEmotionSelected; the other two share HandleOptionCellSelected. Then it sets the
	/// HUD button to Next.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		optionsItemCreator.SetUp(selfieDataSource, selfieEngine, HandleOptionCellSelected, HandleOptionPurchased);
		krewVipItemCreator.SetUp(selfieDataSource, selfieEngine, HandleOptionCellSelected, HandleOptionPurchased);
		npcEmotionsItemCreator.SetUp(selfieDataSource, selfieEngine, HandleNPCEmotionSelected, HandleOptionPurchased);

		UpdateBottomHudOkButton();
	}

	#region MonoBehaviour

	/// <summary>
	/// Turns the engine off, resets its state, unsubscribes the buy handler, removes the fame
	/// variable and hides the shared bottom HUD OK button.
	/// </summary>
	private void OnDestroy()
	{
		if (selfieEngine != null)
		{
			selfieEngine.SetActive(false);
			selfieEngine.engineState = SelfieEngine.State.None;
			selfieEngine.OnBuyButtonPressed -= HandleOptionPurchased;
		}

		varTable.RemoveString(OpenSelfieFameVar);

		BottomHUD.UpdateOkButton(false, "OK");
	}

	private void OnCanvasOpen()
	{
		StartCoroutine(WaitForHeadshotComplete());
	}

	/// <summary>
	/// Keeps the preview black while the engine is in Headshot state, then switches it to Selfie
	/// and shows its texture. It rebinds the buy event and, during the tutorial, forces a VIP and
	/// jumps to text entry. Finally it fades the preview to white.
	/// </summary>
	private IEnumerator WaitForHeadshotComplete()
	{
		while (selfieEngine.engineState == SelfieEngine.State.Headshot)
		{
			selfiePreview.color = Color.black;
			yield return null;
		}
		selfieEngine.engineState = SelfieEngine.State.Selfie;
		selfiePreview.texture = selfieEngine.SelfieTexture;

		// The canvas opens again when a canvas screen over it closes: one subscription only.
		selfieEngine.OnBuyButtonPressed -= HandleOptionPurchased;
		selfieEngine.OnBuyButtonPressed += HandleOptionPurchased;
		selfieEngine.SetActive(true);

		// Both the global tutorial flag and the selfie-specific flag must be unset for the
		// tutorial branch to run.
		int tutDone = varTable.GetValue("SelfieTutDone");

		if (!GameManager.Instance.IsTutorialDone && tutDone != 1)
		{
			// Picks the VIP matching the tutorial choice stored on the data source. It is
			// purchased without a cost check, selected and shown, and only the first match is
			// used.
			List<ISelfieCustData> krewVIPs = categorizedCustOptions[SelfieCustDataSource.CustType.KrewVIP];
			foreach (ISelfieCustData data in krewVIPs)
			{
				KrewVipData kVData = data as KrewVipData;

				//Force VIP puchase and show
				if ((selfieDataSource.TutChoseDordania && data.Id == "kendall_style01") || (selfieDataSource.TutChoseSyvania && data.Id == "kylie_style01"))
				{
					selfieDataSource.PurchaseOption(data);
					selfieEngine.SetVIPSelected(kVData);
					selfieEngine.ShowVIP(kVData, false);
					break;
				}
			}

			selfieEngine.Select(null);
			AdvanceToTextEntryStage();
		}

		// Fades from the current color (black if the headshot loop ran) to white over 0.5 s. For
		// example, 0.25 s in, the lerp factor is 0.5.
		float animElapsedTime = 0f;
		float totalAnimTime = .5f;
		Color fadeFromColour = selfiePreview.color;

		while (animElapsedTime < totalAnimTime)
		{
			selfiePreview.color = Color.Lerp(fadeFromColour, Color.white, (animElapsedTime / totalAnimTime));
			animElapsedTime += Time.deltaTime;
			yield return null;
		}

		// The loop can stop before the factor reaches 1, so white is set explicitly at the end.
		selfiePreview.color = Color.white;

	}

	#endregion

	#region Events / Callbacks

	public override string ScreenName
	{
		get { return "Selfie"; }
	}

	/// <summary>
	/// Stores the open payload. If data is not a Data instance, screenData is null and submission
	/// later takes the plain share path.
	/// </summary>
	protected override void HandleUIOpenEvent(object data)
	{
		base.HandleUIOpenEvent(data);

		screenData = data as Data;
		if (screenData != null)
		{
			textField.text = screenData.selfieText;
		}
	}

	/// <summary>
	/// Outside the tutorial, asks before discarding. Discard shuts down and hides item callouts;
	/// cancel calls CancelShutdown. During the tutorial CancelShutdown is called directly, so the
	/// screen stays open.
	/// </summary>
	protected override void HandleUICloseEvent(string openingScreen = "")
	{
		int tutDone = varTable.GetValue("SelfieTutDone");

		if (GameManager.Instance.IsTutorialDone || tutDone == 1)
		{
			popupManager.PopupAlert("WHOOPS!", "Your selfie is not complete. Discard anyway?", "discard", "cancel",
				(Alert popup) =>
				{
					Shutdown();
					DeactivateItemCallouts();
				},
				(Alert popup) => CancelShutdown());
		}
		else
		{
			CancelShutdown();
		}
	}

	/// <summary>
	/// Another canvas screen may have rebound the shared bottom HUD button, so it is reapplied when
	/// that screen closes.
	/// </summary>
	public override void OnUICanvasScreenClosed(string canvasScreenName)
	{
		base.OnUICanvasScreenClosed(canvasScreenName);

		UpdateBottomHudOkButton();
	}

	#endregion

	#region UI / User Actions

	/// <summary>
	/// Back steps out one level at a time: an open list closes first, then text entry returns to
	/// option selection, and only after that does the screen try to close.
	/// </summary>
	public void HandleBackButtonPressed()
	{
		if (currentlySelectedType != null)
		{
			// Close Any Open Lists
			HideList();
		}
		else if (textField.gameObject.activeSelf)
		{
			// If in the text entry mode then return to selfie pose selection state
			int tutDone = varTable.GetValue("SelfieTutDone");

			// While the selfie tutorial is unfinished the text stage cannot be left; a hint popup
			// is shown instead.
			if (!GameManager.Instance.IsTutorialDone && tutDone != 1)
			{
				popupManager.PopupSimple("Take a Selfie", "Tap the 'Done' button to take your selfie. ", "ok", null, "popup_generic");
			}
			else
			{
				// Hides the text field, switches the HUD label back to Next and re-enables preview
				// input, which AdvanceToTextEntryStage had disabled.
				textField.gameObject.SetActive(false);
				UpdateBottomHudOkButton();
				selfiePreviewEventTrigger.enabled = true;
			}
		}
		else
		{
			// Post to Cancel Selfie
			HandleUICloseEvent();
		}
	}

	/// <summary>
	/// Android back button follows the same steps as the on-screen back button.
	/// </summary>
	public override void AndroidClose()
	{
		HandleBackButtonPressed();
	}

	/// <summary>
	/// Called either when the Done button is pressed in the text area or the OK button is pressed in
	/// the main selection area.
	/// </summary>
	public void HandleNextButtonPressed()
	{
		// Cannot "Next" button without a selfie engine
		if (selfieEngine.engineState != SelfieEngine.State.Selfie)
		{
			// Does nothing until WaitForHeadshotComplete has moved the engine to Selfie state.
			return;
		}

		// The profanity check applies only in the text stage; a hit stops the submission before
		// the engine is touched.
		if (textField.gameObject.activeSelf)
		{
			bool containsProfanity = gtStringManager.Instance.DoesStringContainProfanity(textField.text);
			if (containsProfanity)
			{
				popupManager.PopupSimple("Whoops!", "Looks like your text contains profanity. Please change your text and try again.", "ok", null, "popup_generic");
				return;
			}
		}

		selfieEngine.Select();

		// Submit Selfie when ready
		if (textField.gameObject.activeSelf)
		{
			// Without a project instance the selfie is shared with the fame value from the
			// variable table. With one, the project-complete popup also completes the pending
			// project on confirmation.
			if (screenData == null || screenData.projInstance == null)
			{
				double fameAmount = 0;
				// If the variable is missing or not numeric, TryParse leaves fameAmount at 0.
				double.TryParse(varTable.GetString(SelfieCustScreen.OpenSelfieFameVar), out fameAmount);

				popupManager.PopupSelfie("READY?", "Share your selfie! Tap \"ok\" to post to your feed, and tap \"share it!\" to also share on your social networks.", textField.text, fameAmount, (SelfieSharePopup popup) =>
				{
					QuestManager questMgr = gameManager.GetGtComponent<QuestManager>();
					questMgr.Data.GoalProgressCheck(gtHelpers.Hash("selfie"));

					// Update tut state
					if (!GameManager.Instance.IsTutorialDone)
					{
						// The share confirmation marks the selfie tutorial done, which unlocks
						// back and discard on later visits.
						varTable.SetValue("SelfieTutDone", 1);
					}
				},
				(SelfieSharePopup popup) =>
				{
					UpdateBottomHudOkButton();
				});
			}
			else
			{
				popupManager.PopupProjectComplete(textField.text, (SelfieSharePopup popup) =>
				{
					QuestManager questMgr = gameManager.GetGtComponent<QuestManager>();
					questMgr.Data.GoalProgressCheck(gtHelpers.Hash("selfie"));
					gameManager.GetGtComponent<ProjectManager>().CompletePendingProject();
				}, null, screenData.projInstance);
			}

			// After posting outside the tutorial, the screen returns to option selection. During
			// the tutorial the text field stays up.
			int tutDone = varTable.GetValue("SelfieTutDone");

			if (GameManager.Instance.IsTutorialDone || tutDone == 1)
			{
				textField.gameObject.SetActive(false);
				selfiePreviewEventTrigger.enabled = true;
			}
		}
		else
		{
			// Check to see if the player may use their selfie options
			if (CanUseAllSelectedOptions())
			{
				AdvanceToTextEntryStage();
			}
		}
	}

	/// <summary>
	/// Maps the pressed toggle to a category by its array index; for example, the button at index 2
	/// toggles (CustType)2. The toggle is forced back off while the engine is not ready.
	/// </summary>
	public void ToggleCategory(gtToggle button)
	{
		// Cannot toggle any category buttons without a selfie engine
		if (selfieEngine.engineState != SelfieEngine.State.Selfie)
		{
			button.isOn = false;
			return;
		}

		int categoryId = Array.IndexOf(categoryButtons, button);
		if (categoryId < 0)
		{
			gtLogger.LogError("Button not managed by the SelfieCustScreen! - " + button.name);
			return;
		}
		ToggleCategory((SelfieCustDataSource.CustType)categoryId);
	}

	///<summary>
	/// Closes the currently open content list, if any, and releases its category button.
	///</summary>
	public void HideList()
	{
		// Calling ToggleCategory with the open category clears currentlySelectedType and starts
		// the slide-down, then the button's visual state is released.
		if (currentlySelectedType != null)
		{
			SelfieCustDataSource.CustType currType = (SelfieCustDataSource.CustType)currentlySelectedType;
			ToggleCategory(currType);
			categoryButtons[(int)currType].isOn = false;
		}
	}

	///<summary>
	/// Slides the NPC emotions list back out.
	///</summary>
	public void HideSecondaryList()
	{
		// Starts the slide-right animation and stores the handle, which blocks list input until it
		// ends.
		contentListsAnimCoroutine = StartCoroutine(HideNPCEmotionsList());
	}

	#endregion

	#region Helper Functions

	/// <summary>
	/// Toggles a specific content category list open or closed. Only one category is open at a time.
	/// </summary>
	/// <param name="category">Category.</param>
	private void ToggleCategory(SelfieCustDataSource.CustType category)
	{
		// Ignores toggles while any list animation is running, so two animations never overlap.
		if (contentListsAnimCoroutine != null)
		{
			return;
		}

		bool isAMagazineBG = IsMagazineBG();

		// Refuses chat when the selected VIP disables it, and refuses chat, Krew and stickers on a
		// magazine background. The popup's OK releases the toggle.
		if (DoesVIPDisableChat(category) || (isAMagazineBG && category == SelfieCustDataSource.CustType.Chat) ||
			(isAMagazineBG && category == SelfieCustDataSource.CustType.KrewVIP) || (isAMagazineBG && category == SelfieCustDataSource.CustType.Sticker))
		{
			// Default message for the VIP-disables-chat case; the branches below replace it for
			// the magazine-background cases.
			string errorMessage = "Sorry, chat bubbles can't be used with some people.";

			if (isAMagazineBG && category == SelfieCustDataSource.CustType.Chat)
			{
				errorMessage = "Sorry, chat bubbles can't be used with some backgrounds.";
			}
			else if (isAMagazineBG && category == SelfieCustDataSource.CustType.KrewVIP)
			{
				errorMessage = "Sorry, krew members can't be used with some backgrounds.";
			}
			else if (isAMagazineBG && category == SelfieCustDataSource.CustType.Sticker)
			{
				errorMessage = "Sorry, stickers can't be used with some backgrounds.";
			}

			popupManager.PopupSimple("Whoops!", errorMessage, "OK", (SimplePopup a) => categoryButtons[(int)category].isOn = false, "popup_generic");
			return;
		}

		// Pressing the open category closes it; any other category opens. The flag tells
		// ShowContentLists to slide the previous list down first.
		if (currentlySelectedType == category)
		{
			currentlySelectedType = null;
			contentListsAnimCoroutine = StartCoroutine(HideContentLists());
		}
		else
		{
			contentListsAnimCoroutine = StartCoroutine(ShowContentLists(category, currentlySelectedType.HasValue));
			// ShowContentLists takes the category as a parameter, so setting the field after
			// starting the coroutine does not change what it shows.
			currentlySelectedType = category;
		}
	}

	/// <summary>
	/// Callback used by individual cells when clicked. This should typically select a customization option
	/// and as necessary trigger opening a secondary option list for NPC Emotions.
	/// </summary>
	/// <param name="selectedCell">Selected cell.</param>
	private void HandleOptionCellSelected(SelfieCustOptionCell selectedCell)
	{
		// Applies a tapped option. A VIP tap keeps the list open and may slide in the emotions
		// list; a background tap enforces magazine rules; other taps close the list and set the
		// option.
		if (contentListsAnimCoroutine != null || currentlySelectedType == null)
		{
			return;
		}

		SelfieCustDataSource.CustType selectedType = currentlySelectedType.Value;
		ISelfieCustData selectedOption = selectedCell.CustOption;

		// The KrewVIP branch returns before HideList and Set, so the Krew list stays open for
		// emotion selection.
		if (selectedType == SelfieCustDataSource.CustType.KrewVIP)
		{
			// Try to set the selfie to the VIP selected
			KrewVipData selectedVipData = selectedOption as KrewVipData;

			if (DoesVIPDisableChat(selectedVipData))
			{
				popupManager.PopupSimple("Whoops!", "Sorry, Some people can't be used with chat bubbles", "OK", null, "popup_generic");
				return;
			}

			selfieEngine.SetVIPSelected(selectedVipData);

			// Show the NPC Emotions list (if this person is not locked)
			if (!selfieDataSource.IsOptionLocked(selectedOption))
			{
				// Locked VIPs are shown but get no emotions list until purchased.
				contentListsAnimCoroutine = StartCoroutine(ShowNPCEmotionsList(selectedVipData.Emotions, selectedVipData));
			}

			// Update the UI
			krewVipItemCreator.UpdateItems();

			// Load in the new VIP character
			selfieEngine.ShowVIP(selectedVipData);
			return;
		}
		else if (selectedType == SelfieCustDataSource.CustType.Background)
		{
			// A magazine background is refused while an upset or sad pose, any chat, sticker or
			// Krew member is in use. Otherwise the player is scaled to 1.5 at (0, -44), and the
			// first sticker whose AdditionalInfo equals this background's Id is placed as a
			// foreground item at (0, -201).
			if (IsMagazineBG(selectedOption))
			{
				bool hasUpsetSadEmotions = false;
				List<ISelfieCustData> emotionsSelected = selfieEngine.GetAllUsedOptions(SelfieCustDataSource.CustType.Emotion);

				if (emotionsSelected != null)
				{
					for (int i = 0; i < emotionsSelected.Count; i++)
					{
						if (emotionsSelected[i].Id == "pose_upset" || emotionsSelected[i].Id == "pose_sad")
						{
							hasUpsetSadEmotions = true;
							break;
						}
					}
				}

				List<ISelfieCustData> chatsSelected = selfieEngine.GetAllUsedOptions(SelfieCustDataSource.CustType.Chat);
				List<ISelfieCustData> stickersSelected = selfieEngine.GetAllUsedOptions(SelfieCustDataSource.CustType.Sticker);
				List<ISelfieCustData> krewSelected = selfieEngine.GetAllUsedOptions(SelfieCustDataSource.CustType.KrewVIP);

				if (hasUpsetSadEmotions || (chatsSelected != null && chatsSelected.Count > 0) ||
					(stickersSelected != null && stickersSelected.Count > 0) || (krewSelected != null && krewSelected.Count > 0))
				{
					popupManager.PopupSimple("Whoops!", "Sorry, chat bubbles, stickers, krew members, and some emotions cannot be used with some backgrounds.", "OK", null, "popup_generic");
					return;
				}

				selfieEngine.SetPlayerScale(1.5f);
				selfieEngine.SetPlayerToDefaultPosition();
				selfieEngine.SetPlayerPosition(new Vector2(0f, -44f));

				List<ISelfieCustData> stickers;
				if (categorizedCustOptions.TryGetValue(SelfieCustDataSource.CustType.Sticker, out stickers))
				{
					foreach (ISelfieCustData sticker in stickers)
					{
						if (sticker.AdditionalInfo == selectedOption.Id)
						{
							// Copies the sticker's fields into a new SelfieCustOption of type
							// Sticker to pass to PlaceForegroundItem.
							SelfieCustOption so = new SelfieCustOption(SelfieCustDataSource.CustType.Sticker, sticker.Id, sticker.LevelRequirement, sticker.SoftCost, sticker.HardCost, sticker.LockedOnVariable, sticker.AdditionalInfo);
							selfieEngine.PlaceForegroundItem(so, new Vector2(0f, -201f));
							break;
						}
					}
				}
			}
			else
			{
				// Leaving a magazine background calls SetPlayerScale(0f), resets the player
				// position and clears the magazine foreground item.
				selfieEngine.SetPlayerScale(0f);
				selfieEngine.SetPlayerToDefaultPosition();
				selfieEngine.ClearForegroundItem();
			}
		}

		// Refresh the UI before hiding the content lists to trigger any pulsing 'NEW' highlights to stop.
		optionsItemCreator.UpdateItems();

		// Hide the Customization Lists
		HideList();

		// Else, Set the selected option
		selfieEngine.Set(selectedOption);
	}

	/// <summary>
	/// Applies an emotion of the chosen VIP. It only runs when the Krew list is the open category,
	/// then refreshes the emotions list and closes the lists.
	/// </summary>
	private void HandleNPCEmotionSelected(SelfieCustOptionCell cell)
	{
		// Cannot use this callback without having an open list of Krew NPCs to choose from!
		if (contentListsAnimCoroutine != null || currentlySelectedType == null)
		{
			return;
		}

		SelfieCustDataSource.CustType selectedType = currentlySelectedType.Value;
		if (selectedType != SelfieCustDataSource.CustType.KrewVIP)
		{
			gtLogger.LogError("Cell not configured properly!");
			return;
		}

		// Set the selected NPC Emotion option.
		selfieEngine.Set(cell.CustOption);

		// Update the UI
		npcEmotionsItemCreator.UpdateItems();

		// Close the NPC Emotion List.
		HideList();
	}

	/// <summary>
	/// Cell purchase path. On success the cell's list refreshes. The end callback then re-applies
	/// the option through the emotions handler when that list is visible, otherwise through the
	/// general handler.
	/// </summary>
	private void HandleOptionPurchased(SelfieCustOptionCell selectedCell)
	{
		HandleOptionPurchased(selectedCell.CustOption, () =>
		{
			// Force an update on purchase of the cell so is will show it's unlocked state.
			UpdateOptionCellPurchaseState(selectedCell);
		},
		() =>
		{
			// Then, re-select the option for the newly purchased option. Note, the npcOptionsList
			// will be closed shortly after the purchase.
			if (isNpcEmotionsListVislble)
			{
				HandleNPCEmotionSelected(selectedCell);
			}
			else
			{
				HandleOptionCellSelected(selectedCell);
			}
		});
	}

	/// <summary>
	/// Overload bound to the engine's OnBuyButtonPressed event; it adds no callbacks of its own.
	/// </summary>
	private void HandleOptionPurchased(ISelfieCustData data)
	{
		HandleOptionPurchased(data, null, null);
	}

	/// <summary>
	/// Checks gems, then cash, and spends. Hard-cost items need a confirmation popup and spend gems
	/// only. Otherwise cash is spent at once. For example, HardCost 10 and SoftCost 50 that the
	/// player can afford: OK spends only the 10 gems.
	/// </summary>
	private void HandleOptionPurchased(ISelfieCustData data, Action purchaseSuccessCallback, Action endCheckCallback)
	{
		// This function sets the purchase for the option but this should be overriden in certain conditions
		// to add/change the logic for what occurs on purchase.
		// The purchase is recorded before the callers' own success handling (a cell's refresh) runs.
		purchaseSuccessCallback = (Action)(() =>
		{
			selfieDataSource.PurchaseOption(data);
			selfieEngine.RefreshLockedStates();
		}) + purchaseSuccessCallback;

		if (!gameManager.CheckCost("gems", data.HardCost))
		{
			popupManager.PopupNotEnoughCurrency("gems", data.HardCost);
		}
		else if (!gameManager.CheckCost("cash", data.SoftCost))
		{
			popupManager.PopupNotEnoughCurrency("cash", data.SoftCost);
		}
		else if (data.HardCost > 0)
		{
			popupManager.PopupAlert("Are you sure?", string.Format("This costs {0} K-Gems. Touch the OK button to use them.", data.HardCost), "OK", "Cancel",
				(Alert popup) =>
				{
					gameManager.SpendCost("gems", data.HardCost);
					purchaseSuccessCallback();
				});
		}
		else
		{
			gameManager.SpendCost("cash", data.SoftCost);
			purchaseSuccessCallback();
		}

		// Runs right after the checks above, so in the gems case it runs before the player answers
		// the confirmation popup.
		if (endCheckCallback != null)
		{
			endCheckCallback();
		}
	}

	#region Anim Coroutines

	/// <summary>
	/// Disables the toggles, fires SlideDown and waits for the Closed event. It then unregisters,
	/// clears the handle and re-enables the toggles. The callback is registered before the trigger
	/// so the event cannot be missed.
	/// </summary>
	private IEnumerator HideContentLists()
	{
		// Prevent button clicks from entering this method
		SetTogglesEnabled(false);

		// Animate out the current list
		bool isAnimComplete = false;
		Action animCompleteCallback = () => { isAnimComplete = true; };

		contentListAnimator.RegisterMecanimEvent(AnimEventClosed, animCompleteCallback);
		contentListAnimator.Trigger(AnimTriggerSlideDown);

		while (!isAnimComplete)
		{
			yield return new WaitForEndOfFrame();
		}

		contentListAnimator.UnregisterMecanimEvent(AnimEventClosed, animCompleteCallback);

		// Stop the coroutine handle
		contentListsAnimCoroutine = null;

		// Re-Enable button clicks
		SetTogglesEnabled(true);
	}

	/// <summary>
	/// Slides the previous list down first when one was open, then fills the list for this type and
	/// slides it up. One callback is reused for both waits, which is why isAnimComplete is reset
	/// between them.
	/// </summary>
	private IEnumerator ShowContentLists(SelfieCustDataSource.CustType type, bool shouldAnimateDown)
	{
		// Prevent button clicks from entering this method
		SetTogglesEnabled(false);

		// Animate out the current list
		bool isAnimComplete = false;
		Action animCompleteCallback = () => { isAnimComplete = true; };

		// Close any previously opened popup lists.
		if (shouldAnimateDown)
		{
			contentListAnimator.RegisterMecanimEvent(AnimEventClosed, animCompleteCallback);
			contentListAnimator.Trigger(AnimTriggerSlideDown);

			while (!isAnimComplete)
			{
				yield return new WaitForEndOfFrame();
			}

			contentListAnimator.UnregisterMecanimEvent(AnimEventClosed, animCompleteCallback);
		}

		// Update and Open relevant customization list
		UpdateOptionsList(type);
		isAnimComplete = false;
		contentListAnimator.RegisterMecanimEvent(AnimEventOpened, animCompleteCallback);
		contentListAnimator.Trigger((type == SelfieCustDataSource.CustType.KrewVIP) ? AnimTriggerSlideUpKrew : AnimTriggerSlideUp);

		while (!isAnimComplete)
		{
			yield return new WaitForEndOfFrame();
		}

		contentListAnimator.UnregisterMecanimEvent(AnimEventOpened, animCompleteCallback);

		// Stop the coroutine handle
		contentListsAnimCoroutine = null;

		// Re-Enable button clicks
		SetTogglesEnabled(true);

	}

	/// <summary>
	/// Fills the emotions list before sliding it in, so it appears already filled. The visible flag
	/// is set only once the LeftShown event arrives.
	/// </summary>
	private IEnumerator ShowNPCEmotionsList(KrewVipOption[] emotions, KrewVipData vipData = null)
	{
		// Clear then Show the krew emotions
		SetTogglesEnabled(false);
		UpdateNPCEmotionsList(emotions);


		// Animate Left With SecondaryList
		bool isAnimComplete = false;
		Action animCompleteCallback = () => { isAnimComplete = true; };
		contentListAnimator.RegisterMecanimEvent(AnimEventLeftShown, animCompleteCallback);
		contentListAnimator.Trigger(AnimTriggerSlideLeft);

		while (!isAnimComplete)
		{
			yield return new WaitForEndOfFrame();
		}

		contentListAnimator.UnregisterMecanimEvent(AnimEventLeftShown, animCompleteCallback);

		// Update has List flag
		isNpcEmotionsListVislble = true;

		// Stop the coroutine handle
		contentListsAnimCoroutine = null;

		// Re-Enable button clicks
		SetTogglesEnabled(true);
	}

	/// <summary>
	/// Slides the emotions list out and clears the visible flag only after the RightShown event.
	/// </summary>
	private IEnumerator HideNPCEmotionsList()
	{
		// Prevent button clicks from entering this method
		SetTogglesEnabled(false);

		// Animate Krew List Out
		bool isAnimComplete = false;
		Action animCompleteCallback = () => { isAnimComplete = true; };

		contentListAnimator.RegisterMecanimEvent(AnimEventRightShown, animCompleteCallback);
		contentListAnimator.Trigger(AnimTriggerSlideRight);

		while (!isAnimComplete)
		{
			yield return new WaitForEndOfFrame();
		}

		contentListAnimator.UnregisterMecanimEvent(AnimEventRightShown, animCompleteCallback);

		// Update has List flag
		isNpcEmotionsListVislble = false;

		// Stop the coroutine handle
		contentListsAnimCoroutine = null;

		// Re-Enable button clicks
		SetTogglesEnabled(true);
	}

	#endregion

	/// <summary>
	/// Returns true only when every used option meets the player's level and is paid for. The debug
	/// unlock flag skips both checks.
	/// </summary>
	private bool CanUseAllSelectedOptions()
	{
		if (selfieDataSource.DebugUnlockOptions)
		{
			return true;
		}

		List<ISelfieCustData> selectedOptions = selfieEngine.GetAllUsedOptions();

		// 1. Level Lock Check
		List<ISelfieCustData> lockedOptions = selectedOptions.FindAll((ISelfieCustData data) => data.LevelRequirement > player.Data.CurrentLevel);
		if (lockedOptions.Count > 0)
		{
			// Sorting by level requirement makes the message name the lowest required level; with
			// items needing levels 12 and 8, it says level 8.
			lockedOptions.Sort((ISelfieCustData x, ISelfieCustData y) => x.LevelRequirement.CompareTo(y.LevelRequirement));
			popupManager.PopupSimple("ITEM LOCKED", String.Format("Some items are not accessible until you reach at least level {0}.", lockedOptions[0].LevelRequirement), "ok", null, "popup_lock");
			return false;
		}

		// 2. Payment Check
		int totalSoftCost = 0;
		int totalHardCost = 0;
		List<ISelfieCustData> unpaidOptions = selectedOptions.FindAll((ISelfieCustData data) => !selfieDataSource.IsOptionPurchased(data) && (data.HardCost > 0 || data.SoftCost > 0));
		for (int i = 0; i < unpaidOptions.Count; i++)
		{
			ISelfieCustData unpaidData = unpaidOptions[i];
			totalSoftCost += unpaidData.SoftCost;
			totalHardCost += unpaidData.HardCost;
		}
		if (unpaidOptions.Count > 0)
		{
			// Buy spends both totals and records every item; remove takes the unpaid items out of
			// the selfie. Both then call HandleNextButtonPressed again, which re-runs these
			// checks.
			popupManager.PopupUnpaidItems("WHOOPS!", "You haven't paid for some of the items in your selfie. You can remove them, keep looking, or buy them.", (UnpaidItemsPopup popup) =>
			{
				if (!gameManager.CheckCost("gems", totalHardCost))
				{
					popupManager.PopupSimple("WHOOPS!", "You don't have enough stars!", "okay", null, "popup_kgems");
				}
				else if (!gameManager.CheckCost("cash", totalSoftCost))
				{
					popupManager.PopupSimple("WHOOPS!", "You don't have enough cash!", "okay", null, "popup_cash");
				}
				else
				{
					gameManager.SpendCost("gems", totalHardCost);
					gameManager.SpendCost("cash", totalSoftCost);

					for (int i = 0; i < unpaidOptions.Count; i++)
					{
						selfieDataSource.PurchaseOption(unpaidOptions[i]);
					}

					// Extra: Unlock Krews that are bought from other selfie items already out there.
					selfieEngine.RefreshLockedStates();

					// Immediately process the next salve state now that the costs are paid.
					HandleNextButtonPressed();
				}
			}, (UnpaidItemsPopup popup) =>
			{
				for (int i = 0; i < unpaidOptions.Count; i++)
				{
					selfieEngine.Remove(unpaidOptions[i]);
				}

				// Immediately process the next salve state now that the costs are removed.
				HandleNextButtonPressed();
			}, null);
		}

		// False whenever the unpaid popup was shown, so the caller waits for the popup's
		// callbacks.
		return unpaidOptions.Count == 0;
	}

	/// <summary>
	/// Enters the text stage: closes any open list, shows the text field, switches the HUD to Done
	/// and disables the preview's event trigger so drags and clicks stop.
	/// </summary>
	private void AdvanceToTextEntryStage()
	{
		if (currentlySelectedType != null)
		{
			HideList();
		}

		textField.gameObject.SetActive(true);
		UpdateBottomHudOkButton();
		selfiePreviewEventTrigger.enabled = false;
	}

	#endregion

	#region Event Trigger Helpers

	/// <summary>
	/// Drag begin only reaches the engine with fewer than two touches and no list open.
	/// </summary>
	public void HandleSelfiePreviewDragBegin(BaseEventData baseData)
	{
		if (touches.Count < 2)
		{
			if (currentlySelectedType == null)
			{
				selfieEngine.HandleDragBegin(CreateSelfieViewportPoint(baseData));
			}
		}
	}

	public void HandleSelfiePreviewDragEnd(BaseEventData baseData)
	{
		if (touches.Count < 2)
		{
			if (currentlySelectedType == null)
			{
				selfieEngine.HandleDragEnd(CreateSelfieViewportPoint(baseData), baseData);
			}
		}
	}

	/// <summary>
	/// With two or more touches, only events from the first two pointers drive the pinch. The
	/// engine gets the current and previous distances; for example, fingers 200 px apart then 260
	/// px give HandlePinch(260, 200).
	/// </summary>
	public void HandleSelfiePreviewDrag(BaseEventData baseData)
	{
		if (currentlySelectedType == null)
		{
			if (touches.Count < 2)
			{
				selfieEngine.HandleDrag(CreateSelfieViewportPoint(baseData));
			}
			else if(baseData == touches[0] || baseData == touches[1])
			{
				float dist = Vector2.Distance(touches[0].position, touches[1].position);
				selfieEngine.HandlePinch(dist, pinchPreviousDistance);
				pinchPreviousDistance = Vector2.Distance(touches[0].position, touches[1].position);
			}
		}
	}

	/// <summary>
	/// With a list open, a click on the preview only closes that list.
	/// </summary>
	public void HandleSelfiePreviewClick(BaseEventData baseData)
	{
		if (touches.Count < 2)
		{
			if (currentlySelectedType == null)
			{
				selfieEngine.HandleClick(CreateSelfieViewportPoint(baseData), baseData);
			}

			HideList();
		}
	}

	/// <summary>
	/// When the second finger lands, the starting distance is recorded, so the first pinch step is
	/// measured from that moment.
	/// </summary>
	public void HandleSelfiePreviewPointerDown(BaseEventData baseData)
	{
		touches.Add((PointerEventData)baseData);

		if (touches.Count == 2)
		{
			pinchPreviousDistance = Vector2.Distance(touches[0].position, touches[1].position);
		}
	}

	public void HandleSelfiePreviewPointerUp(BaseEventData baseData)
	{
		touches.Remove((PointerEventData)baseData);
	}

	/// <summary>
	/// Converts a pointer's screen position to a 0..1 point inside the preview rect. A null camera
	/// is what ScreenPointToLocalPointInRectangle expects for a screen-space overlay canvas.
	/// </summary>
	private Vector2 CreateSelfieViewportPoint(BaseEventData baseData)
	{
		PointerEventData eventData = baseData as PointerEventData;

		Vector2 localPos = Vector2.zero;
		RectTransform viewport = selfiePreview.rectTransform;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(viewport, eventData.position, null, out localPos);

		// Normalize
		Vector2 size = viewport.rect.size;
		Vector2 pivot = viewport.pivot;
		// Local coordinates are relative to the pivot; adding size times pivot shifts them to the
		// bottom-left corner. For example, width 400, pivot 0.5 and local x -100 give (-100 + 200)
		// / 400 = 0.25. The clamp holds drags that leave the rect at the edge.
		localPos.x = Mathf.Clamp01((localPos.x + (size.x * pivot.x)) / size.x);
		localPos.y = Mathf.Clamp01((localPos.y + (size.y * pivot.y)) / size.y);

		// Return
		return localPos;
	}

	#endregion

	#region Content Helpers

	/// <summary>
	/// Rebinds the shared bottom HUD OK button to HandleNextButtonPressed with a label that matches
	/// the current stage.
	/// </summary>
	private void UpdateBottomHudOkButton()
	{
		string okTxt = (textField.gameObject.activeSelf) ? SelfieCustScreen.DoneText : SelfieCustScreen.NextText;
		BottomHUD.BottomHubButtonPressed callback = HandleNextButtonPressed;
		BottomHUD.UpdateOkButton(true, okTxt, 0, 0, 0, null, callback);
	}

	/// <summary>
	/// Builds the visible list for a category and shows either the general list or the Krew list
	/// container.
	/// </summary>
	private void UpdateOptionsList(SelfieCustDataSource.CustType type)
	{
		bool isKrewType = type == SelfieCustDataSource.CustType.KrewVIP;
		List<ISelfieCustData> options = categorizedCustOptions[type];

		// Filter out the options that are locked by VariableTable or not usable with the current background.
		List<ISelfieCustData> unlockedOptions = options.FindAll(option =>
			!(option.OptionType == SelfieCustDataSource.CustType.Emotion && (option.Id == "pose_upset" || option.Id == "pose_sad") && IsMagazineBG())
			&& (string.IsNullOrEmpty(option.LockedOnVariable) || varTable.GetValue(option.LockedOnVariable) != 0)
			&& ((option.HardCost <= 0 && option.SoftCost <= 0) || GameManager.Instance.IsTutorialDone) || selfieDataSource.DebugUnlockOptions
		);

		// Toggle between the two available lists
		optionCellsParent.parent.gameObject.SetActive(!isKrewType);
		krewVipCellsParent.parent.gameObject.SetActive(isKrewType);
		SelfieCustListItemCreator itemCreator = (isKrewType) ? krewVipItemCreator : optionsItemCreator;
		itemCreator.SetItems(unlockedOptions);
	}

	/// <summary>
	/// An emotion counts as locked when its variable is named and nonzero. Locked emotions are left
	/// out unless the debug unlock flag is set.
	/// </summary>
	private void UpdateNPCEmotionsList(KrewVipOption[] emotions)
	{
		List<ISelfieCustData> unlockedEmotions = new List<ISelfieCustData>(emotions.Length);

		for (int i = 0; i < emotions.Length; i++)
		{
			KrewVipOption krewOption = emotions[i];
			var isLocked = !string.IsNullOrEmpty(krewOption.LockedOnVariable) &&
				varTable.GetValue(krewOption.LockedOnVariable) != 0;

			if (!isLocked || selfieDataSource.DebugUnlockOptions)
			{
				unlockedEmotions.Add(krewOption);
			}
		}

		// Set the items
		npcEmotionsItemCreator.SetItems(unlockedEmotions);
	}

	/// <summary>
	/// Switches the category toggle components on or off; animation coroutines turn them off while
	/// running.
	/// </summary>
	private void SetTogglesEnabled(bool isEnabled)
	{
		for (int i = 0; i < categoryButtons.Length; i++)
		{
			categoryButtons[i].enabled = isEnabled;
		}
	}
	#endregion

	/// <summary>
	/// Public entry that refreshes the Krew list and closes any open list.
	/// </summary>
	public void KrewCleared()
	{
		krewVipItemCreator.UpdateItems();
		HideList();
	}

	/// <summary>
	/// Refreshes the list that holds the purchased cell: the general list for non-Krew options, the
	/// emotions list for a KrewVipOption, otherwise the Krew list. If the Krew category is still
	/// open, the emotions list slides in for that VIP.
	/// </summary>
	private void UpdateOptionCellPurchaseState(SelfieCustOptionCell cell)
	{
		SelfieCustListItemCreator itemCreator = null;
		if (cell.CustOption.OptionType != SelfieCustDataSource.CustType.KrewVIP)
		{
			itemCreator = optionsItemCreator;
		}
		else
		{
			if (cell.CustOption as KrewVipOption != null)
			{
				itemCreator = npcEmotionsItemCreator;
			}
			else
			{
				itemCreator = krewVipItemCreator;
			}
		}
		itemCreator.UpdateItems();

		// Force an update to VIP options to refresh their respective list.
		SelfieCustDataSource.CustType? selectedType = currentlySelectedType; // null: no list open (the purchase closed it)
		ISelfieCustData selectedOption = cell.CustOption;
		if (selectedType == SelfieCustDataSource.CustType.KrewVIP)
		{
			// Show the NPC Emotions list
			KrewVipData selectedVipData = selectedOption as KrewVipData;
			contentListsAnimCoroutine = StartCoroutine(ShowNPCEmotionsList(selectedVipData.Emotions, selectedVipData));
		}
	}

	/// <summary>
	/// For each category whose category callout is not visible, turns off the callouts of every
	/// option in that category.
	/// </summary>
	private void DeactivateItemCallouts()
	{
		UIManager uiMgr = GameManager.Instance.GetGtComponent<UIManager>();
		foreach (SelfieCustDataSource.CustType e in Enum.GetValues(typeof(SelfieCustDataSource.CustType)))
		{
			if (!uiMgr.IsCalloutVisible("selfie_category_" + e.ToString()))
			{
				foreach (ISelfieCustData data in categorizedCustOptions[e])
				{
					uiMgr.EnableCalloutVisibility(data.Id, false);
				}
			}
		}
	}

	/// <summary>
	/// Only the Chat category can be blocked. It is blocked when the first used KrewVIP option's
	/// AdditionalInfo parses to 1; text that does not parse gives 0, which does not block.
	/// </summary>
	private bool DoesVIPDisableChat(SelfieCustDataSource.CustType category)
	{
		if (category == SelfieCustDataSource.CustType.Chat)
		{
			List<ISelfieCustData> krewsSelected = selfieEngine.GetAllUsedOptions();
			List<ISelfieCustData> krewSelected = krewsSelected.FindAll(data => data.OptionType == SelfieCustDataSource.CustType.KrewVIP);

			bool disableChat = false;
			if (krewSelected.Count > 0)
			{
				int value = 0;
				int.TryParse(krewSelected[0].AdditionalInfo, out value);
				disableChat = (value == 1) ? true : false;
			}
			return disableChat;
		}
		return false;
	}

	/// <summary>
	/// Uses the given background, or else the first background in use, and treats AdditionalInfo
	/// "is_magazine" as the magazine marker.
	/// </summary>
	private bool IsMagazineBG(ISelfieCustData background = null)
	{
		if (background == null)
		{
			List<ISelfieCustData> backgrounds = selfieEngine.GetAllUsedOptions(SelfieCustDataSource.CustType.Background);
			if (backgrounds != null && backgrounds.Count > 0) { background = backgrounds[0]; }
		}

		if (background.AdditionalInfo == "is_magazine")
			return true;

		return false;
	}

	/// <summary>
	/// A VIP is refused only while a chat option is equipped and the VIP's AdditionalInfo parses to
	/// 1.
	/// </summary>
	private bool DoesVIPDisableChat(KrewVipData vipData)
	{
		List<ISelfieCustData> chatsSelected = selfieEngine.GetAllUsedOptions();
		List<ISelfieCustData> chatsEquipped = chatsSelected.FindAll(data => data.OptionType == SelfieCustDataSource.CustType.Chat);

		if (chatsEquipped.Count > 0)
		{
			bool disableChat = false;

			int value = 0;
			int.TryParse(vipData.AdditionalInfo, out value);
			disableChat = (value == 1) ? true : false;
			return disableChat;
		}

		return false;
	}
}
