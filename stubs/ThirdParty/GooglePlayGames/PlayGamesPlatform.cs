// Stand-in for the Google Play Games plugin (not its code): a sign-in service that is never signed in unless a test says so.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    /// <summary>
    /// The Play Games social platform. Authenticate succeeds only when a test has put an account
    /// on the "device" with SignInForTests; otherwise it calls back false.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform sInstance;
        private static string sAccountId;
        private static string sAccountName;

        private readonly PlayGamesLocalUser mLocalUser = new PlayGamesLocalUser();

        public static PlayGamesPlatform Instance
        {
            get { return sInstance ?? (sInstance = new PlayGamesPlatform()); }
        }

        public ILocalUser localUser
        {
            get { return mLocalUser; }
        }

        /// <summary>
        /// For tests: the account the next Authenticate signs in as; a null id removes it (the
        /// default), which also signs the current user out.
        /// </summary>
        public static void SignInForTests(string id, string userName)
        {
            sAccountId = id;
            sAccountName = userName;
            if (id == null && sInstance != null)
            {
                sInstance.SignOut();
            }
        }

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration)
        {
            if (sInstance == null)
            {
                sInstance = new PlayGamesPlatform();
            }
        }

        /// <summary>Makes this platform Social.Active.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void SignOut()
        {
            mLocalUser.SetSignedIn(false, "", "");
        }

        private sealed class PlayGamesLocalUser : ILocalUser
        {
            public string userName { get; private set; } = "";
            public string id { get; private set; } = "";
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                bool tHasAccount = sAccountId != null;
                SetSignedIn(tHasAccount, sAccountId ?? "", sAccountName ?? "");
                callback?.Invoke(tHasAccount);
            }

            public void SetSignedIn(bool aSignedIn, string aId, string aUserName)
            {
                authenticated = aSignedIn;
                id = aId;
                userName = aUserName;
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    /// <summary>Client options; none matter here.</summary>
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}
