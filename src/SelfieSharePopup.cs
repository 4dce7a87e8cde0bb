/*
 * A popup that shows the player's current selfie from the shared SelfieEngine and lets the player
 * post it to the in-game feed, share it, or ask for a different selfie. On enable, a coroutine
 * keeps the image black while the engine is in Headshot state, then switches the engine to Selfie
 * and fades the image to white over half a second. Post and share act only in Selfie state. Share
 * records its own metric, prepares the image file and a share callback, then runs the post path.
 * The JPG is made once per popup and written to disk, and the player's headshot loads
 * asynchronously and is released on destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using pellaNo.Objects;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo.Pooling;

public class SelfieSharePopup : Popup {
    [SerializeField] protected RawImage selfieImage;
    [SerializeField] protected gtUIText selfieMessage;
    [SerializeField] protected gtUIText title;
    [SerializeField] protected gtUIText popupMessage;
    [SerializeField] protected RawImage playerHeadshot;

    public delegate void SharePopupDelegate(SelfieSharePopup popup);
    public event SharePopupDelegate OnShareCompleteEvent, OnChangeSelfieEvent;

    // caching for sharing
    private string selfieSavePath;
    private byte[] selfieBytes;
    /// <summary>
    /// When true, a post also awards the selfie mastery.
    /// </summary>
    private bool selfieOnlySource;
    /// <summary>
    /// Set by a tracked share so that the post it triggers does not also log SELFIE_POST.
    /// </summary>
    private bool shareWasPressed;

    public double FameReward { get; set; }

    private HeadshotStudio loader;
    /// <summary>
    /// Set once the post path runs in Selfie state; OnDestroy then deactivates the engine and
    /// resets it to None.
    /// </summary>
    private bool shouldDisableSelfieEngine;

    protected SelfieEngine engine;

    public void SetTitle(string title) {
        this.title.text = title;
    }

    public void SetPopupMessage(string popupMessage) {
        this.popupMessage.text = popupMessage;
    }

    public void SetPostMessage(string postMessage) {
        this.selfieMessage.text = postMessage;
    }

    public void SetSelfieSource(bool selfieOnly) {
        this.selfieOnlySource = selfieOnly;
    }

    public virtual void HandlePostToFeedButtonPressed() {
        // Ignored unless the engine is showing a live selfie.
        if (engine.engineState != SelfieEngine.State.Selfie)
            return;

        // Only track metrics if the popup is actually open
        if (IsOpened() == true) {
            // Track feed post
            Player player = GameManager.Instance.GetGtComponent<Player>();
            AnalyticsManager analytics_manager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            VariableTable variable_table = GameManager.Instance.GetGtComponent<VariableTable>();
            // As an example, num_selfie_posts 4 becomes 5, and 5 is sent as the event value.
            if (player != null && player.Data != null && analytics_manager != null && variable_table != null && !shareWasPressed) {
                variable_table.SetValue("num_selfie_posts", variable_table.GetValue("num_selfie_posts") + 1);
                Dictionary<string, object> additional_params = new Dictionary<string, object>();
                analytics_manager.AddPlayerData(additional_params);
                analytics_manager.LogEvent("SELFIE_POST", "SOCIAL", "SELFIE_POST", null, player.Data.CurrentLevel, variable_table.GetValue("num_selfie_posts"), additional_params);
            }

            // Joins the cached file name to the player selfie folder, generating and writing the
            // JPG first if that has not happened yet.
            MakePost(SelfieCache.GetPlayerSelfieSavePath() + GetSelfieSavePath());

            if (this.selfieOnlySource)
                GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("selfie", 1);

            SaveSelfieToPhotoAlbum();

            // The popup closes before listeners are notified and before the Feed scene transition
            // starts.
            OnCloseButton();

            if (OnShareCompleteEvent != null)
                OnShareCompleteEvent(this);

            GameManager.Instance.GetGtComponent<SocialNetwork>().OpenFeedFromHud = false;
            gtSceneManager.Instance.StartSceneTransition("Feed");
        }

        // Runs even when the popup is not open, as long as the engine was in Selfie state.
        shouldDisableSelfieEngine = true;
    }

    public virtual void HandleShareItButtonPressed() {
        if (engine.engineState != SelfieEngine.State.Selfie)
            return;

        // Only track metrics if the popup is actually open
        if(IsOpened() == true) {
            // Track share
            Player player = GameManager.Instance.GetGtComponent<Player>();
            AnalyticsManager analytics_manager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            VariableTable variable_table = GameManager.Instance.GetGtComponent<VariableTable>();
            if (player != null && player.Data != null && analytics_manager != null && variable_table != null) {
                variable_table.SetValue("num_selfie_shares", variable_table.GetValue("num_selfie_shares") + 1);
                Dictionary<string, object> additional_params = new Dictionary<string, object>();
                analytics_manager.AddPlayerData(additional_params);
                analytics_manager.LogEvent("SELFIE_SHARE", "SOCIAL", "SELFIE_SHARE", null,
                    player.Data.CurrentLevel, variable_table.GetValue("num_selfie_shares"), additional_params);

                // Only a tracked share suppresses the post metric in the post call that follows.
                shareWasPressed = true;
            }

		    // Writes the JPG now so the file exists before the share callback can serve it.
		    GenerateTextureData();

			string socialText = "Check out my selfie! #selfiegame ";
            if ( !string.IsNullOrEmpty( GameManager.Instance.AndroidStoreLink ) ) {
                socialText += GameManager.Instance.AndroidStoreLink;
            }

            // The callback runs when CustomAndroidUtils invokes it. It serves the full file path
            // with socialText and awards the share mastery. Sharing then always runs the post
            // path, which closes the popup and moves to the Feed scene.
            if( CustomAndroidUtils.Instance != null ) {
                CustomAndroidUtils.Instance.SetImageShareCallback( delegate() {
					GameManager.Instance.GetGtComponent<SocialManager>().ServeContent( SelfieCache.GetPlayerSelfieSavePath() + GetSelfieSavePath(), socialText, null );
					GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("share",1);
                } );
            } 

            //Post on feed
            HandlePostToFeedButtonPressed();
        }
    }

    public override void AndroidClose() {
        base.AndroidClose();
        // Closing through the Android path also posts the selfie, unless the engine has left
        // Selfie state.
        HandlePostToFeedButtonPressed();
    }

    protected virtual void MakePost(string selfiePath) {
        SocialNetwork social_network = GameManager.Instance.GetGtComponent<SocialNetwork>();
        // The post carries the message text, FameReward and the server post TTL.
        uint post_ttl = SocialNetworkLayer.ServerPostTTL;

        social_network.MakePlayerPost(this.selfieMessage.text, this.FameReward, post_ttl, selfiePath, true, null);
    }

    public void HandleChangeSelfieButtonPressed() {
        if(IsOpened() == true) {
            OnCloseButton();

            if(OnChangeSelfieEvent != null)
                OnChangeSelfieEvent(this);
        }
    }

    protected override void Awake() {
        base.Awake();
        engine = GameManager.Instance.GetGtComponent<SelfieEngine>();
    }

	protected virtual void Start() {
	    loader = GameManager.Instance.GetGtComponent<HeadshotStudio>();
	    playerHeadshot.gameObject.SetActive(false);
	    // The headshot stays hidden until LoadedHeadshot receives a non-null texture.
	    loader.LoadHeadshot(GameManager.Instance.GetGtComponent<Player>().PlayerId, LoadedHeadshot);
	}

    protected override void OnDestroy() {
        base.OnDestroy();

        if ( loader != null && playerHeadshot != null ) {
            // Hands the current headshot texture back to HeadshotStudio.
            loader.ReleaseHeadshot(playerHeadshot.texture as Texture2D);
        }

        if (shouldDisableSelfieEngine) {
            engine.SetActive(false);
            engine.engineState = SelfieEngine.State.None;
        }
    }

    private void OnEnable() {
        // Restarts every time the popup is enabled.
        StartCoroutine(WaitForHeadshot());
    }

    private IEnumerator WaitForHeadshot() {
        // Black hides the image until the engine leaves Headshot state.
        while (engine.engineState == SelfieEngine.State.Headshot) {
            selfieImage.color = Color.black;
            yield return null;
        }
        // The fade starts from the image's current colour, which is black if it had to wait.
        Color fadeFromColor = selfieImage.color;

        EnableSelfieEngine();

        float animElapsedTime = 0.0f;
        float totalAnimTime = 0.5f;
        while (animElapsedTime < totalAnimTime) {
            // Linear fade over 0.5s: at 0.25s elapsed the colour is halfway between fadeFromColor
            // and white.
            selfieImage.color = Color.Lerp(fadeFromColor, Color.white, animElapsedTime/totalAnimTime);
            animElapsedTime += Time.deltaTime;
            yield return null;
        }
        // Snaps to white because the last frame's fraction stays below 1.
        selfieImage.color = Color.white;
    }

    protected virtual void EnableSelfieEngine () {
        engine.engineState = SelfieEngine.State.Selfie;
        engine.SetActive(true);
        selfieImage.texture = engine.SelfieTexture;
    }

    #region Sharing Helpers

    // Get the selfieSavePath var, generating if null
    private string GetSelfieSavePath() {
        if(string.IsNullOrEmpty(selfieSavePath)) {
            GenerateTextureData();
        }

        return selfieSavePath;
    }

    // Get the selfieBytes byte array, generating if null
    private byte[] GetSelfieTextureBytes() {
        if(selfieBytes == null) {
            GenerateTextureData();
        }

        return selfieBytes;
    }

    // Generate the texture data and save off to selfieBytes and selfiePath
    private void GenerateTextureData() {
        SelfieEngine engine = gtStaticComponent<SelfieEngine>.Instance;
        // The guard makes generation happen once per popup; it reads the static engine instance
        // rather than the cached field.
        if(selfieBytes == null && string.IsNullOrEmpty(selfieSavePath) && engine != null) {
            Texture2D texture = engine.GetTexture();

            // On screens that use 2x assets the texture is halved, for example 1024x768 to
            // 512x384, before encoding.
            if(gtScreen.Use2xAssets())
                TextureScale.Bilinear(texture, texture.width / 2, texture.height / 2);

            // Encoded at JPG quality 85.
            selfieBytes = texture.EncodeToJPG(85);

            // save the image to disk
            selfieSavePath = GetImgPath(selfieBytes);

            // The texture is destroyed once its bytes have been written.
            GameObject.Destroy(texture);
        }
    }

    private void SaveSelfieToPhotoAlbum() {
    }

    private string GetImgPath(byte[] imageData) {
        // use a random name to prevent 2 users conflicting
        string imageNameStr = string.Format("Selfie{0}.jpg", gtHelpers.GUID());

        // add the local directory path
        string fullSavePath = SelfieCache.GetPlayerSelfieSavePath() + imageNameStr;

        // save to cache
        try {
            // On IOException the disk-full popup is shown and the name is still returned.
            File.WriteAllBytes(fullSavePath, imageData);
        } catch(IOException) {
            GameManager.Instance.DisplayDiskFullPopup();
        }

        return imageNameStr;
    }

	private void LoadedHeadshot(Texture2D headshot) {
		if ( playerHeadshot != null) {
			// Releases any earlier texture before replacing it, and the image shows only for a
			// non-null headshot.
			loader.ReleaseHeadshot(playerHeadshot.texture as Texture2D);
	        playerHeadshot.texture = headshot;
	        playerHeadshot.gameObject.SetActive(headshot != null);
	    }
	}

    #endregion
}
