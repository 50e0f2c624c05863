/*
 * Plays a pooled particle effect that is not tied to an entity, and keeps its own reference to the
 * pool it came from. Init starts the ParticleSystem and, when autoDestroy is set, schedules the
 * return at once; otherwise the caller ends the effect with Return. Either path runs a coroutine
 * on the shared CoroutineManager that waits one frame and then for vfxDestroyableRoot.Destroy()
 * before returning the object. The stored handle lets Reset, OnDestroy or a repeated call cancel
 * it.
 */
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using System.Collections;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(VfxDestroyableRoot))]
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleView : MonoBehaviour, IPoolable
    {
        private VfxDestroyableRoot vfxDestroyableRoot;
        private ParticleSystem ps;
        private Coroutine waitForDestroyablesRoutine;
        private PoolManager poolManager;

        public void Init(PoolManager pool, bool autoDestroy)
        {
            // Stored before any return is scheduled, because WaitForDestroyables reads it when it
            // completes.
            this.poolManager = pool;
            ps.Play();

            if (autoDestroy)
            {
                ClearRoutine();
                waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
            }
        }

        public void Return()
        {
            ClearRoutine();
            waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
        }

        private IEnumerator WaitForDestroyables()
        {
            yield return null; // Wait a frame to allow active vfx to play out
            yield return vfxDestroyableRoot.Destroy();

            poolManager.Return(this);
        }

        private void OnDestroy()
        {
            ClearRoutine();
        }

        private void Awake()
        {
            this.vfxDestroyableRoot = this.GetComponent<VfxDestroyableRoot>();
            this.ps = this.GetComponent<ParticleSystem>();
        }

        public void Reset()
        {
            // The root is still null until Awake has run.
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
