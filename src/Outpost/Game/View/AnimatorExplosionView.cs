/*
 * Pooled explosion view that scales itself uniformly to the explosion radius and fires the
 * Activate animator trigger when initialised. Its two reset paths restore unit scale, and
 * InitReset also clears the stored radius.
 */
using Pellabex.Parzival.Pooling;
using Pellabex.Outpost.Graphics;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorExplosionView : ExplosionView
    {
        private float targetRadius;
        private Animator animator;

        protected override void Awake()
        {
            base.Awake();
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// The radius is used directly as scale on all three axes, so a radius of 2 doubles the
        /// prefab's size.
        /// </summary>
        public override void Init(Vector3 position, float radius, int duration, PoolManager poolManager)
        {
            base.Init(position, radius, duration, poolManager);
            targetRadius = radius;
            transform.localScale = new Vector3(targetRadius, targetRadius, targetRadius);
            animator.SetTrigger(AnimatorParameters.Activate);
        }

        /// <summary>
        /// Clears the radius and restores unit scale so the next Init starts from the prefab's
        /// size.
        /// </summary>
        protected override void InitReset()
        {
            base.InitReset();
            targetRadius = 0;
            transform.localScale = Vector3.one;
        }

        public override void Reset()
        {
            base.Reset();
            transform.localScale = Vector3.one;
        }
    }
}
