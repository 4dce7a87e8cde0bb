/*
 * Shared base for reward rows where several subclasses sit on one GameObject. Before one of them
 * is initialised, DisableOtherComponentObjects hides the other components' collect buttons and
 * backgrounds and clears their IsEnabled flags. InitCommon then enables this component, shows only
 * positive rewards, and shows the button if requested.
 */
using pellaNo.UI;
using UnityEngine;
using UnityEngine.UI;

public abstract class MFThresholdUI : MonoBehaviour
{
    [SerializeField]
    private GameObject collectButton = null;

    [SerializeField]
    private gtUIText cashRewardText = null;

    [SerializeField]
    private gtUIText gemsRewardText = null;

    [SerializeField]
    private gtUIText energyRewardText = null;

    [SerializeField]
    private GameObject cashRewardObj = null;

    [SerializeField]
    private GameObject gemsRewardObj = null;

    [SerializeField]
    private GameObject energyRewardObj = null;

    [SerializeField]
    private GameObject background = null;

    /// <summary>
    /// Filled in Awake with every MFThresholdUI on this GameObject, including this one, which the
    /// loop skips.
    /// </summary>
    private MFThresholdUI[] thresholdComponents;

    public MFBaseUI Base { get; private set; }
    /// <summary>
    /// Set by InitCommon and cleared by DisableComponentObjects. Subclasses check it so that a
    /// hidden component ignores collect presses.
    /// </summary>
    protected bool IsEnabled { get; private set; }

    private void Awake()
    {
        Base = GetComponent<MFBaseUI>(); 
        thresholdComponents = GetComponents<MFThresholdUI>();
    }

    public abstract void OnCollectButton();

    public void DisableOtherComponentObjects()
    {
        for (int i = 0; i < thresholdComponents.Length; ++i)
        {
            if (thresholdComponents[i] != this)
            {
                thresholdComponents[i].DisableComponentObjects();
            }
        }
    }

    public virtual void DisableComponentObjects()
    {
        IsEnabled = false;
        collectButton.SetActive(false);
        background.SetActive(false);
    }

    protected void InitCommon(bool showCollectButton, int energyReward, int cashReward, int gemsReward)
    {
        IsEnabled = true;
        // A reward of zero or less hides its object, but its text is still written, e.g. a
        // cashReward of 0 gives "+0" under a hidden object.
        cashRewardObj.SetActive(cashReward > 0);
        gemsRewardObj.SetActive(gemsReward > 0);
        energyRewardObj.SetActive(energyReward > 0);

        cashRewardText.text = "+" + cashReward;
        gemsRewardText.text = "+" + gemsReward;
        energyRewardText.text = "+" + energyReward;

        collectButton.SetActive(showCollectButton);
        background.SetActive(true);
    }
}
