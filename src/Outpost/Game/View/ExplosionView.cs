namespace Pellabex.Outpost.Game.View {
    using Pellabex.Parzival.Coroutines;
    using System.Collections;
    using Pellabex.Parzival.Pooling;
    using Pellabex.Parzival.UnityObject;
    using Pellabex.Parzival.Vfx;
    using UnityEngine;

    /// <summary>
    /// An explosion effect that lasts a set number of frames and then returns itself to its pool.
    /// Init stores the pool and the frame count and places the effect. Update counts down once per
    /// frame; at zero it disables the component and starts a coroutine on the shared
    /// CoroutineManager. That coroutine waits for VfxDestroyableRoot.Destroy to finish before
    /// returning to the pool. Reset, InitReset and OnDestroy stop the coroutine, and Reset and
    /// InitReset also reset the effects.
    /// </summary>
    [RequireComponent(typeof(VfxDestroyableRoot))]
    public class ExplosionView : MonoBehaviour, IPoolable {
        protected bool Initialized;

        /// <summary>
        /// Counted in frames, not seconds: 30 lasts about half a second at 60 frames per second.
        /// </summary>
        private int duration;
        VfxDestroyableRoot vfxDestroyableRoot;
        private Coroutine waitForDestroyablesRoutine;
        private PoolManager poolManager;

        protected virtual void Awake() {
            vfxDestroyableRoot = GetComponent<VfxDestroyableRoot>();
        }

        public virtual void Init(Vector3 position, float radius, int duration, PoolManager pool) {
            if (Initialized)
                InitReset();
            
            poolManager = pool;
            Initialized = true;

            this.enabled = true;

            this.duration = duration;
            transform.localPosition = position;
        }

        public virtual void Reset() {
            if (vfxDestroyableRoot != null)
                vfxDestroyableRoot.ResetAll();

            ClearRoutine();
        }

        public void Dispose() {
            this.SafeDestroy();
        }

        protected virtual void InitReset() {
            Initialized = false;

            if (vfxDestroyableRoot != null)
                vfxDestroyableRoot.ResetAll();

            enabled = false;

            duration = 0;

            ClearRoutine();
        }

        void Update() {
            if (Initialized) {
                duration--;

                if (duration <= 0) {
                    Initialized = false;
                    enabled = false;

                    // The coroutine runs on an outside manager, so it keeps going after this
                    // component is disabled. The handle is kept so that ClearRoutine can stop it.
                    waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
                }
            }
        }

        private void OnDestroy()
        {
            ClearRoutine();
        }

        private IEnumerator WaitForDestroyables()
        {
            yield return vfxDestroyableRoot.Destroy();

            // Returns to the pool given at Init, after every destroyable effect has finished.
            poolManager.Return(this);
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
