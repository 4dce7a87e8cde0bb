/*
 * Shows project results without a posting option: stars and rewards for the instance, and when the
 * close animation ends, a scene transition back to the current location. The close handler removes
 * itself, so each SetProjectInstance call triggers at most one transition.
 */
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.Manager;
using UnityEngine;
using UnityEngine.UI;


public class ProjectNoPostPopup : SimplePopup
{
    #region Members

    [SerializeField]
    private ProjectFinalStarsUI starsUI;

    [SerializeField]
    private Transform rewardContainer;

    #endregion Members

    public void SetProjectInstance(pellaNo.Manager.gtProjectManager.ProjectInstance instance)
    {
        starsUI.SetProjectProgress(instance);

        Dictionary<string, int> rewards = GameManager.Instance.GetGtComponent<ProjectManager>().GetRewardsForProject(instance);
        RewardDisplayer rd = new RewardDisplayer();
        rd.DisplayRewards(rewards, rewardContainer,true);

        OnCloseAnimFinished += HandleOnCloseAnimFinished;
    }

    private void HandleOnCloseAnimFinished()
    {
        // Unsubscribing first keeps the transition from running again on a later close.
        OnCloseAnimFinished -= HandleOnCloseAnimFinished;
        GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(gtLocation.CurrentLocation.Data, string.Empty);
    }
}
