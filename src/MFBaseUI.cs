/*
 * Common header for a most-followed list entry: club icon, title, rank and position in the list,
 * plus the owning screen.
 */
using UnityEngine;
using pellaNo.UI;

public class MFBaseUI : MonoBehaviour {

  [SerializeField]
  private gtImage clubIcon = null;

  [SerializeField]
  private gtUIText title = null;

  [SerializeField]
  private gtUIText rank = null;

  public MostFollowedScreen MostFollowedScreen { get; private set; }

  public GameObject Title {
    get {
      return this.title.gameObject;
    }
  }

  public int ListIndex { get; private set; }

  /// <summary>
  /// The title is shown again on every enable, undoing any hiding done through Title.
  /// </summary>
  private void OnEnable() {
    this.title.gameObject.SetActive(true);
  }

  public void Init(MostFollowedScreen mostFollowedScreen, Sprite clubSprite, string titleString, int listIndex, int rank) {
    this.MostFollowedScreen = mostFollowedScreen;
    this.clubIcon.sprite = clubSprite;
    this.clubIcon.sprite2x = clubSprite;
    this.title.text = titleString;
    this.ListIndex = listIndex;
    this.rank.text = rank.ToString();
  }
}
