/*
 * Exposes Facebook login, profile lookups, profile images and invites to the game as a component.
 * Most calls forward to ASocial_Wrapper.Instance, and each forward is skipped quietly when that
 * instance is null, so calls made before the wrapper exists have no effect. Several entry points
 * first check the "sdk_facebook" kill switch. OnPostLoadInit starts the SDK and subscribes the
 * login success and failure handlers. Those handlers, like the other protected virtual handlers,
 * only log unless a subclass overrides them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using pellaNo.Objects;
using pellaNo.Utilities;


namespace pellaNo.Social
{
    public class gtFacebook : gtStaticComponent<gtFacebook>
    {
        /// <summary>
        /// Tag passed to gtLogger by the event handlers so their messages are grouped under one
        /// category.
        /// </summary>
        private const string LoggerTag = "social";

        [SerializeField]
        string[] readPermissions = null;

        /// <summary>
        /// Set in the Unity inspector; HasPublishPermissions checks each entry against
        /// currentSessionPermissions.
        /// </summary>
        [SerializeField]
        string[] publishPermissions = null;

        /// <summary>
        /// Used by ShowInviteWindow; an empty value is logged there but does not stop the invite.
        /// </summary>
        [SerializeField]
        string appId = string.Empty;

        /// <summary>
        /// Permission names that HasPublishPermissions treats as granted for the current session.
        /// </summary>
        List<string> currentSessionPermissions = new List<string>();

        public void LogIn()
        {
            if (ASocial_Wrapper.Instance != null)
            {
                ASocial_Wrapper.Instance.LoginFB();
            }
            
        }

        public void ReauthorizeWithPublishPermissions()
        {
        }

        /// <summary>
        /// Reports false when the wrapper is missing, so callers cannot tell "no wrapper" from
        /// "logged out".
        /// </summary>
        public bool IsLoggedIn()
        {
            if (ASocial_Wrapper.Instance != null)
            {
                return ASocial_Wrapper.Instance.IsFacebookLoggedIn();
            }

            return false;
        }

        public void LogOut()
        {
            if (ASocial_Wrapper.Instance != null)
            {
                ASocial_Wrapper.Instance.LogoutFB();
            }
           
        }

        /// <summary>
        /// Array.TrueForAll returns true for an empty array, so with no publish permissions
        /// configured this reports true; if publishPermissions is null it throws
        /// ArgumentNullException.
        /// </summary>
        public bool HasPublishPermissions()
        {
            return Array.TrueForAll(publishPermissions, permission => currentSessionPermissions.Contains(permission));
        }

        public void PostToWall(string message, Action<string, object> callback)
        {
        }

        public void PostToWall(byte[] imageData, string message, Action<string, object> callback)
        {
        }

        public void GetMe(Action<string, Prime31.FacebookMeResult> callback)
        {
            if (ASocial_Wrapper.Instance != null)
            {
                ASocial_Wrapper.Instance.GetMe(callback);
            }
        }

        public void GetFriends(Action<string, Prime31.FacebookFriendsResult> callback)
        {
            if (ASocial_Wrapper.Instance != null)
            {
                ASocial_Wrapper.Instance.GetFriends(callback);
            }
        }
        
        /// <summary>
        /// Returns without invoking the callback when the kill switch is on, so callers waiting on
        /// it get no reply.
        /// </summary>
        public void GetProfileImage(string profileId, Action<string, Texture2D> callback)
        {
            if (KillSwitchManager.IsKilled("sdk_facebook"))
            {
                return;
            }

            // The lambda captures profileId so the callback can tell which user's image arrived,
            // since several fetches may be pending at once.
            Prime31.Facebook.instance.fetchProfileImageForUserId(profileId, delegate(Texture2D loadedTexture)
            {
                // The null check sits inside the delegate, so passing no callback still starts the
                // fetch.
                if (callback != null)
                {
                    callback(profileId, loadedTexture);
                }
            });
        }

        /// <summary>
        /// Both branches return false, so this always reports that the composer is unavailable.
        /// </summary>
        public bool CanUseFacebookComposer()
        {
            if (KillSwitchManager.IsKilled("sdk_facebook"))
            {
                return false;
            }

            return false;
        }

        public void ShowFacebookComposer(string message, string localImagePath)
        {
            if (!KillSwitchManager.IsKilled("sdk_facebook"))
            {
            }
        }

        public void ShowInviteWindow(string inviteTitle, string inviteMessage)
        {
            if (KillSwitchManager.IsKilled("sdk_facebook"))
            {
                return;
            }

            // This check only logs; execution continues and the invite is still requested with the
            // empty id.
            if (String.IsNullOrEmpty(appId))
            {
                gtLogger.Log("gtFacebook", "Tried to show the invite window without having set the Facebook app id for the game.");
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            values.Add("app_id", appId);
            values.Add("title", inviteTitle);
            values.Add("message", inviteMessage);

            // The wrapper receives this enum-keyed dictionary; each key is added once, so Add
            // cannot throw on a duplicate.
            Dictionary<Zenmetor.Plugins.ASocial.Facebook.AppRequestType, string> inviteValues = new Dictionary<Zenmetor.Plugins.ASocial.Facebook.AppRequestType, string>();
            inviteValues.Add(Zenmetor.Plugins.ASocial.Facebook.AppRequestType.Message, inviteMessage);
            inviteValues.Add(Zenmetor.Plugins.ASocial.Facebook.AppRequestType.Title, inviteTitle);

            if (ASocial_Wrapper.Instance != null)
            {
                ASocial_Wrapper.Instance.RequestFacebookInvite(inviteValues);
            }

        }

        #region Overrides

        /// <summary>
        /// The order matters: base initialisation runs first, then InitFB, then the handlers are
        /// subscribed. With the kill switch on, the method returns before InitFB, so no login
        /// events are ever handled.
        /// </summary>
        public override void OnPostLoadInit()
        {
            base.OnPostLoadInit();
            if (KillSwitchManager.IsKilled("sdk_facebook"))
            {
                gtLogger.Log("FACEBOOK killswitch is active");
                return;
            }
            if (ASocial_Wrapper.Instance != null)
            {
                ASocial_Wrapper.Instance.InitFB();
                // Subscribing after InitFB means a login event raised during initialisation itself
                // would not reach these handlers.
                ASocial_Wrapper.Instance.OnFacebookLogin += HandleSessionOpenedEvent;
                ASocial_Wrapper.Instance.OnFacebookLoginFail += HandleLoginFailedEvent;
            }
        }

        #endregion

        /// <summary>
        /// Protected virtual so a subclass can react to a login; the base version only logs.
        /// </summary>
        protected virtual void HandleSessionOpenedEvent()
        {

            gtLogger.Log(LoggerTag, "Facebook session opened successfully.");
        }

        protected virtual void HandlePreLoginSucceededEvent()
        {
            gtLogger.Log(LoggerTag, "Facebook Pre Login event.");
        }

        /// <summary>
        /// The error object is formatted into the message through its ToString.
        /// </summary>
        protected virtual void HandleLoginFailedEvent(Prime31.P31Error error)
        {
            gtLogger.Log(LoggerTag, "Facebook login failed with error: {0}", error);
        }
        
        protected virtual void HandleDialogCompletedWithUrlEvent(string urlEvent)
        {
            gtLogger.Log(LoggerTag, "Facebook dialog completed with url: {0}", urlEvent);
        }

        protected virtual void HandleDialogFailedEvent(Prime31.P31Error error)
        {
            gtLogger.Log(LoggerTag, "Facebook dialogue failed with error: {0}", error);
        }

        protected virtual void HandleGraphRequestCompletedEvent(object graphRequestReponse)
        {
            gtLogger.Log(LoggerTag, "Facebook graph request completed with response: {0}", graphRequestReponse);
        }

        protected virtual void HandleGraphRequestFailedEvent(Prime31.P31Error error)
        {
            gtLogger.Log(LoggerTag, "Facebook graph request failed with error: {0}", error);
        }

        protected virtual void HandleFacebookComposerCompletedEvent(bool isSuccessful)
        {
            gtLogger.Log(LoggerTag, "Facebook composer completed. isSuccessful={0}", isSuccessful);
        }

        protected virtual void HandleReauthorizationSucceededEvent()
        {
            gtLogger.Log(LoggerTag, "Facebook reauthorization successful!");
        }

        /// <summary>
        /// Unlike the other failure handlers, this one does not include the error in its log
        /// message.
        /// </summary>
        protected virtual void HandleReauthorizationFailedEvent(Prime31.P31Error error)
        {
            gtLogger.Log(LoggerTag, "Facebook reauthorization failed.");
        }

        /// <summary>
        /// The dictionary is formatted directly, so the log shows its type rather than its entries.
        /// </summary>
        protected virtual void HandleShareDialogSucceededEvent(Dictionary<string, object> data)
        {
            gtLogger.Log(LoggerTag, "Facebook share dialogue succeeded with data: {0}", data);
        }

        protected virtual void HandleShareDialogFailedEvent(Prime31.P31Error error)
        {
            gtLogger.Log(LoggerTag, "Facebook share dialogue failed with error: {0}", error);
        }

        #region Private methods

        private void UpdatePermissions()
        {
        }

        #endregion
    }
}
