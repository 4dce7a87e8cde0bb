using UnityEngine;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;

/// <summary>
/// The loading screen: shows the game manager's loading message while the load sequence runs,
/// and once loading has finished moves to the game's first location (the default one, or the
/// saved one the scene manager put in its place).
/// </summary>
public class gtLoadScene : MonoBehaviour
{
    /// <summary>Text the loading message is shown in (optional).</summary>
    [SerializeField]
    protected gtUIText loadingText;

    bool leaving = false;

    public virtual void Start()
    {
        ShowLoadingMessage();
    }

    public virtual void Update()
    {
        gtGameManager gameManager = gtGameManager.Instance;
        if (gameManager == null || leaving)
        {
            return;
        }

        ShowLoadingMessage();

        if (gameManager.IsLoading)
        {
            return;
        }

        leaving = true;
        gtSceneManager sceneManager = gameManager.GetGtComponent<gtSceneManager>();
        gtLocationData firstScene = sceneManager != null ? sceneManager.GetDefaultScene() : null;
        // A new player who left PlayerSelect uncommitted (player_selected 0, the first quest, which sent
        // them there, still running) goes through PlayerSelect again.
        gtVariableTable variables = gameManager.GetGtComponent<gtVariableTable>();
        if (variables.GetValue("player_selected") == 0 && variables.GetValue("tutorial_step") == 0 && gameManager.GetGtComponent<gtQuestManager>().Data.GetActiveQuests().Count > 0)
        {
            firstScene = sceneManager.GetPlayerSelectScene();
        }
        if (firstScene == null)
        {
            gtLogger.LogError("LoadScene", "Loading finished but there is no location to go to.");
            return;
        }

        sceneManager.StartSceneTransition(firstScene);
    }

    void ShowLoadingMessage()
    {
        if (loadingText != null && gtGameManager.Instance != null)
        {
            loadingText.text = gtGameManager.Instance.GetLoadingMessage();
        }
    }
}
