/*
 * Fades a scenery mesh between opaque and half transparent. It uses three materials built once and
 * shared by every Cover: the first Cover's original material for opaque, a translucent material
 * while fading, and an instanced translucent material for resting at MinAlpha. SetOpaque and
 * SetTransparent set a target and enable the component. Update then eases alpha toward the target
 * through a per-instance property block. Close to the target it swaps in the resting material and
 * disables itself.
 */
using Pellabex.Outpost.Graphics;
using UnityEngine;

namespace Pellabex.Outpost.Levels
{
    [ExecuteInEditMode]
    public class Cover : MonoBehaviour
    {
        private static readonly int alphaPropertyId = Shader.PropertyToID("_Alpha");
        
        private enum AnimateState
        {
            Off,
            In,
            Out
        }
        
        private AnimateState state;
        private Renderer meshRenderer;

        private static Material nonCoverMaterial;
        private static Material transitionMaterial;
        private static Material coverMaterial;

        private static MaterialPropertyBlock nonCoverMaterialPropertyBlock;
        /// <summary>
        /// Only this block is per instance, because each cover fades at its own alpha; the values
        /// in the static blocks never vary by object.
        /// </summary>
        private MaterialPropertyBlock transitionMaterialPropertyBlock;
        private static MaterialPropertyBlock coverMaterialPropertyBlock;

        private static Shader coverShader;

        private const float MinAlpha = 0.5f;
        private const float AlphaInSpeed = 0.1f;
        private const float AlphaOutSpeed = 0.1f;
        
        private float targetAlpha = 1;
        private float alpha = 1;

        public bool IsTransparent { get; private set; }
        
        private void Awake()
        {
            meshRenderer = GetComponent<Renderer>();
            
            transitionMaterialPropertyBlock = new MaterialPropertyBlock();
            // The shared materials are built only in the first Cover's Awake, copied from that
            // Cover's material; every later Cover reuses them.
            if (transitionMaterial == null)
            {
                transitionMaterial = new Material(meshRenderer.sharedMaterial);
                
                if (coverShader == null)
                {
                    coverShader = Shader.Find("Outpost/Scenery/Jungle Translucent");
                }
                transitionMaterial.shader = coverShader;

                coverMaterial = new Material(meshRenderer.sharedMaterial);
                coverMaterial.shader = Shader.Find("Outpost/Scenery/Jungle Translucent Full");
                coverMaterial.enableInstancing = true;
                coverMaterialPropertyBlock = new MaterialPropertyBlock();
                coverMaterialPropertyBlock.SetFloat(alphaPropertyId, MinAlpha);

                nonCoverMaterial = meshRenderer.sharedMaterial;
                nonCoverMaterialPropertyBlock = new MaterialPropertyBlock();
            }

            meshRenderer.SetPropertyBlock(nonCoverMaterialPropertyBlock);
            // The component stays disabled until a fade is asked for, so Update does not run while
            // the cover is at rest.
            enabled = false;
        }

        private void Update()
        {
            if (state == AnimateState.In)
            {
                // Each frame closes 10% of the gap, so the easing depends on frame rate. From 0.5
                // to 1, alpha goes 0.55, 0.595 and so on, and the gap falls below 0.01 after about
                // 38 frames.
                alpha = Mathf.Lerp(alpha, targetAlpha, AlphaInSpeed);
                if (Mathf.Abs(alpha - targetAlpha) < 0.01f)
                {
                    meshRenderer.sharedMaterial = nonCoverMaterial;
                    meshRenderer.SetPropertyBlock(nonCoverMaterialPropertyBlock);
                    state = AnimateState.Off;
                    enabled = false;
                    // Alpha snaps to the exact target, so the next fade starts from a clean value.
                    alpha = 1f;
                }
                else
                {
                    transitionMaterialPropertyBlock.SetFloat(alphaPropertyId, alpha);
                    meshRenderer.SetPropertyBlock(transitionMaterialPropertyBlock);
                }
            }
            
            if (state == AnimateState.Out)
            {
                alpha = Mathf.Lerp(alpha, targetAlpha, AlphaOutSpeed);
                if (Mathf.Abs(alpha - targetAlpha) < 0.01f)
                {
                    meshRenderer.sharedMaterial = coverMaterial;
                    meshRenderer.SetPropertyBlock(coverMaterialPropertyBlock);
                    state = AnimateState.Off;
                    enabled = false;
                    alpha = MinAlpha;
                }
                else
                {
                    transitionMaterialPropertyBlock.SetFloat(alphaPropertyId, alpha);
                    meshRenderer.SetPropertyBlock(transitionMaterialPropertyBlock);
                }
            }
        }

        /// <summary>
        /// Unlike SetTransparent, this does not change sharedMaterial; the fade writes alpha to
        /// whatever material is current.
        /// </summary>
        public void SetOpaque()
        {
            IsTransparent = false;
            targetAlpha = 1f;
            state = AnimateState.In;
            enabled = true;
        }

        public void SetTransparent(bool force)
        {
            IsTransparent = true;
            targetAlpha = MinAlpha;
            if (force)
            {
                // Forcing puts alpha at the target already, so the first Update is within the 0.01
                // threshold and swaps straight to the resting material.
                alpha = MinAlpha;
            }
            state = AnimateState.Out;
            enabled = true;
            meshRenderer.sharedMaterial = transitionMaterial;
        }
    }
}
