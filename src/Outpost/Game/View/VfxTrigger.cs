using Pellabex.Outpost.Graphics;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// Starts an effect held on its object: plays its particle systems and fires Activate on its
    /// animators.
    /// </summary>
    public class VfxTrigger : MonoBehaviour
    {
        [SerializeField] private ParticleSystem[] particleSystems;
        [SerializeField] private Animator[] animators;

        public void Trigger()
        {
            if (particleSystems != null)
            {
                foreach (ParticleSystem ps in particleSystems)
                {
                    ps.Play();
                }
            }

            if (animators != null)
            {
                foreach (Animator animator in animators)
                {
                    animator.SetTrigger(AnimatorParameters.Activate);
                }
            }
        }
    }
}
