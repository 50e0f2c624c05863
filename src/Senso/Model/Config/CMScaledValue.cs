using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// An amount that grows with the arena: Base in the first arena (index 0), plus PerArena for
    /// each arena after it.
    /// </summary>
    [Serializable]
    public class CMScaledValue
    {
        public float Base;
        public float PerArena;

        public float Apply(uint arenaIndex)
        {
            return Base + PerArena * arenaIndex;
        }
    }
}
