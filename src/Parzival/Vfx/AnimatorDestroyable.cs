/*
 * Marks an effect destroyed only after its animation reports completion through
 * OnAnimationComplete. A stop that arrives earlier starts a 0.1 s poll on CoroutineManager. Reset
 * and destruction cancel the poll, and reset also clears the completion flag.
 */
using System.Collections;
using Pellabex.Parzival.Animation;
using Pellabex.Parzival.Coroutines;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorDestroyable : VfxDestroyable
    {
        private bool animationComplete;
        
        private Coroutine waitForFinish;
        private readonly WaitForSeconds waitYield = new WaitForSeconds(0.1f);
        
        [AnimationCallback]
        public void OnAnimationComplete()
        {
            animationComplete = true;
        }

        private void OnDestroy()
        {
            ClearRoutine();
        }

        protected override void InternalStop()
        {
            // If the animation has already finished, Destroyed is set right away and no coroutine
            // starts.
            if (animationComplete)
                Destroyed = true;
            else
                waitForFinish = CoroutineManager.Instance.StartExternalCoroutine(WaitForAnimationComplete());
        }

        protected override void InternalReset()
        {
            animationComplete = false;
            ClearRoutine();
        }

        private IEnumerator WaitForAnimationComplete()
        {
            while (!animationComplete)
                yield return waitYield;
            
            Destroyed = true;
        }

        private void ClearRoutine()
        {
            if (waitForFinish != null)
                CoroutineManager.Instance?.StopExternalCoroutine(waitForFinish);
            waitForFinish = null;
        }
    }
}
