using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// What a hit does to a mercenary. Durations (Stun, Confusion, Anchor) are in seconds.
    /// Explosion and DeployWeapon are named by id in the model and filled by
    /// ConfigModel.PostProcess; they stay null when the id is empty.
    /// </summary>
    [Serializable]
    public class CMEffect
    {
        public string Id;
        public string PrefabId;
        public float Damage;
        public float Stun;
        public float Confusion;
        public float Anchor;
        public float Heal;
        /// <summary>
        /// Energy given to the special weapon of the source weapon's owner.
        /// </summary>
        public float SpecialCharge;
        public float FixedForwardSpeed;
        /// <summary>
        /// "trigger_drop_alarm" or "spawn_special_crate"; empty for none.
        /// </summary>
        public string SpecialAction;
        public string ExplosionId;
        public string DeployWeaponId;

        [NonSerialized]
        public CMExplosion Explosion;
        [NonSerialized]
        public CMWeapon DeployWeapon;

        public bool HasExplosion
        {
            get { return Explosion != null; }
        }

        public bool HasDeployWeapon
        {
            get { return DeployWeapon != null; }
        }

        public bool HasSpecialAction
        {
            get { return !string.IsNullOrEmpty(SpecialAction); }
        }
    }
}
