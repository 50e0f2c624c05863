using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// A mercenary class. Speeds are units per second (rotation in degrees per second); Hazard,
    /// EnergyRecoveryRate, DamageRevealTime and FireRevealTime are seconds; every
    /// EnergyRecoveryRate seconds after Hazard seconds without damage, EnergyRecovery times Energy
    /// is recovered. CoverVisibility is the row of Game.TileArea the mercenary sees through cover.
    /// Weapons, effects and rarity are named by id and filled by ConfigModel.PostProcess.
    /// </summary>
    [Serializable]
    public class CMClass
    {
        public string Id;
        public int Index;
        public string NameLocaleId;
        public string PrefabId;
        public string PortraitId;
        public int Handedness;
        public float UICameraSize;
        public float Energy;
        public float EnergyRecovery;
        public float EnergyRecoveryRate;
        public float Hazard;
        public float DamageRevealTime;
        public float FireRevealTime;
        public float ForwardSpeed;
        public float BackwardSpeed;
        public float ForwardRotationSpeed;
        public float BackwardRotationSpeed;
        public float ForwardInterpolationFactor;
        public float BackwardInterpolationFactor;
        public float WaterMultiplier;
        public float ColliderRadius;
        public float ColliderHeight;
        public int CoverVisibility;
        public string WeaponId;
        public string SpecialWeaponId;
        /// <summary>
        /// Effects whose damage the class's weapon and special weapon show as their stat.
        /// </summary>
        public string DamageEffectId;
        public string SpecialDamageEffectId;
        public string ClassRarityId;

        [NonSerialized]
        public CMWeapon Weapon;
        [NonSerialized]
        public CMWeapon SpecialWeapon;
        [NonSerialized]
        public CMEffect DamageEffect;
        [NonSerialized]
        public CMEffect SpecialDamageEffect;
        [NonSerialized]
        public CMClassRarity ClassRarity;
    }
}
