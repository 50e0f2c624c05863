using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// One step of the Survival safe zone: from Time seconds into the game the zone shrinks over
    /// Duration seconds to Size percent of the full radius.
    /// </summary>
    [Serializable]
    public class CMShrink
    {
        public float Time;
        public float Duration;
        public float Size;
    }
}
