/*
 * Builds pool items for a visual effect from a prefab loaded once from the vfx bundle, at a path
 * derived from the trimmed id. Valid records whether that load succeeded, which PoolWeapon uses to
 * pick a factory. Each Create clones the prefab under the shared VFX container, names it after the
 * id, and returns its IPoolable component, or null if the prefab or component is missing.
 */
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using Pellabex.Outpost.Utils;
using UnityEngine;

namespace Pellabex.Outpost.Pooling
{
    public class VfxPoolFactory : IPoolableFactory
    {
        private string vfxId;
        private Object prefab;

        public VfxPoolFactory(string id)
        {
            vfxId = id.Trim();

            var vfxPrefabPath = VfxPathUtils.VfxPrefabPath(vfxId.Trim());
            prefab = AssetManager.LoadFromBundleAndPath("vfx", vfxPrefabPath);

            if (prefab == null)
            {
                Valid = false;
                Debug.LogWarningFormat("Unable to load VFX prefab: {0}", vfxPrefabPath);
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

            var go = (GameObject) Object.Instantiate(prefab);

            go.transform.SetParent(VfxPoolContainer.Instance.transform);
            go.name = vfxId;

            var poolable = go.GetComponent<IPoolable>();
            if (poolable == null)
            {
                Debug.LogErrorFormat("VFX '{0}' does not have an IPoolable component", vfxId);
                return null;
            }

            return poolable;
        }
    }
}
