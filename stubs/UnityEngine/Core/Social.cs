// Stand-in for Unity's UnityEngine API (not Unity's code): Social and the SocialPlatforms interfaces it uses.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }

    /// <summary>A social platform (e.g. the Google Play Games stand-in) as Social.Active.</summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    /// <summary>Default platform: a user who is never signed in (Authenticate reports false).</summary>
    public sealed class Local : ISocialPlatform
    {
        private sealed class User : ILocalUser
        {
            public string userName => "";
            public string id => "0";
            public bool authenticated => false;

            public void Authenticate(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }

        private readonly User m_User = new User();

        public ILocalUser localUser => m_User;
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform s_Active;

        public static ISocialPlatform Active
        {
            get { return s_Active ?? (s_Active = new Local()); }
            set { s_Active = value; }
        }

        public static ILocalUser localUser => Active.localUser;
    }
}
