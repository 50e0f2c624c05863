/*
 * Scrolls the offsets of up to three alpha texture layers on this Renderer by writing their _ST
 * vectors into a MaterialPropertyBlock, so this component leaves the shared material unchanged.
 * Start seeds the block from the shared material's current values and works out which layers have
 * a non-zero speed. Update then moves those layers' offsets each frame and pushes the block to the
 * renderer.
 */
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    /// <summary>
    /// Moves the alpha scroller of a alpha coefficient based vfx shader
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public class VfxShaderAlphaController : MonoBehaviour
    {
        private Renderer vfxRenderer;

        [SerializeField]
        private Vector2 speedCoeffLayerOne;

        [SerializeField] 
        private Vector2 speedCoeffLayerTwo;

        [SerializeField] 
        private Vector2 speedCoeffLayerThree;

        [SerializeField]
        private float speed;

        private Material vfxRendererMaterial;
        private MaterialPropertyBlock materialPropertyBlock;

        /// <summary>
        /// Set to speed in Start. SetMovementpeed replaces it at runtime, but a call made before
        /// Start is overwritten there.
        /// </summary>
        private float actualSpeed;

        private bool updateAlphaOne;
        private bool updateAlphaTwo;
        private bool updateAlphaThree;

        // Use this for initialization
        private void Start()
        {
            actualSpeed = speed;
            vfxRenderer = GetComponent<Renderer>();

            vfxRendererMaterial = vfxRenderer.sharedMaterial;

            materialPropertyBlock = new MaterialPropertyBlock();
            materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaOneTexST, vfxRendererMaterial.GetVector(VfxShaderPropertyIds.AlphaOneTexST));
            materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaTwoTexST, vfxRendererMaterial.GetVector(VfxShaderPropertyIds.AlphaTwoTexST));
            materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaThreeTexST, vfxRendererMaterial.GetVector(VfxShaderPropertyIds.AlphaThreeTexST));

            // A layer whose coefficients are both zero is skipped in Update, and if all three
            // layers are zero the block is never pushed.
            updateAlphaOne = speedCoeffLayerOne.x != 0 || speedCoeffLayerOne.y != 0;
            updateAlphaTwo = speedCoeffLayerTwo.x != 0 || speedCoeffLayerTwo.y != 0;
            updateAlphaThree = speedCoeffLayerThree.x != 0 || speedCoeffLayerThree.y != 0;
        }

        public void SetMovementpeed(float speed)
        {
            actualSpeed = speed;
        }

        // Update is called once per frame
        private void Update()
        {
            var hasChanged = false;

            if (updateAlphaOne)
            {
                hasChanged = true;
                Vector4 alphaOne = materialPropertyBlock.GetVector(VfxShaderPropertyIds.AlphaOneTexST);
                // Offsets are held in z and w of the _ST vector and drop by speed times
                // coefficient once per frame, not per second: speed 0.01 with coefficient (1, 0)
                // moves x by -0.01 a frame, or -0.6 over 60 frames.
                alphaOne.z -= actualSpeed * speedCoeffLayerOne.x;
                alphaOne.w -= actualSpeed * speedCoeffLayerOne.y;

                materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaOneTexST, alphaOne);
            }

            if (updateAlphaTwo)
            {
                hasChanged = true;
                Vector4 alphaTwo = materialPropertyBlock.GetVector(VfxShaderPropertyIds.AlphaTwoTexST);
                alphaTwo.z -= actualSpeed * speedCoeffLayerTwo.x;
                alphaTwo.w -= actualSpeed * speedCoeffLayerTwo.y;

                materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaTwoTexST, alphaTwo);
            }

            if (updateAlphaThree)
            {
                hasChanged = true;
                Vector4 alphaThree = materialPropertyBlock.GetVector(VfxShaderPropertyIds.AlphaThreeTexST);
                alphaThree.z -= actualSpeed * speedCoeffLayerThree.x;
                alphaThree.w -= actualSpeed * speedCoeffLayerThree.y;

                materialPropertyBlock.SetVector(VfxShaderPropertyIds.AlphaThreeTexST, alphaThree);
            }

            if (hasChanged)
            {
                // The block holds only the three _ST vectors, so those are the only values this
                // renderer overrides.
                vfxRenderer.SetPropertyBlock(materialPropertyBlock);
            }
        }
    }
}
