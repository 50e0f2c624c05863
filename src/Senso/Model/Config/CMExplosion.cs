using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// An explosion: a cylinder of EffectRadius applying its owner, team and enemy effects for one
    /// tick, and, if AffectMap, breaking the tiles of Game.TileArea[DestructionRange]. An empty
    /// PrefabId is not shown to clients. Effects are named by id and filled by
    /// ConfigModel.PostProcess.
    /// </summary>
    [Serializable]
    public class CMExplosion : CMTargetEffects
    {
        public string Id;
        public string PrefabId;
        /// <summary>
        /// Seconds.
        /// </summary>
        public float Duration;
        public float EffectRadius;
        public int DestructionRange;
        public bool AffectMap;
        public float ShakeAmount;
    }
}
