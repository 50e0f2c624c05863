/*
 * Base for effects that can be stopped and later reused. StopAll runs the subclass's InternalStop
 * at once, or after delay seconds in a coroutine started through CoroutineManager when delay is
 * positive. ResetAll clears Destroyed before calling InternalReset.
 */
using UnityEngine;
using System.Collections;
using Pellabex.Parzival.Coroutines;

namespace Pellabex.Parzival.Vfx
{
    public abstract class VfxDestroyable : MonoBehaviour
    {
        [SerializeField]
        private float delay;

        /// <summary>
        /// Set by subclasses once their stop has finished; VfxDestroyableRoot polls it.
        /// </summary>
        public bool Destroyed { get; protected set; }
        public virtual bool Alive { get; protected set; }

        protected abstract void InternalStop();

        protected abstract void InternalReset();

        public void StopAll()
        {
            if (delay > 0f)
            {
                CoroutineManager.Instance.StartExternalCoroutine(DelayedStop());
            }
            else
            {
                InternalStop();
            }
        }

        private IEnumerator DelayedStop()
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            InternalStop();
        }

        public void ResetAll()
        {
            Destroyed = false;

            InternalReset();
        }
    }
}
