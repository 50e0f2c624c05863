/*
 * Weapon view that sizes itself to the weapon's collider radius on X and Z and starts its Activate
 * animation. Rotation is reset to identity on each Init.
 */
using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Model;
using Pellabex.Outpost.Graphics;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorWeaponView : WeaponView
    {
        private Animator animator;

        protected void Awake()
        {
            animator = GetComponent<Animator>();
        }

        public override void Init(Entity entity, PoolManager poolManager)
        {
            base.Init(entity, poolManager);

            Weapon weapon = entity as Weapon;
            // entity has to be a Weapon: the as cast gives null otherwise, and the Collider access
            // throws. Y stays 1, so only the footprint is scaled.
            transform.localScale = new Vector3(weapon.Collider.Radius, 1, weapon.Collider.Radius);
            transform.rotation = Quaternion.identity;

            animator.SetTrigger(AnimatorParameters.Activate);
        }
    }
}
