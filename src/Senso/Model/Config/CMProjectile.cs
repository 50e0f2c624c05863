using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// A projectile. Speeds are units per second, Gravity and AccelerationXZ units per second
    /// squared (Gravity negative pulls down), Range the ground distance it flies. Homing above 0
    /// is the turn rate toward the nearest enemy in range; Guided ones follow the owner's aim.
    /// Effects are named by id and filled by ConfigModel.PostProcess.
    /// </summary>
    [Serializable]
    public class CMProjectile : CMTargetEffects
    {
        public string Id;
        public string PrefabId;
        public float ColliderRadius;
        public float ColliderHeight;
        public float SpeedXZ;
        public float SpeedY;
        public float Gravity;
        public float AccelerationXZ;
        public float MaxSpeedXZ;
        public float Range;
        public int Bounces;
        public float BounceDragXZ;
        public float BounceDragY;
        public bool Guided;
        public bool Piercing;
        public float Homing;
        public string ExpireEffectId;

        [NonSerialized]
        public CMEffect ExpireEffect;

        public bool HasExpireEffect
        {
            get { return ExpireEffect != null; }
        }
    }
}
