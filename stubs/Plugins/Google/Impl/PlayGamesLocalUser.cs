// Stand-in for Google Play Games' local user (namespace Google.Impl): nobody is signed in, and signing in fails but still answers.
using System;
using UnityEngine.SocialPlatforms;

namespace Google.Impl
{
    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated
        {
            get { return false; }
        }

        public string id
        {
            get { return string.Empty; }
        }

        public string userName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Answers at once that the player is not signed in.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            callback?.Invoke(false);
        }
    }
}
