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
    public class CMExplosion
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
        public string OwnerEffectId;
        public string TeamEffectId;
        public string EnemyEffectId;

        [NonSerialized]
        public CMEffect OwnerEffect;
        [NonSerialized]
        public CMEffect TeamEffect;
        [NonSerialized]
        public CMEffect EnemyEffect;

        public bool HasOwnerEffect
        {
            get { return OwnerEffect != null; }
        }

        public bool HasTeamEffect
        {
            get { return TeamEffect != null; }
        }

        public bool HasEnemyEffect
        {
            get { return EnemyEffect != null; }
        }
    }
}
