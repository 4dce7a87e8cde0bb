using UnityEngine;
using pellaNo.UI;

/// <summary>
/// Tiers are filled in reward order, so the bar and the reward list must list rewards the same way.
/// </summary>
public class PromoProgress : MonoBehaviour
{

    // Progress bar parent objects for the first three tiers.
    [SerializeField] private ProgressTier[] progressTiers;

    // Mini currency icon to show on progress bar (used for wwf so far)
    [SerializeField] private gtImage eventIcon;

    /// <summary>
    /// Tiers start hidden so that only tiers backed by a reward become visible in Init.
    /// </summary>
    public void Awake()
    {
        // Start clean: everything off.
        DisableAllTiers();
    }

    /// <summary>
    /// Initializes the progress bar fills using the reward progress on an event-type promo.
    /// NOTE: Rewards are expected to be displayed in the same order here as they're displayed in PromoContent.
    /// </summary>
    public void Init(Promo promo)
    {
        // Don't work for non-event promos.
        if (promo.PromoType != PromoTypes.EventPromo)
        {
            // Community promos are rejected here too, even though ContentsItem numbers them.
            gtLogger.LogWarning("game", "Can't use promo of non-event type to init a PromoProgress object");
            return;
        }

        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        // Turn them all off to start then turn them on dynamically (makes data demands more loose).
        DisableAllTiers();

        int totalRequired = 0;
        int sumRequired = 0;
        bool  currentFound = false;
        // Read progress on each reward and fill corresponding progress bar.
        for (int i = 0; i < promo.Rewards.Count; i++)
        {
            // For now only support 6 progress bars for 6 rewards.
            if (i > (6 - 1))
            {
                gtLogger.LogWarning("game", "PromoProgress can only display 6 event promo rewards. Too many rewards defined in CSV.");
                break;
            }

            PromoReward reward = promo.Rewards[i];

            float progressRequired;
            float progressTotalRequired;
            float progress = promo.GetProgressForReward(reward, out progressRequired, out progressTotalRequired);

            // sumRequired accumulates each reward's total, while totalRequired keeps the highest
            // progress reached so far. For totals 10 and 20 with progress 10 and 15, the second
            // tier reads "15/30".
            sumRequired += (int)progressTotalRequired;
            if (totalRequired < (int)progressRequired)
            {
                totalRequired = (int)progressRequired;
            }

            // Only the first unfinished tier shows the "progress/total" text, and every other tier
            // is left blank.
            if (progressRequired < progressTotalRequired && !currentFound)
            {
                currentFound = true;
                progressTiers[i].progressText.text = totalRequired.ToString() + "/" + sumRequired.ToString();
            }
            else
            {
                progressTiers[i].progressText.text = string.Empty;
            }

            
            // Fill is taken directly from the promo progress, so it is expected to be in the 0 to
            // 1 range.
            progressTiers[i].progressFill.fillAmount = progress;
            progressTiers[i].tierParent.SetActive(true);
        }

        // Set the currency icon for events that have the same currency rewards.
        PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        if (promoManager && eventIcon && !string.IsNullOrEmpty(promo.EventCurrencyIcon))
        {
            // promo.Init() caches the icon but doesn't hold a direct reference (for non FWG/WWF promos).
            Sprite eventCurrencyIcon = null;
            // The 2x variant is tried first on high-resolution screens, and the plain icon is used
            // as a fallback.
            if (gtScreen.Use2xAssets())
            {
                eventCurrencyIcon = iconCache.GetIconFromCache(promo.EventCurrencyIcon + "_2x");
            }
            if (eventCurrencyIcon == null)
            {
                eventCurrencyIcon = iconCache.GetIconFromCache(promo.EventCurrencyIcon);
            }

            if (eventCurrencyIcon != null)
            {
                eventIcon.sprite = eventCurrencyIcon;
                eventIcon.sprite2x = eventCurrencyIcon;
            }
            // Native size followed by a 0.6 scale keeps the icon small, and this runs even when no
            // icon was found.
            eventIcon.SetNativeSize();
            eventIcon.LocalScale = new Vector3(0.6f, 0.6f, 0.6f);
            eventIcon.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Ensure that all progress tiers are initially disabled.
    /// </summary>
    private void DisableAllTiers()
    {
        foreach(var tier in progressTiers )
        {
            if( tier != null && tier.tierParent != null )
            {
                tier.tierParent.SetActive(false);
            }
        }
        if (eventIcon)
        {
            eventIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Additional custom data about progress bars that needs to be stored in the inspector.
    /// </summary>
    [System.Serializable]
    public class ProgressTier
    {
        public GameObject tierParent;
        public gtImage progressFill;
        public gtUIText progressText;
    }

}
