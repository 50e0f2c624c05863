/*
 * Plays a pooled particle effect bound to a game entity, and delays its return to the pool until
 * the attached vfx have finished. Init runs the base entity setup, which supplies poolManager, and
 * then starts the ParticleSystem cached in Awake. Return starts a coroutine on the shared
 * CoroutineManager. It waits one frame, then waits on vfxDestroyableRoot.Destroy(), and only then
 * hands the object back. The stored handle lets Reset, OnDestroy and a later Return stop a return
 * that is still pending.
 */
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;
using System.Collections;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(VfxDestroyableRoot))]
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleEntityView : EntityView, IPoolable
    {
        private VfxDestroyableRoot vfxDestroyableRoot;
        private ParticleSystem ps;
        private Coroutine waitForDestroyablesRoutine;

        public void Init()
        {
            ps.Play();
        }

        public override void Return()
        {
            // Stops a return already in flight, so two routines never both hand this object back.
            ClearRoutine();
            waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
        }

        public override void Init(Entity entity, PoolManager pool)
        {
            base.Init(entity, pool);

            Init();
        }

        private IEnumerator WaitForDestroyables()
        {
            yield return null; // Wait a frame to allow active vfx to play out
            yield return vfxDestroyableRoot.Destroy();

            poolManager.Return(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearRoutine();
        }

        private void Awake()
        {
            this.vfxDestroyableRoot = this.GetComponent<VfxDestroyableRoot>();
            this.ps = this.GetComponent<ParticleSystem>();
        }

        public void Reset()
        {
            vfxDestroyableRoot?.ResetAll();
            ClearRoutine();
        }

        public void Dispose()
        {
            this.SafeDestroy();
        }

        private void ClearRoutine()
        {
            if (waitForDestroyablesRoutine != null)
            {
                CoroutineManager.Instance.StopExternalCoroutine(waitForDestroyablesRoutine);
                waitForDestroyablesRoutine = null;
            }
        }
    }
}
