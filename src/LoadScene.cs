/*
 * Shows a loading screen with rotating random tips and a simulated progress bar. Awake reads the
 * tips from a CSV text asset and shows one. Update swaps the tip every tipInterval seconds. It
 * also starts FakeProgressBar on the frame GameManager.Instance.AssetDownloading turns true, and
 * stops it and fills the bar on the frame it turns false. The startProgressBar flag makes each of
 * these transitions happen once per download.
 */
using UnityEngine;
using pellaNo.UI;
using pellaNo.Objects;
using System.Collections.Generic;
using pellaNo.Utilities;
using pellaNo;
using pellaNo.Manager;

public class LoadScene : gtLoadScene
{
    #region MonoBehaviour
	public override void Start ()
    {
        base.Start();
    }

  void Awake ()
  {
    LoadTips ();

    if (tips.Count > 0)
    {
      // Random.Range with ints excludes the upper bound, so the index always falls inside tips.
      tipIndex = UnityEngine.Random.Range(0, tips.Count);
      if (hintText != null)
        hintText.text = tips [tipIndex];
    }
  }

    public override void Update ()
    {
      base.Update ();

        if (tips.Count > 0)
        {
            if (timeSinceTip >= tipInterval)
            {
                int oldIndex = tipIndex;
                int newIndex = UnityEngine.Random.Range(0, tips.Count);
                // A repeated pick moves to the next tip and wraps at the end. With 3 tips and old
                // index 2, a pick of 2 becomes 0. A single tip is simply shown again.
                if (tips.Count > 1 && newIndex == oldIndex)
                {
                    if (newIndex >= tips.Count - 1)
                        newIndex = 0;
                    else
                        newIndex++;
                }

                tipIndex = newIndex;
                hintText.text = tips[tipIndex];
                timeSinceTip = 0f;
            }
        }

        timeSinceTip += Time.deltaTime;

      if (GameManager.Instance.AssetDownloading)
      {
        if (!startProgressBar)
        {
          startProgressBar = true;
          // The handle is kept so that Update can stop the coroutine when downloading ends.
          progressBarCoroutine = StartCoroutine (FakeProgressBar ());
        }
      }
      else
      {
        if (startProgressBar)
        {
          startProgressBar = false;
          if (progressBarCoroutine != null)
            StopCoroutine (progressBarCoroutine);
          progressBar.fillAmount = 1.0f;
        }
      }
    }
    #endregion

    #region Fields
    /// <summary>
    /// How often a new tip is displayed.
    /// </summary>
    [SerializeField]
    private float tipInterval = 1f;

    [SerializeField]
    private gtUIText hintText;

    [SerializeField]
    private TextAsset tipsIOSFile;

    [SerializeField]
    private TextAsset tipsAndroidFile;

    private List<string> tips = new List<string>();
    #endregion

    #region Private Members

    [SerializeField]
    private gtImage progressBar;

    private int tipIndex;
    private float timeSinceTip;

    private bool startProgressBar = false;
    Coroutine progressBarCoroutine;

    /// <summary>
    /// Filling 1/60 per second takes about 30 seconds to reach half. Filling 1/120 per second then
    /// takes about 58 more to reach 0.98 (0.48 × 120). After that it idles until Update stops it.
    /// </summary>
    IEnumerator<WaitForEndOfFrame> FakeProgressBar ()
    {
      progressBar.fillAmount = 0.0f;

      while (progressBar.fillAmount < 0.5f)
      {
        progressBar.fillAmount += Time.deltaTime / 60;
        yield return new WaitForEndOfFrame ();
      }
      while (progressBar.fillAmount < 0.98f)
      {
        progressBar.fillAmount += Time.deltaTime / 120;
        yield return new WaitForEndOfFrame ();
      }

      while (true)
        yield return new WaitForEndOfFrame ();
    }

    private void LoadTips ()
    {
        TextAsset tipAsset = tipsAndroidFile;
        
        // Now check the bundle. If the asset was downloaded update the refrence
        if (tipAsset != null)
        {
            // A bundled asset with the same name replaces the inspector reference.
            TextAsset bundledFile = gtAssetBundleManager.LoadFile<TextAsset>(tipAsset.name);
            if(bundledFile != null)
            {
              tipAsset = bundledFile;
            }
        }

        if (tipAsset == null)
        {
            gtLogger.LogError("LoadScene", "LoadScene is missing a tips csv reference in the inspector.");
            return;
        }

        List<List<string>> csvEntries = gtCSV.GetCSVDataFromTextAsset(tipAsset);

        if (csvEntries != null)
        {
            //get rid of the exported header.
            for (int i = 1; i < csvEntries.Count; ++i)
            {
                List<string> tipRow = csvEntries[i];
                // Only the first column of each row is read, and rows with an empty first cell are
                // skipped.
                if (string.IsNullOrEmpty(tipRow[0]) == false)
                {
                    tips.Add(tipRow[0]);
                }
            }
        }
    }
    #endregion
}
