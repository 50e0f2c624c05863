/*
 * Extends the library pool manager so pooled objects are switched on when taken and parked
 * inactive under the shared VFX container when returned. Both overrides first defer to the base
 * class and act only on items that are Unity components; other items pass through unchanged.
 */
using Pellabex.Parzival.Pooling;
using UnityEngine;

namespace Pellabex.Outpost.Pooling
{
    public class VfxPoolManager : PoolManager
    {
        public VfxPoolManager(string poolId, IPoolableFactory factory, PoolableResetType resetType, uint initialSize,
            uint maxSize) :
            base(poolId, factory, resetType, initialSize, maxSize)
        {
        }

        public override IPoolable Get()
        {
            var item = base.Get();
            if (!(item is Component component))
            {
                return item;
            }

            component.gameObject.SetActive(true);
            return item;
        }

        public override void Return(IPoolable item)
        {
            base.Return(item);

            if (item is Component component)
            {
                component.transform.SetParent(VfxPoolContainer.Instance.transform);
            }

            if (!(item is Component instance))
            {
                return;
            }

            instance.gameObject.SetActive(false);
        }
    }
}
