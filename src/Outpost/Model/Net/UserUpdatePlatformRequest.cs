using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    /// <summary>
    /// Links the logged user to the platform account signed in on this device.
    /// </summary>
    [Serializable]
    public class UserUpdatePlatformRequest : WebServiceRequestData
    {
        public string PlatformUserId;
        public string PlatformUserName;

        public UserUpdatePlatformRequest(string platformUserId, string platformUserName)
        {
            this.PlatformUserId = platformUserId;
            this.PlatformUserName = platformUserName;
        }
    }
}
