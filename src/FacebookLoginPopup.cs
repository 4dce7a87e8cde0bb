/*
 * Prompts a login with a title, a message and a row of currency rewards, then starts the login and
 * closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using pellaNo.UI;
using pellaNo.GameSystems;

public class FacebookLoginPopup : Popup {
    [SerializeField] gtUIText title;
    [SerializeField] gtUIText message;

    [SerializeField] GameObject rewardParent;
    [SerializeField] RewardUIItem rewardPrefab;

    public void Init(string title, string text, List<TaskCurrency> rewards) {
        this.title.text = title;
        this.message.text = text;

        if (rewards != null) {
            // One reward item is made per currency, labelled with a plus sign, so 25 gems becomes
            // "+25"; a null list leaves the row empty.
            foreach (TaskCurrency currency in rewards) {
                RewardUIItem rewardItem = Instantiate(rewardPrefab);
                rewardItem.SetRewardIcon(currency.Name);
                rewardItem.RewardText = "+"+currency.Amount;
                rewardItem.transform.SetParent(rewardParent.transform);
            }
        }
    }


    public void HandleLoginPressed() {
        FacebookManager fbMgr = GameManager.Instance.GetGtComponent<FacebookManager>();
        // Handlers are attached before LogIn so that results reported during login reach the
        // popup-specific success and failure handlers; failure is hooked only when the wrapper
        // instance exists.
        fbMgr.OnFacebookLogin += fbMgr.OnFacebookLoginFromPopup;

        if (ASocial_Wrapper.Instance != null)
            ASocial_Wrapper.Instance.OnFacebookLoginFail += fbMgr.OnFacebookFailLoginFromPopup;

        fbMgr.LogIn();
        OnCloseButton();
    }

}
