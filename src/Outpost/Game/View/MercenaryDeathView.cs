/*
 * Plays a pooled mercenary death effect. Init moves the object to the given position, fires its
 * VFX trigger and starts an external coroutine. After one frame, that coroutine waits for the
 * destroyable effect parts to finish, destroys them and returns the object to the pool. Reset and
 * a repeated Init stop any pending routine first, so an old routine cannot return a reused
 * instance.
 */
using System.Collections;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(VfxTrigger))]
    [RequireComponent(typeof(VfxDestroyableRoot))]
    public class MercenaryDeathView : MonoBehaviour, IPoolable
    {
        private VfxDestroyableRoot vfxDestroyableRoot;
        private Coroutine waitForDestroyablesRoutine;
        private VfxTrigger vfxTrigger;
        public bool Initialized { get; private set; }

        private void Awake()
        {
            vfxTrigger = GetComponent<VfxTrigger>();
            vfxDestroyableRoot = GetComponent<VfxDestroyableRoot>();
        }

        public void Reset()
        {
            ClearRoutine();
            // Skips the reset when the root component was never fetched.
            if (ReferenceEquals(vfxDestroyableRoot, null)) return;
            vfxDestroyableRoot.ResetAll();
        }

        public void Init(Vector3 position)
        {
            // Reinitializing an active instance cancels its pending routine and restores unit
            // scale before retriggering.
            if (Initialized)
            {
                InitReset();
            }

            transform.position = position;
            Initialized = true;
            vfxTrigger.Trigger();
            waitForDestroyablesRoutine =
                CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
        }

        private IEnumerator WaitForDestroyables()
        {
            yield return null;
            yield return vfxDestroyableRoot.WaitForComplete();
            yield return vfxDestroyableRoot.Destroy();
            OutpostGameObjectPoolManager.Instance.Return(this);
            // Clears the handle so a later Reset or Init has no routine to stop.
            ClearRoutine();
        }

        private void InitReset()
        {
            ClearRoutine();
            transform.localScale = Vector3.one;
        }

        public void Dispose()
        {
            this.SafeDestroy();
        }

        private void ClearRoutine()
        {
            if (waitForDestroyablesRoutine != null)
            {
                // The null check lets cleanup proceed even when no coroutine manager instance
                // exists.
                CoroutineManager.Instance?.StopExternalCoroutine(waitForDestroyablesRoutine);
                waitForDestroyablesRoutine = null;
            }
        }
    }
}
