/*
 * Test harness that shows the SelfieEngine's live texture; its button handlers show a captured
 * selfie or a headshot in separate RawImages.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestSelfieEngine : MonoBehaviour
{
    [SerializeField]
    private RawImage selfiePreview;
    [SerializeField]
    private RawImage finalSelfie;
    [SerializeField]
    private RawImage headshot;

    private SelfieEngine engine;

    private void Start()
    {
        engine = GameManager.Instance.GetGtComponent<SelfieEngine>();

        selfiePreview.texture = engine.SelfieTexture;
        finalSelfie.gameObject.SetActive(false);
        headshot.gameObject.SetActive(false);
    }

    public void HandleFinalSelfie()
    {
        // The previous capture is destroyed before it is replaced, so each press frees the earlier
        // texture.
        if (finalSelfie.texture != null)
        {
            Destroy(finalSelfie.texture);
        }

        finalSelfie.gameObject.SetActive(true);
        finalSelfie.texture = engine.GetTexture();
    }
    
    public void HandleHeadshot()
    {
        if (headshot.texture != null)
        {
            Destroy(headshot.texture);
        }

        headshot.gameObject.SetActive(true);
        // The headshot texture arrives only when the coroutine calls back; until then the image is
        // shown without a new texture.
        StartCoroutine(engine.GetHeadshotTexture(null, (Texture2D createdHeadshot) => 
            {
                headshot.texture = createdHeadshot;
            }));
    }

    public void SetEngineActive()
    {
        engine.SetActive(true, null);
    }
}
