/*
 * Builds pool items for a weapon model loaded once from the weapons bundle. It tries the FBX path
 * first and the prefab path only when that load yields null. Valid tells PoolWeapon whether to use
 * this factory or fall back to a VFX one.
 */
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using Pellabex.Outpost.Utils;
using UnityEngine;

namespace Pellabex.Outpost.Pooling
{
    public class WeaponPoolFactory : IPoolableFactory
    {
        private string weaponId;
        private Object prefab;

        public WeaponPoolFactory(string id)
        {
            weaponId = id.Trim();

            prefab = AssetManager.LoadFromBundleAndPath("weapons", WeaponsPathUtils.WeaponFBXPath(weaponId))
                     ?? AssetManager.LoadFromBundleAndPath("weapons", WeaponsPathUtils.WeaponPrefabPath(weaponId));

            if (prefab == null)
            {
                Valid = false;
                Debug.LogWarningFormat("Unable to load Weapon prefab: {0}", weaponId);
            }
            else
            {
                Valid = true;
            }
        }

        public bool Valid { get; private set; }

        public IPoolable Create()
        {
            if (prefab == null)
            {
                return null;
            }

            var go = (GameObject)Object.Instantiate(prefab);

            go.transform.SetParent(VfxPoolContainer.Instance.transform);
            go.name = weaponId;

            // A WeaponView is added when the clone has none, before the root is searched for
            // IPoolable. If that search still finds nothing, null is returned and the pooling loop
            // skips the slot.
            if (go.GetComponent<Game.View.WeaponView>() == null)
            {
                go.AddComponent<Game.View.WeaponView>();
            }

            var poolable = go.GetComponent<IPoolable>();
            if (poolable == null)
            {
                Debug.LogErrorFormat("Weapon '{0}' does not have an IPoolable component", weaponId);
                return null;
            }

            return poolable;
        }
    }
}
