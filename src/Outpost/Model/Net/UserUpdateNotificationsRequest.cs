using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    /// <summary>
    /// Sends the push notification token of this device for the logged user.
    /// </summary>
    [Serializable]
    public class UserUpdateNotificationsRequest : WebServiceRequestData
    {
        public string Token;

        public UserUpdateNotificationsRequest(string token)
        {
            this.Token = token;
        }
    }
}
