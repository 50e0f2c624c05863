using UnityEngine;

namespace Pellabex.Outpost.Model.Admin
{
    /// <summary>
    /// Build settings shipped as the Data/Admin/AdminModel resource: the client version sent with
    /// every config, model and login request, and the web service environments, of which
    /// CurrentEnvironmentIndex picks the one in use.
    /// </summary>
    public class AdminModel : ScriptableObject
    {
        public int Version;

        public int CurrentEnvironmentIndex;

        public OutpostEnvironment[] Environments;
    }
}
