using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    /// <summary>
    /// Starts the effect under this object: plays every particle system and fires the Activate
    /// trigger of every animator (the trigger EffectTrigger fires too). The systems and animators
    /// are looked up at each call, so a pooled effect that was rebuilt is still found.
    /// </summary>
    public class VfxTrigger : MonoBehaviour
    {
        private const string ActivateTrigger = "Activate";

        public void Trigger()
        {
            foreach (var particleSystem in GetComponentsInChildren<ParticleSystem>())
            {
                particleSystem.Play();
            }

            foreach (var animator in GetComponentsInChildren<Animator>())
            {
                animator.SetTrigger(ActivateTrigger);
            }
        }
    }
}
