/*
 * After a stop, waits one full trail lifetime before setting Destroyed, so the existing trail can
 * fade. Reset clears the trail points and cancels the wait.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [RequireComponent(typeof(TrailRenderer))]
    public class TrailRendererDestroyable : VfxDestroyable
    {
        private TrailRenderer trailRenderer;
        private Coroutine waitForClearRoutine;
        private WaitForSeconds waitYield;

        private void Awake()
        {
            trailRenderer = GetComponent<TrailRenderer>();
            // The wait length is read once here; later changes to trailRenderer.time are ignored.
            // Example: time 0.5 means Destroyed is set 0.5 s after stop.
            waitYield = new WaitForSeconds(trailRenderer.time);
        }

        private void OnDestroy()
        {
            ClearRoutine();
        }

        protected override void InternalStop()
        {
            // A repeated stop restarts the wait instead of running a second one.
            if (waitForClearRoutine != null)
                CoroutineManager.Instance?.StopExternalCoroutine(waitForClearRoutine);
            waitForClearRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForClear());
        }

        protected override void InternalReset()
        {
            trailRenderer.Clear();
            ClearRoutine();
        }
        
        private IEnumerator WaitForClear()
        {
            yield return waitYield;
            Destroyed = true;
        }
        
        private void ClearRoutine()
        {
            if (waitForClearRoutine != null)
                CoroutineManager.Instance?.StopExternalCoroutine(waitForClearRoutine);
            waitForClearRoutine = null;
        }
    }
}
