/*
 * On stop, hides the mesh renderer and marks the effect destroyed in the same call. Reset shows
 * the renderer again.
 */
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [RequireComponent(typeof(MeshRenderer))]
    public class MeshDestroyable : VfxDestroyable
    {
        private MeshRenderer meshRenderer;

        private void Awake()
        {
            meshRenderer = GetComponent<MeshRenderer>();
        }

        protected override void InternalStop()
        {
            if (meshRenderer != null)
                meshRenderer.enabled = false;
            // Destroyed is set even when no renderer was found.
            Destroyed = true;
        }

        protected override void InternalReset()
        {
            if (meshRenderer != null)
                meshRenderer.enabled = true;
        }
    }
}
