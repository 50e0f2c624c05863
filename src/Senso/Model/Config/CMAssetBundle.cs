using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// An asset bundle and the client versions (inclusive) it serves.
    /// </summary>
    [Serializable]
    public class CMAssetBundle
    {
        public string Id;
        public bool Active;
        public bool Development;
        public bool Embed;
        public bool Initial;
        public int MinClientVersion;
        public int MaxClientVersion;
        public int VersionIOS;
    }
}
