using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// The game's model, as the web service's model/{version} route returns it: one flat array per
    /// kind, each entry with its Id. Entries name the entries they use by id (a class its
    /// WeaponId, a weapon its ProjectileId and effects, an effect its ExplosionId...), and
    /// PostProcess turns those ids into references, so it has to run once after the model is read
    /// and before it is used.
    /// </summary>
    [Serializable]
    public class ConfigModel
    {
        public CMClass[] Classes;
        public CMWeapon[] Weapons;
        public CMProjectile[] Projectiles;
        public CMEffect[] Effects;
        public CMExplosion[] Explosions;
        public CMBattery[] Batteries;
        public CMArena[] Arenas;
        public CMReward[] Rewards;
        public CMClassRarity[] ClassRarities;
        public CMUserLevel[] UserLevels;
        public CMLocale[] Locales;
        public CMAssetBundle[] AssetBundles;

        /// <summary>
        /// Fills every reference named by id; an empty or unknown id leaves it null.
        /// </summary>
        public void PostProcess()
        {
            foreach (var cmClass in Classes ?? new CMClass[0])
            {
                cmClass.Weapon = GetWeaponById(cmClass.WeaponId);
                cmClass.SpecialWeapon = GetWeaponById(cmClass.SpecialWeaponId);
                cmClass.DamageEffect = GetEffectById(cmClass.DamageEffectId);
                cmClass.SpecialDamageEffect = GetEffectById(cmClass.SpecialDamageEffectId);
                cmClass.ClassRarity = FindById(ClassRarities, cmClass.ClassRarityId, cmClassRarity => cmClassRarity.Id);
            }

            foreach (var cmWeapon in Weapons ?? new CMWeapon[0])
            {
                cmWeapon.Projectile = GetProjectileById(cmWeapon.ProjectileId);
                LinkTargetEffects(cmWeapon);
                cmWeapon.ExpireEffect = GetEffectById(cmWeapon.ExpireEffectId);
                cmWeapon.TriggerEffect = GetEffectById(cmWeapon.TriggerEffectId);
            }

            foreach (var cmProjectile in Projectiles ?? new CMProjectile[0])
            {
                LinkTargetEffects(cmProjectile);
                cmProjectile.ExpireEffect = GetEffectById(cmProjectile.ExpireEffectId);
            }

            foreach (var cmEffect in Effects ?? new CMEffect[0])
            {
                cmEffect.Explosion = GetExplosionById(cmEffect.ExplosionId);
                cmEffect.DeployWeapon = GetWeaponById(cmEffect.DeployWeaponId);
            }

            foreach (var cmExplosion in Explosions ?? new CMExplosion[0])
            {
                LinkTargetEffects(cmExplosion);
            }
        }

        private void LinkTargetEffects(CMTargetEffects targetEffects)
        {
            targetEffects.OwnerEffect = GetEffectById(targetEffects.OwnerEffectId);
            targetEffects.TeamEffect = GetEffectById(targetEffects.TeamEffectId);
            targetEffects.EnemyEffect = GetEffectById(targetEffects.EnemyEffectId);
        }

        /// <summary>
        /// The class with this id. The model holds one set of stats per class, the same at every
        /// level.
        /// </summary>
        public CMClass GetClassById(string id, uint level)
        {
            return FindById(Classes, id, cmClass => cmClass.Id);
        }

        public CMWeapon GetWeaponById(string id)
        {
            return FindById(Weapons, id, cmWeapon => cmWeapon.Id);
        }

        /// <summary>
        /// The weapon with this id; as for classes, its stats are the same at every level.
        /// </summary>
        public CMWeapon GetWeaponById(string id, uint level)
        {
            return GetWeaponById(id);
        }

        public CMProjectile GetProjectileById(string id)
        {
            return FindById(Projectiles, id, cmProjectile => cmProjectile.Id);
        }

        public CMExplosion GetExplosionById(string id)
        {
            return FindById(Explosions, id, cmExplosion => cmExplosion.Id);
        }

        public CMBattery GetBatteryById(string id)
        {
            return FindById(Batteries, id, cmBattery => cmBattery.Id);
        }

        public CMArena GetArenaById(string id)
        {
            return FindById(Arenas, id, cmArena => cmArena.Id);
        }

        /// <summary>
        /// The arena whose Index is index (0 for the first arena).
        /// </summary>
        public CMArena GetArenaByIndex(uint index)
        {
            return Find(Arenas, cmArena => cmArena.Index == index);
        }

        public CMReward GetRewardById(string id)
        {
            return FindById(Rewards, id, cmReward => cmReward.Id);
        }

        public CMUserLevel GetUserLevelByLevel(int level)
        {
            return Find(UserLevels, cmUserLevel => cmUserLevel.Level == level);
        }

        private CMEffect GetEffectById(string id)
        {
            return FindById(Effects, id, cmEffect => cmEffect.Id);
        }

        /// <summary>
        /// First entry matching, or null; a missing array finds nothing.
        /// </summary>
        private static T Find<T>(T[] entries, Predicate<T> match) where T : class
        {
            return entries == null ? null : Array.Find(entries, match);
        }

        /// <summary>
        /// First entry with this id, or null; an empty id finds nothing.
        /// </summary>
        private static T FindById<T>(T[] entries, string id, Func<T, string> getId) where T : class
        {
            return string.IsNullOrEmpty(id) ? null : Find(entries, entry => getId(entry) == id);
        }
    }
}
