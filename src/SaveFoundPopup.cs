/*
 * Popup shown when saved games are found, letting the player keep the current game or switch to a
 * found save. The list form of Init shows one save at a time and wires the two buttons into a
 * confirm step. When there are several saves, the cancel button cycles through them. The other
 * Init is a generic two-button dialog whose cancel closes the popup. SetConfirm snapshots texts,
 * handlers and visibility before replacing them, and its "Go Back" button calls EndConfirm to
 * restore them. Choosing the saved game shows a loading overlay and requests a server download.
 * Choosing the current game saves, may delete the found saves and closes. Update hides the overlay
 * after a timeout.
 */
using UnityEngine;
using pellaNo;
using pellaNo.Manager;
using System;
using pellaNo.UI;

public class SaveFoundPopup : Popup
{
    public delegate void SaveFoundButtonCallback();

    [SerializeField] private gtUIText levelText;
    [SerializeField] private gtUIText gemsText;
    [SerializeField] private gtUIText cashText;

    [SerializeField] private PlacedCharacter characterPreview;
    [SerializeField] private GameObject characterInfo;
    [SerializeField] private gtUIText titleText;
    [SerializeField] private gtUIText bodyText;

    [SerializeField] private gtUIText button1Text;
    [SerializeField] private gtUIText button2Text;

    [SerializeField] private gtButton cancelButton;
    [SerializeField] private gtUIText cancelButtonText;
    [SerializeField] private gtImage loadingBackground;
    [SerializeField] private gtUIText loadingText;

    /// <summary>
    /// Timeout in seconds for the loading overlay. StartLoading resets it on every call.
    /// </summary>
    private float loadWaitTime = 10f;
    private readonly float defaultLoadWaitTime = 10f;

    /// <summary>
    /// This stays null after the generic Init, which makes cancel close the popup instead of
    /// cycling saves.
    /// </summary>
    private gtSaveGameInfo[] saveGameInfos;
    private int currSaveIndex;

    /// <summary>
    /// OnButton1 and OnButton2 are the live button handlers, which SetConfirm swaps and EndConfirm
    /// restores. OnUseSaved and OnUseCurrent are the caller's callbacks for the final choice.
    /// </summary>
    private SaveFoundButtonCallback OnButton1;
    private SaveFoundButtonCallback OnButton2;
    private SaveFoundButtonCallback OnUseSaved;
    private SaveFoundButtonCallback OnUseCurrent;

    private bool isLoading;
    private float timeLoading;

    private bool deleteSavesOnUseCurrent;

    public gtSaveGameInfo CurrentlyDisplayedSave
    {
        get
        {
            // The index is only ever 0 or incremented within the array, so checking the upper
            // bound is enough.
            if (saveGameInfos != null && saveGameInfos.Length > currSaveIndex)
            {
                return saveGameInfos[currSaveIndex];
            }
            else
            {
                return null;
            }
        }
    }

    //Confirm State
    private string prevTitleText;
    private string prevBodyText;

    private string prevButton1Text;
    private string prevButton2Text;

    private bool prevPreviewState;

    private bool prevCancelState;
    private bool isConfirming;

    public bool IsConfirming
    {
        get
        {
            return isConfirming;
        }
    }

    /// <summary>
    /// Handlers captured by SetConfirm and put back by EndConfirm.
    /// </summary>
    private SaveFoundPopup.SaveFoundButtonCallback prevButton1;
    private SaveFoundPopup.SaveFoundButtonCallback prevButton2;

    /// <summary>
    /// A click with no handler set does nothing.
    /// </summary>
    public void Button1Clicked()
    {
        if(OnButton1!=null)
        {
            OnButton1();
        }
    }

    /// <summary>
    /// Android back runs the cancel action: it shows the next save in list mode and closes the
    /// popup otherwise.
    /// </summary>
    public override void AndroidClose()
    {
        OnClickCancel();
    }

    public void Button2Clicked()
    {
        if(OnButton2 != null)
        {
            OnButton2();
        }
    }

    /// <summary>
    /// A loadTime of -1 means use the 10 second default. For example, StartLoading(text, 30) hides
    /// the overlay after 30 seconds unless EndLoading is called first.
    /// </summary>
    public void StartLoading(string loadingText, float loadTime = -1)
    {
        if(loadTime == -1)
        {
            loadWaitTime = defaultLoadWaitTime;
        }
        else
        {
            loadWaitTime = loadTime;
        }

        isLoading = true;
        timeLoading = 0;
        loadingBackground.gameObject.SetActive(true);
        this.loadingText.text = loadingText;
    }

    public void EndLoading()
    {
        isLoading = false;
        loadingBackground.gameObject.SetActive(false);
    }

    /// <summary>
    /// The current state must be saved before anything is overwritten, because EndConfirm restores
    /// exactly these values.
    /// </summary>
    public void SetConfirm(SaveFoundButtonCallback OnButton1, string button1Text, string titleText, string bodyText, bool showCharacterPreview)
    {
        prevTitleText = this.titleText.text;
        prevBodyText = this.bodyText.text;

        prevButton1Text = this.button1Text.text;
        prevButton2Text = this.button2Text.text;

        prevPreviewState = characterInfo.activeSelf;

        prevButton1 = this.OnButton1;
        prevButton2 = this.OnButton2;

        prevCancelState = cancelButton.gameObject.activeSelf;


        this.titleText.text = titleText;
        this.bodyText.text = bodyText;

        this.button1Text.text = button1Text;
        // The second button becomes "Go Back" and is routed to EndConfirm below.
        this.button2Text.text = "Go Back";

        characterInfo.SetActive(showCharacterPreview);

        this.OnButton1 = OnButton1;
        OnButton2 = EndConfirm;

        // Cancel is hidden while confirming, and EndConfirm restores its previous visibility.
        cancelButton.gameObject.SetActive(false);

        isConfirming = true;
    }

    public void EndConfirm()
    {
        // Does nothing when no confirm is in progress, so extra calls are harmless.
        if(isConfirming)
        {
            titleText.text = prevTitleText;
            bodyText.text = prevBodyText;

            button1Text.text = prevButton1Text;
            button2Text.text = prevButton2Text;

            characterInfo.SetActive(prevPreviewState);

            OnButton1 = prevButton1;
            OnButton2 = prevButton2;

            cancelButton.gameObject.SetActive(prevCancelState);

            isConfirming = false;
        }
    }

    public void Init(gtSaveGameInfo[] saveGameInfos, SaveFoundButtonCallback OnUseSaved, SaveFoundButtonCallback OnUseCurrent, bool deleteSavesOnUseCurrent, string socialAcctName = "")
    {
        // A null or empty list only logs an error and leaves the popup as it was.
        if(saveGameInfos != null && saveGameInfos.Length > 0)
        {
            this.saveGameInfos = saveGameInfos;
            this.deleteSavesOnUseCurrent = deleteSavesOnUseCurrent;
            currSaveIndex = 0;

            // The social account name is appended only in debug builds, and only when one is
            // given.
            if (!String.IsNullOrEmpty(socialAcctName) && gtApplication.IsDebugBuild())
            {
                bodyText.text += " Social Account: " + socialAcctName;
            }

            // The first button asks for confirmation with the character preview shown. Confirming
            // runs UseSavedGame.
            OnButton1 = () => {
                SetConfirm(UseSavedGame, "use my saved game", "Are You Sure?", "You will use the saved game with the following character details. This will permanently delete your current game. Are you sure?", true);
            };

            // The second button asks for confirmation without a preview. Confirming runs
            // SaveAndClose.
            OnButton2 = () =>
            {
                SetConfirm(SaveAndClose, "use my current game", "Are You Sure?", "You will use your current game. This will premanently delete the found saved game. Are you sure?", false);
            };

            this.OnUseSaved = OnUseSaved;
            this.OnUseCurrent = OnUseCurrent;

            ShowCurrentSave();

            // With a single save, the cancel button keeps its prefab visibility and label.
            if (saveGameInfos.Length > 1)
            {
                cancelButtonText.text = "Next Save";
                cancelButton.gameObject.SetActive(true);
            }
        }
        else
        {
            gtLogger.LogError("Can't display found save popup. No saves in list!");
        }
    }

    /// <summary>
    /// Generic dialog form. It does not touch saveGameInfos, so on a fresh popup cancel closes it.
    /// </summary>
    public void Init(string titleText, string bodyText, 
        string button1Text, string button2Text, 
        SaveFoundButtonCallback OnButton1, SaveFoundButtonCallback OnButton2)
    {
        characterInfo.SetActive(false);

        cancelButton.gameObject.SetActive(true);

        this.titleText.text = titleText;
        this.bodyText.text = bodyText;

        this.button1Text.text = button1Text;
        this.button2Text.text = button2Text;

        this.OnButton1 = OnButton1;
        this.OnButton2 = OnButton2;
    }

    public void Update()
    {
        if (isLoading)
        {
            timeLoading += Time.deltaTime;
            // Elapsed time adds up from frame deltas. With a 30 second wait, the overlay hides
            // once the total passes 30, whether or not the load has reported back.
            if(timeLoading > loadWaitTime)
            {
                EndLoading();
            }
        }
    }

    public void OnClickCancel()
    {
        if (saveGameInfos != null)
        {
            ShowNextSave();
        }
        else
        {
            OnCloseButton();
        }
    }

    private void ShowNextSave()
    {
        // Wraps around. With 3 saves the index goes 0, 1, 2, 0.
        if(currSaveIndex < saveGameInfos.Length-1)
        {
            currSaveIndex++;
        }
        else if(currSaveIndex == saveGameInfos.Length-1)
        {
            currSaveIndex = 0;
        }

        ShowCurrentSave();
    }

    private void ShowCurrentSave()
    {
        gtSaveGameInfo curSaveInfo = CurrentlyDisplayedSave;

        if (curSaveInfo != null)
        {
            //convert editable string values to usable playerPrefs
            if (!String.IsNullOrEmpty(curSaveInfo.hardCurrencyString) && !String.IsNullOrEmpty(curSaveInfo.softCurrencyString) && !String.IsNullOrEmpty(curSaveInfo.levelString))
            {
                // The editable string values are used only when all three are non-empty. Otherwise
                // the numbers come from charSummary.
                levelText.text = curSaveInfo.levelString;
                gemsText.text = curSaveInfo.hardCurrencyString;
                cashText.text = curSaveInfo.softCurrencyString;
            }
            else
            {
                levelText.text = curSaveInfo.charSummary.Level.ToString();
                gemsText.text = curSaveInfo.charSummary.HardCurrency.ToString();
                cashText.text = curSaveInfo.charSummary.SoftCurrency.ToString();
            }

            // The preview always comes from charSummary, whichever source filled the texts.
            characterPreview.PlaceFriendCharacter(curSaveInfo.charSummary);
        }
        else
        {
            gtLogger.LogError("Save", "curSaveInfo was null when we went to display a current save popup!!");
        }
    }

    private void UseSavedGame()
    {
        if (this.CurrentlyDisplayedSave != null)
        {
            // The download gets OnLoaded as its callback and is given the whole list along with
            // the displayed save.
            StartLoading("Downloading save data from server...", 30);
            gtGameManager.Instance.GetGtComponent<gtSaveGameManager>().LoadSaveDataFromServer(CurrentlyDisplayedSave, OnLoaded, saveGameInfos);
        }

        // OnUseSaved runs right away, without waiting for the download result.
        if (OnUseSaved != null)
        {
            OnUseSaved();
        }
    }

    /// <summary>
    /// On success the overlay stays until its timeout or until something else calls EndLoading. On
    /// failure it is hidden at once.
    /// </summary>
    private void OnLoaded(bool success)
    {
        if (success)
        {
            gtLogger.LogSuccess("save", "Loaded server save data successfully (save found popup)");
        }
        else
        {
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Load Failed", 
                "Save data was unable to be loaded from the server.", "OK", null, "popup_generic", true, false);
            EndLoading();
            gtLogger.LogError("save", "Failed to load server save data! (save found popup)");
        }
    }

    private void SaveAndClose()
    {
        SaveGameManager saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
        // Without a SaveGameManager, saving and deletion are skipped, but the callback and close
        // still happen.
        if(saveManager)
        {
            saveManager.TriggerSave();
            if (this.deleteSavesOnUseCurrent && this.saveGameInfos != null)
            {
                // Every found save is deleted, not only the one on display.
                foreach(gtSaveGameInfo saveInfo in this.saveGameInfos)
                {
                    saveManager.DeleteSaveDataFromServer(saveInfo);
                }
            }
        }

        if (OnUseCurrent != null)
        {
            OnUseCurrent();
        }
        OnCloseButton();
    }
}
