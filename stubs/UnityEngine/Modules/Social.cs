// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): sign-in always answers "not signed in".
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }

        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private sealed class LocalUser : ILocalUser
        {
            public string id => "0";

            public string userName => string.Empty;

            /// <summary>Never signs in: the callback hears false.</summary>
            public void Authenticate(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }

        public static ILocalUser localUser { get; } = new LocalUser();
    }
}
