using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// A weapon, wielded by a mercenary or deployed on the map. Times are in seconds: FireDelay
    /// holds the wait before each shot (the last one is reused), FiringDuration blocks a new shot,
    /// ReloadDuration delays energy recovery, Duration ends the firing (and a deployed weapon).
    /// One shot costs 1 / Energy of the weapon's energy. Angle is the spread in degrees over
    /// Projectiles shots; MeleeStartAngle to MeleeEndAngle is the melee arc around the aim (both 0:
    /// all round). ProjectileOffset is the muzzle (X, Y, Z) before turning to the aim. Projectile
    /// and the effects are named by id and filled by ConfigModel.PostProcess.
    /// </summary>
    [Serializable]
    public class CMWeapon : CMTargetEffects
    {
        public string Id;
        public string NameLocaleId;
        public string PrefabId;
        public float ColliderRadius;
        public float ColliderHeight;
        public float Energy;
        public float EnergyRecovery;
        public float Angle;
        public int Projectiles;
        public float[] FireDelay;
        public float FiringDuration;
        public float ReloadDuration;
        public float Duration;
        public bool ForwardFire;
        public bool Wielded;
        public float[] ProjectileOffset;
        /// <summary>
        /// Spray: shots start up to this far from the muzzle.
        /// </summary>
        public float Radius;
        public float MeleeRange;
        public float MeleeVerticalRange;
        public float MeleeStartAngle;
        public float MeleeEndAngle;
        public float MeleeInterval;
        public bool Shield;
        public float Health;
        /// <summary>
        /// Deployed homing weapons (turrets) move at Speed and turn toward their target at Homing.
        /// </summary>
        public float Speed;
        public float Homing;
        public bool CanDeployOnWater;
        public string ProjectileId;
        public string ExpireEffectId;
        public string TriggerEffectId;

        [NonSerialized]
        public CMProjectile Projectile;
        [NonSerialized]
        public CMEffect ExpireEffect;
        [NonSerialized]
        public CMEffect TriggerEffect;

        public bool HasProjectile
        {
            get { return Projectile != null; }
        }

        public bool HasExpireEffect
        {
            get { return ExpireEffect != null; }
        }

        public bool HasTriggerEffect
        {
            get { return TriggerEffect != null; }
        }
    }
}
