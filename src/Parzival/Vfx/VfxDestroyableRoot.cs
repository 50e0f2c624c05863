/*
 * Drives a group of VfxDestroyable components found under this object. Destroy stops them all and
 * then polls every 0.1 s until each reports Destroyed, WaitForComplete polls until none is Alive,
 * and ResetAll readies them for reuse. The child list is gathered once in Awake, so the properties
 * and methods need Awake to have run.
 */
using System.Collections;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    public class VfxDestroyableRoot : MonoBehaviour
    {
        private VfxDestroyable[] destroyables;
        private WaitForSeconds waitYield = new WaitForSeconds(0.1f);

        public bool IsNotDestroyed
        {
            get {
                // True as soon as any child is not yet destroyed; with no children it is false,
                // and IsAlive follows the same rule.
                bool notDestroyed = false;
                for (int i = 0; i < destroyables.Length; i++) {
                    if (!destroyables[i].Destroyed) {
                        notDestroyed = true;
                        break; // No need to continue;
                    }
                }

                return notDestroyed;
            }
        }

        public bool IsAlive
        {
            get
            {
                bool alive = false;
                for (int i = 0; i < destroyables.Length; i++) {
                    if (destroyables[i].Alive) {
                        alive = true;
                        break; // No need to continue;
                    }
                }

                return alive;
            }
        }

        private void Awake()
        {
            // Includes inactive children; components added after Awake are not picked up.
            destroyables = GetComponentsInChildren<VfxDestroyable>(true);
        }

        public IEnumerator Destroy()
        {
            for (int i = 0; i < destroyables.Length; i++)
            {
                destroyables[i].StopAll();
            }

            yield return WaitForDestroyables();
        }

        public IEnumerator WaitForComplete()
        {
            while (IsAlive)
            {
                yield return waitYield;
            }
        }

        private IEnumerator WaitForDestroyables()
        {
            while (true)
            {
                // Waits one 0.1 s tick before the first check, so even a group that is already
                // destroyed takes that long.
                yield return waitYield;

                if (!IsNotDestroyed) break;
            }
        }

        public void ResetAll()
        {
            for (int i = 0; i < destroyables.Length; i++)
            {
                destroyables[i].ResetAll();
            }
        }
    }
}
