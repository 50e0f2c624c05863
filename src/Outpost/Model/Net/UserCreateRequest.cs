using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    /// <summary>
    /// Asks for a new user. The platform fields are null when the player never signed in to the
    /// platform; Lang is the language id set at bootstrap and TimeZoneOffset the whole hours of the
    /// device time zone.
    /// </summary>
    [Serializable]
    public class UserCreateRequest : WebServiceRequestData
    {
        public string PlatformUserId;
        public string PlatformUserName;
        public string PlatformId;
        public string DeviceId;
        public uint ClientVersion;
        public string Lang;
        public int TimeZoneOffset;

        public UserCreateRequest(string platformUserId, string platformUserName, string platformId, string deviceId, uint clientVersion, string lang, int timeZoneOffset)
        {
            this.PlatformUserId = platformUserId;
            this.PlatformUserName = platformUserName;
            this.PlatformId = platformId;
            this.DeviceId = deviceId;
            this.ClientVersion = clientVersion;
            this.Lang = lang;
            this.TimeZoneOffset = timeZoneOffset;
        }
    }
}
