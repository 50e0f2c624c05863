/*
 * Fades out a TrailRenderer on stop by ramping the AlphaDepth value of its own material copy, then
 * flags itself Destroyed. Reset puts the value back and clears the trail's points.
 */
using Pellabex.Parzival.Coroutines;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    public class VfxFlameBombTrail : VfxDestroyable
    {
        [SerializeField]
        private float fadeOutDuration = 0.2f;

        [SerializeField]
        private Material tailMaterial;

        private Coroutine fadeRoutine;

        private float fadeOutTime;

        private Material tailMaterialInstance;
        private TrailRenderer trailRenderer;

        private void Awake()
        {
            // A copy per instance, so changing AlphaDepth affects only this trail; it needs a
            // TrailRenderer on the same object.
            tailMaterialInstance = new Material(tailMaterial);

            trailRenderer = GetComponent<TrailRenderer>();
            trailRenderer.material = tailMaterialInstance;
        }

        protected override void InternalStop()
        {
            StopFadeRoutine();

            // fadeOutTime is not reset here, so stopping again before a reset resumes the fade
            // where it left off.
            fadeRoutine = CoroutineManager.Instance.StartExternalCoroutine(FadeOut());
        }

        protected override void InternalReset()
        {
            tailMaterialInstance.SetFloat(VfxShaderPropertyIds.AlphaDepth, -0.5f);
            fadeOutTime = 0;

            trailRenderer.Clear();

            StopFadeRoutine();
        }

        private void StopFadeRoutine()
        {
            if (fadeRoutine != null)
            {
                CoroutineManager.Instance?.StopExternalCoroutine(fadeRoutine);
            }

            fadeRoutine = null;
        }

        private System.Collections.IEnumerator FadeOut()
        {
            while (fadeOutTime < fadeOutDuration)
            {
                fadeOutTime += UnityEngine.Time.deltaTime;

                // After a reset AlphaDepth rises from near 0 to 2.1: with fadeOutDuration 0.2 and
                // 0.1 s elapsed the ratio is 0.5 and the value 1.05. A duration of 0 or less skips
                // the loop and marks the trail destroyed at once.
                float lifeTimeRatio = Mathf.Clamp01(1.0f - (fadeOutTime / fadeOutDuration));
                tailMaterialInstance.SetFloat(VfxShaderPropertyIds.AlphaDepth, (1.0f-lifeTimeRatio) * 2.1f);
                yield return null;
            }

            Destroyed = true;
        }
    }
}
