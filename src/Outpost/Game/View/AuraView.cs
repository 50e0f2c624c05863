/*
 * Pooled aura attached under a weapon's parent object. Init centres it on the parent and scales it
 * to the weapon's collider radius. Every LateUpdate resets its world rotation so that it stays
 * axis-aligned. ReturnToPool hands it back to the pool given in Init.
 */
using Pellabex.Senso.Model;
using Pellabex.Outpost.Graphics;
using UnityEngine;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Pooling;

namespace Pellabex.Outpost.Game.View
{
    public class AuraView : MonoBehaviour, IPoolable
    {
        private PoolManager pool;

        public void Init(Entity entity, PoolManager pool)
        {
            this.pool = pool;
            Weapon weapon = entity as Weapon;
            transform.localPosition = Vector3.zero;
            transform.rotation = Quaternion.identity;
            // entity has to be a Weapon, or the as cast yields null and this line throws. Only X
            // and Z follow the radius.
            transform.localScale = new Vector3(weapon.Collider.Radius, 1, weapon.Collider.Radius);
        }


        private void LateUpdate ()
        {
            // LateUpdate runs after the frame's Update calls, so this cancels any rotation picked
            // up from the parent during that frame.
            transform.rotation = Quaternion.identity;
        }

        public void Reset()
        {

        }

        public void Dispose()
        {
            this.SafeDestroy();
        }

        public void ReturnToPool()
        {
            // Init has to have run first, because it stores the pool this call returns to.
            pool.Return(this);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
