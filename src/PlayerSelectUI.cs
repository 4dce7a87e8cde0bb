using UnityEngine;
using pellaNo.Manager;

/// <summary>
/// The PlayerSelect scene's buttons, beside its AvatarSelecter (whose SetSex picks the character):
/// the look, through the Customization screen in its "player_select" mode, and Done, which commits
/// the chosen character (a new player id, a random name, the public record) and moves on to the
/// first location.
/// </summary>
public class PlayerSelectUI : MonoBehaviour
{
	public void OnCustomizeClicked()
	{
		GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Customization", "player_select");
	}

	public void OnDoneClicked()
	{
		gtLogger.Log("player", "Character chosen; committing the player.");
		GameManager.Instance.GetGtComponent<Player>().CommitPlayerSelected();

		SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
		sceneManager.StartSceneTransition(sceneManager.GetDefaultScene());
	}
}
