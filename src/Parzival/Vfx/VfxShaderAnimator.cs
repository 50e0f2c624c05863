/*
 * Scrolls texture offsets on a list of MeshRenderers. Each controller moves one named texture
 * property at its own velocity and, when given a positive Duration, stops by itself after that
 * many seconds. As a VfxDestroyable, stopping freezes every controller at once, and resetting
 * restarts them all with their timers cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    public class VfxShaderAnimator : VfxDestroyable
    {
        [Serializable]
        public class TextureController
        {
            public MeshRenderer Renderer;
            public string PropertyName;
            public Vector2 OffsetVelocity;
            public float Duration;

            [NonSerialized]
            public int PropertyId;

            [NonSerialized]
            public float Time;

            [NonSerialized]
            public bool Active = true;
        }

        [SerializeField]
        private List<TextureController> textureControllers;

        private void Start()
        {
            for (int i = 0; i < textureControllers.Count; i++)
            {
                textureControllers[i].PropertyId = Shader.PropertyToID(textureControllers[i].PropertyName);
            }
        }

        private void Update()
        {
            for (int i = 0; i < textureControllers.Count; i++)
            {
                TextureController controller = textureControllers[i];

                if (!controller.Active)
                {
                    continue;
                }

                // Reading Renderer.material gives this renderer its own material copy, so the
                // offset change does not reach other users of the shared material.
                Material material = controller.Renderer.material;

                Vector2 offset = material.GetTextureOffset(controller.PropertyId);
                // OffsetVelocity is measured per 60th of a second: (0.01, 0) moves the offset 0.6
                // a second at any frame rate.
                offset += controller.OffsetVelocity * 60.0f * UnityEngine.Time.deltaTime;
                material.SetTextureOffset(controller.PropertyId, offset);

                // A Duration of 0 or less keeps the texture scrolling until InternalStop.
                if (controller.Duration > 0)
                {
                    controller.Time += UnityEngine.Time.deltaTime;

                    if (controller.Time >= controller.Duration)
                    {
                        controller.Active = false;
                    }
                }
            }
        }

        protected override void InternalStop()
        {
            for (int i = 0; i < textureControllers.Count; i++)
            {
                TextureController controller = textureControllers[i];
                controller.Active = false;
            }
        }

        protected override void InternalReset()
        {
            for (int i = 0; i < textureControllers.Count; i++)
            {
                TextureController controller = textureControllers[i];
                controller.Active = true;
                controller.Time = 0;
            }
        }
    }
}
