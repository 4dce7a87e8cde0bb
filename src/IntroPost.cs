/*
 * Shows the player's headshot on an intro post and, once its popup animation nearly ends, moves to
 * the default scene. Awake requests the headshot, Update watches the animator, and OnDestroy hands
 * the texture back to HeadshotStudio.
 */
using UnityEngine;
using UnityEngine.UI;
using pellaNo.Objects;
using pellaNo.Manager;
using pellaNo.UI;
using pellaNo.Scene;
using pellaNo.Networking;
using P31.Web;
using Fabric.Crashlytics.DMZ;
using pellaNo.Sound;

public class IntroPost : MonoBehaviour
{
  public Animator animator;
  public RawImage image;
  /// <summary>
  /// Set once the scene transition starts so Update never triggers it twice.
  /// </summary>
  private bool transmission;
  private HeadshotStudio headshotLoader;

  public void Awake()
  {
    this.headshotLoader = GameManager.Instance.GetGtComponent<HeadshotStudio>();

    if (this.image != null)
    {
      this.headshotLoader.LoadHeadshot(GameManager.Instance.GetGtComponent<Player>().PlayerId, delegate (Texture2D headshotTexture)
      {
        this.image.texture = headshotTexture;
        // A null texture hides the image object.
        this.image.gameObject.SetActive(headshotTexture != null);
      });
    }
  }

  public void Update()
  {
    if (this.animator != null && !this.transmission)
    {
      AnimatorStateInfo currentAnimatorStateInfo = this.animator.GetCurrentAnimatorStateInfo(0);

      // Fires when layer 0 is in the message_post_popup state past 98% of its normalized time.
      if (currentAnimatorStateInfo.IsName("message_post_popup") && currentAnimatorStateInfo.normalizedTime > 0.98)
      {
        gtSceneManager.Instance.StartSceneTransition(GameManager.Instance.GetGtComponent<SceneManager>().GetDefaultScene(), string.Empty);
        this.transmission = true;
      }
    }
  }

  public void OnDestroy()
  {
    if (this.image != null)
    {
      this.headshotLoader.ReleaseHeadshot(image.texture as Texture2D);
    }
  }
}
