/*
 * Asks the player to start a group gig and shows the selfie texture. On a successful start it
 * closes, posts the gig with a PNG of the selfie and moves to the Feed scene. Every close through
 * OnCloseButton also raises OnCloseEvents.
 */
using UnityEngine;
using pellaNo.Objects;
using UnityEngine.UI;
using pellaNo.Rendering;
using pellaNo;
using pellaNo.UI;

public class GigStartPopup : Popup
{
  public delegate void OnCloseEvent();

  public event OnCloseEvent OnCloseEvents;

  [SerializeField] RawImage helpieImage;
  private string groupId = string.Empty;
  public string GroupId
  {
    set { this.groupId = value; }
    get { return this.groupId; }
  }

  protected virtual void Start()
  {
    SelfieEngine selfieEngine = GameManager.Instance.GetGtComponent<SelfieEngine>();
    if (selfieEngine != null)
    {
      selfieEngine.SetActive(true);
      helpieImage.texture = selfieEngine.SelfieTexture;
    }
  }

  public override void AndroidClose() {
    OnCloseButton();
  }

  public override void OnCloseButton()
  {
    // Listeners run after the base close, both for the back key and for a successful start.
    base.OnCloseButton();
    if (OnCloseEvents != null)
      OnCloseEvents();
  }

  public void OnOkButtonClicked()
  {
    GigManager gigMgr = GameManager.Instance.GetGtComponent<GigManager>();

    // GroupId is empty unless it is set before the button is pressed.
    gigMgr.StartGroupGig(this.groupId, "gig_beach_party", GigStartResponse);
  }

  private void GigStartResponse(bool succeeded)
  {
    // On failure nothing happens and the popup stays open.
    if (succeeded)
    {
      OnCloseButton();

      SocialNetwork socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
      GigManager gigManager = GameManager.Instance.GetGtComponent<GigManager>();
      SelfieEngine selfieEngine = gtStaticComponent<SelfieEngine>.Instance;

      Texture2D tex = selfieEngine.GetTexture();
      socialNetwork.MakeGigPost(gigManager.ActiveGroupGig.GigId, 8*3600, tex.EncodeToPNG());
      // The texture is destroyed once its PNG bytes have been taken.
      Destroy(tex);

      GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition("Feed", string.Empty);
    }
  }
}
