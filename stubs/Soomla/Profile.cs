// Plain stand-in for Soomla Profile (Facebook, Twitter, Google sign-in and posting): no network; logins answer at once
// (tests may make them cancel or fail), posts are kept in Posts and printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Profile
{
    public enum Provider
    {
        FACEBOOK,
        TWITTER,
        GOOGLE
    }

    public enum SocialActionType
    {
        UPDATE_STORY,
        UPLOAD_IMAGE
    }

    public class UserProfile
    {
        public Provider Provider;

        public UserProfile(Provider provider)
        {
            Provider = provider;
        }
    }

    public class SocialPost
    {
        public Provider Provider;
        public SocialActionType Action;
        public string Message;
        public string Name;
        public string Caption;
        public string Description;
        public string Link;
        public string PictureUrl;
        public string FileName;
    }

    public static class ProfileEvents
    {
        public static Action<Provider, string> OnLoginStarted = delegate { };
        public static Action<UserProfile, string> OnLoginFinished = delegate { };
        public static Action<Provider, string> OnLoginCancelled = delegate { };
        public static Action<Provider, string, string> OnLoginFailed = delegate { };
        public static Action<Provider, SocialActionType, string> OnSocialActionStarted = delegate { };
        public static Action<Provider, SocialActionType, string> OnSocialActionFinished = delegate { };
        public static Action<Provider, SocialActionType, string> OnSocialActionCancelled = delegate { };
        public static Action<Provider, SocialActionType, string, string> OnSocialActionFailed = delegate { };
    }

    public static class SoomlaProfile
    {
        public static bool LoginCancels;
        public static bool LoginFails;
        public static readonly List<SocialPost> Posts = new List<SocialPost>();
        private static readonly HashSet<Provider> _loggedIn = new HashSet<Provider>();

        // picks up the logins remembered in KeyValueStorage, as the providers' SDKs keep their sessions
        public static void Initialize()
        {
            _loggedIn.Clear();
            foreach (Provider provider in Enum.GetValues(typeof(Provider)))
            {
                if (KeyValueStorage.GetValue("soomla.profile.loggedIn." + provider) == "1")
                {
                    _loggedIn.Add(provider);
                }
            }
        }

        public static void Login(Provider provider, string payload = "", Reward reward = null)
        {
            ProfileEvents.OnLoginStarted(provider, payload);
            if (LoginCancels)
            {
                ProfileEvents.OnLoginCancelled(provider, payload);
                return;
            }
            if (LoginFails)
            {
                ProfileEvents.OnLoginFailed(provider, "Login to " + provider + " failed", payload);
                return;
            }
            _loggedIn.Add(provider);
            // Stored so that Initialize finds the login again; the real SoomlaProfile logs in
            // through the provider's own SDK.
            KeyValueStorage.SetValue("soomla.profile.loggedIn." + provider, "1");
            if (reward != null)
            {
                reward.Give();
            }
            ProfileEvents.OnLoginFinished(new UserProfile(provider), payload);
        }

        public static bool IsLoggedIn(Provider provider)
        {
            return _loggedIn.Contains(provider);
        }

        public static void UpdateStory(Provider provider, string message, string name, string caption, string description,
            string link, string pictureUrl, string payload = "", Reward reward = null)
        {
            Post(new SocialPost { Provider = provider, Action = SocialActionType.UPDATE_STORY, Message = message, Name = name,
                Caption = caption, Description = description, Link = link, PictureUrl = pictureUrl }, payload, reward);
        }

        public static void UploadImage(Provider provider, string message, string fileName, Texture2D texture,
            string payload = "", Reward reward = null)
        {
            // The texture is dropped and only the message and file name are kept, while the real
            // UploadImage uploads the image to the provider.
            Post(new SocialPost { Provider = provider, Action = SocialActionType.UPLOAD_IMAGE, Message = message,
                FileName = fileName }, payload, reward);
        }

        public static void OpenAppRatingPage()
        {
            Application.OpenURL("market://details?id=com.cyvafen.thebait");
        }

        private static void Post(SocialPost post, string payload, Reward reward)
        {
            ProfileEvents.OnSocialActionStarted(post.Provider, post.Action, payload);
            if (!IsLoggedIn(post.Provider))
            {
                ProfileEvents.OnSocialActionFailed(post.Provider, post.Action, "Not logged in to " + post.Provider, payload);
                return;
            }
            Posts.Add(post);
            Engine.Print(post.Provider + " " + post.Action + ": " + post.Message + " " + (post.Link ?? post.FileName));
            if (reward != null)
            {
                reward.Give();
            }
            ProfileEvents.OnSocialActionFinished(post.Provider, post.Action, payload);
        }
    }
}
