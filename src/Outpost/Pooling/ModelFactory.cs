/*
 * Builds pool items from a prefab fetched once by id through the asset manager. Each Create clones
 * it under the shared VFX container, names the clone after the trimmed id, and returns its
 * IPoolable component, or null.
 */
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using UnityEngine;

namespace Pellabex.Outpost.Pooling
{
    public class ModelFactory : IPoolableFactory
    {
        private string modelId;
        private Object prefab;

        public ModelFactory(string id)
        {
            modelId = id.Trim();
            prefab = AssetManager.GetObject(id);

            if (prefab == null)
            {
                Debug.LogWarningFormat("Unable to load prefab: {0}", id);
            }
        }

        public IPoolable Create()
        {
            if (prefab == null)
            {
                return null;
            }

            var go = (GameObject) Object.Instantiate(prefab);

            go.transform.SetParent(VfxPoolContainer.Instance.transform);
            go.name = modelId;

            // Only the clone's root object is searched; a null result here or from a failed load
            // makes the pooling loops skip that slot.
            var poolable = go.GetComponent<IPoolable>();
            if (poolable == null)
            {
                Debug.LogErrorFormat("Model '{0}' does not have an IPoolable component", modelId);
                return null;
            }

            return poolable;
        }
    }
}
