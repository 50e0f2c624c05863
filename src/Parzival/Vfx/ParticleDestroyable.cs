/*
 * Stopping halts emission on the particle system and its children. A 0.1 s poll on
 * CoroutineManager then runs until no particles remain, and only then sets Destroyed. Reset
 * cancels the poll and plays the system again. Alive reports false once Destroyed is set or when
 * there is no system.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleDestroyable : VfxDestroyable
    {
        private ParticleSystem targetSystem;
        
        private Coroutine waitForParticlesToDieRoutine;
        private readonly WaitForSeconds waitYield = new WaitForSeconds(0.1f);
        
        private void Awake()
        {
            targetSystem = GetComponent<ParticleSystem>();
        }

        private void OnDestroy()
        {
            ClearRoutine();
        }

        protected override void InternalStop()
        {
            // With no system, or a GameObject that is already destroyed, there is nothing to wait
            // for, so Destroyed is set at once.
            if (targetSystem != null && gameObject != null && !gameObject.Equals(null))
            {
                targetSystem.Stop(true);
                waitForParticlesToDieRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForParticlesToDie());
            }
            else
            {
                Destroyed = true;
            }
        }

        protected override void InternalReset()
        {
            ClearRoutine();
            // Play(true) restarts the child systems as well.
            targetSystem.Play(true);
        }
        
        private void ClearRoutine()
        {
            if (waitForParticlesToDieRoutine != null)
                CoroutineManager.Instance?.StopExternalCoroutine(waitForParticlesToDieRoutine);
            waitForParticlesToDieRoutine = null;
        }
        
        private IEnumerator WaitForParticlesToDie()
        {
            while (targetSystem.IsAlive(true))
                yield return waitYield;
            
            Destroyed = true;
        }

        public override bool Alive
        {
            get
            {
                if (Destroyed)
                    return false;
                
                return targetSystem == null ? false : targetSystem.IsAlive(true);
            }
        }
    }
}
