using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// The effects a weapon, projectile or explosion applies to its owner, the owner's team and the
    /// enemies it reaches. Effects are named by id and filled by ConfigModel.PostProcess.
    /// </summary>
    [Serializable]
    public class CMTargetEffects
    {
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
