using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    /// <summary>
    /// The new user, with the same fields as a login answer.
    /// </summary>
    [Serializable]
    public class UserCreateResponse : UserAuthResponse
    {
    }
}
