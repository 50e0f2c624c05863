using System;

namespace Pellabex.Outpost.Model.Admin
{
    /// <summary>
    /// One web service environment. Uri is the base of the config and model routes, without a
    /// trailing slash.
    /// </summary>
    [Serializable]
    public class OutpostEnvironment
    {
        public string Uri;
    }
}
