/*
 * Prewarms shared object pools for visual effects, weapons and plain models, keyed by asset id
 * through the PoolingManager. A weapon config is walked recursively: its projectile, effects,
 * explosions and deployed weapons each add instances to the pool for their prefab id.
 * Projectile-related pools are sized by the weapon's projectile count times its whole energy.
 * Pools created here are recorded by id and disposed when the container is destroyed. The static
 * Instance is also the parent that the factories and VfxPoolManager use for pooled objects.
 */
using System.Collections.Generic;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Model.Config;
using UnityEngine;

namespace Pellabex.Outpost.Pooling
{
    public class VfxPoolContainer : MonoBehaviour
    {
        public static VfxPoolContainer Instance { get; set; }

        /// <summary>
        /// This field is static and loaded lazily on the first weapon pooled, then reused by every
        /// container.
        /// </summary>
        private static ShaderVariantCollection vfxShaderVariantCollection;

        private static ShaderVariantCollection initialShaderVariantCollection;
        
        /// <summary>
        /// Ids of the pools this container created, so that OnDestroy disposes exactly those.
        /// </summary>
        private readonly List<string> poolManagers = new List<string>();

        private void Awake()
        {
            // A second container destroys its own object. Its OnDestroy then leaves Instance alone
            // and has no pool ids to dispose.
            if (Instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }

            foreach (var id in poolManagers)
            {
                PoolingManager.DisposePool(id);
            }
        }

        public void PoolVFXForWeapon(CMWeapon cmClassWeapon)
        {
            if (vfxShaderVariantCollection == null)
            {
                vfxShaderVariantCollection = AssetManager.LoadFromBundleAndPath<ShaderVariantCollection>(
                    "vfx",
                    "Assets/Outpost/VfxVariants.shadervariants");
            }            
            
            // Warm-up runs on every call, not only after the first load.
            vfxShaderVariantCollection.WarmUp();
            
            if (initialShaderVariantCollection == null)
            {
                initialShaderVariantCollection = AssetManager.LoadFromBundleAndPath<ShaderVariantCollection>(
                    "initial",
                    "Assets/Outpost/InitialVariants.shadervariants");
            }            
            
            initialShaderVariantCollection.WarmUp();


            // The count is Projectiles times the floor of Energy: 2 projectiles with energy 3.7
            // give 2 * 3 = 6 instances. If the product is below 1, PoolVFX only logs a warning.
            if (cmClassWeapon.Projectile != null)
            {
                PoolVFXForProjectile(cmClassWeapon.Projectile,
                    cmClassWeapon.Projectiles * Mathf.FloorToInt(cmClassWeapon.Energy));
            }

            // Weapon-level effects get a single instance each, while the projectile effects below
            // use the projectile count.
            if (cmClassWeapon.ExpireEffect != null)
            {
                PoolVFXForEffect(cmClassWeapon.ExpireEffect, 1);
            }

            if (cmClassWeapon.OwnerEffect != null)
            {
                PoolVFXForEffect(cmClassWeapon.OwnerEffect, 1);
            }

            if (cmClassWeapon.TeamEffect != null)
            {
                PoolVFXForEffect(cmClassWeapon.TeamEffect, 1);
            }

            if (cmClassWeapon.EnemyEffect != null)
            {
                PoolVFXForEffect(cmClassWeapon.EnemyEffect, 1);
            }

            // A weapon that is not wielded gets a pooled model of its own prefab, and a shield
            // pools the same prefab id as an effect.
            if (!cmClassWeapon.Wielded)
            {
                PoolWeapon(cmClassWeapon.PrefabId, 1);
            }

            if (cmClassWeapon.Shield)
            {
                PoolVFX(cmClassWeapon.PrefabId, 1);
            }

        }

        private void PoolVFXForEffect(CMEffect effect, int count)
        {
            PoolVFX(effect.PrefabId, count);

            if (effect.Explosion != null)
            {
                PoolVFXForExplosion(effect.Explosion, count);
            }

            // A deployed weapon is pooled in full by recursing into PoolVFXForWeapon, and the
            // effect's explosion shares the effect's count.
            if (effect.DeployWeapon != null)
            {
                PoolVFXForWeapon(effect.DeployWeapon);
            }
        }


        public void PoolVFX(string vfxId, int count)
        {
            if (string.IsNullOrEmpty(vfxId))
            {
                return;
            }
            
            if (count < 1)
            {
                Debug.LogWarningFormat("Trying to pool zero instances for {0}", vfxId);
                return;
            }

            // An existing pool for this id is reused and not recorded again, so OnDestroy disposes
            // only pools created here.
            var vfxPoolManager = PoolingManager.GetPoolManager(vfxId);
            if (vfxPoolManager == null)
            {
                vfxPoolManager = PoolingManager.CreatePoolManager<VfxPoolManager>(
                    vfxId,
                    new VfxPoolFactory(vfxId), PoolableResetType.ResetOnGet, 0, 99);
                poolManagers.Add(vfxId);
            }

            // Count is at least 1 here, so the do-while creates exactly count items; with 3 it
            // runs at 3, 2 and 1. Items come straight from the factory and enter the pool through
            // Return, and a null from the factory leaves that slot unfilled.
            do
            {
                var createdItem = vfxPoolManager.Factory.Create();
                if (createdItem != null)
                {
                    vfxPoolManager.Return(createdItem);
                }
            } while (--count > 0);
        }

        private void PoolWeapon(string weaponId, int count)
        {
            if (string.IsNullOrEmpty(weaponId))
            {
                return;
            }
            
            if (count < 1)
            {
                Debug.LogWarningFormat("Trying to pool zero instances for {0}", weaponId);
                return;
            }

            // A new pool tries the weapon bundle first and falls back to the VFX bundle, using
            // whichever factory loaded a prefab.
            var vfxPoolManager = PoolingManager.GetPoolManager(weaponId);
            if (vfxPoolManager == null)
            {
                var weaponFactory = new WeaponPoolFactory(weaponId);
                if (weaponFactory.Valid)
                {
                    vfxPoolManager = PoolingManager.CreatePoolManager<VfxPoolManager>(
                    weaponId,
                    weaponFactory, PoolableResetType.ResetOnGet, 0, 99);
                }
                else
                {
                    var vfxPoolFactory = new VfxPoolFactory(weaponId);
                    if (vfxPoolFactory.Valid)
                    {
                        vfxPoolManager = PoolingManager.CreatePoolManager<VfxPoolManager>(
                        weaponId,
                        vfxPoolFactory, PoolableResetType.ResetOnGet, 0, 99);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Cannot find weapon or VFX: {0}", weaponId);
                    }
                }

                poolManagers.Add(weaponId);
            }

            // When neither asset loaded, there is no pool to fill.
            if (vfxPoolManager == null)
            {
                return;
            }

            do
            {
                var createdItem = vfxPoolManager.Factory.Create();
                if (createdItem != null)
                {
                    vfxPoolManager.Return(createdItem);
                }
            } while (--count > 0);
        }

        private void PoolVFXForExplosion(CMExplosion explosion, int count)
        {
            PoolVFX(explosion.PrefabId, count);
        }

        private void PoolVFXForProjectile(CMProjectile projectile, int count)
        {
            PoolVFX(projectile.PrefabId, count);

            if (projectile.ExpireEffect != null)
            {
                PoolVFXForEffect(projectile.ExpireEffect, count);
            }

            if (projectile.OwnerEffect != null)
            {
                PoolVFXForEffect(projectile.OwnerEffect, count);
            }

            if (projectile.TeamEffect != null)
            {
                PoolVFXForEffect(projectile.TeamEffect, count);
            }

            if (projectile.EnemyEffect != null)
            {
                PoolVFXForEffect(projectile.EnemyEffect, count);
            }
        }

        /// <summary>
        /// Follows the same prewarm pattern as PoolVFX, but fetches the prefab by id through
        /// ModelFactory.
        /// </summary>
        public void PoolModel(string prefabName, int count)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return;
            }
            
            if (count < 1)
            {
                Debug.LogWarningFormat("Trying to pool zero instances for {0}", prefabName);
                return;
            }

            var vfxPoolManager = PoolingManager.GetPoolManager(prefabName);
            if (vfxPoolManager == null)
            {
                vfxPoolManager = PoolingManager.CreatePoolManager<VfxPoolManager>(
                    prefabName,
                    new ModelFactory(prefabName), PoolableResetType.ResetOnGet, 0, 99);
                poolManagers.Add(prefabName);
            }

            do
            {
                var createdItem = vfxPoolManager.Factory.Create();
                if (createdItem != null)
                {
                    vfxPoolManager.Return(createdItem);
                }
            } while (--count > 0);
        }
    }
}
