/*
 * Background panel that renders a particle prefab into a RawImage through a RenderTextureRenderer.
 * The renderer is set up on Awake and destroyed with the panel.
 */
using UnityEngine;
using UnityEngine.UI;

using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.UnityObject;

namespace Pellabex.Outpost.UI.View
{
    public class BackgroundPanelView : BaseUIView
    {
        [SerializeField] private GameObject backgroundParticleGameObjectPrefab;
        [SerializeField] private RawImage particleImage;

        private RenderTextureRenderer renderTextureRenderer;

        protected override void Awake()
        {
            base.Awake();

            // Initialises itself on Awake with its own object name and no parent.
            Init(gameObject.name, null);
        }

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            renderTextureRenderer = RenderTextureRenderer.CreateParticleRenderer(backgroundParticleGameObjectPrefab, particleImage);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Nothing needs releasing if Init never created a renderer.
            if (renderTextureRenderer == null)
                return;

            renderTextureRenderer.SafeDestroy();
            renderTextureRenderer = null;
        }
    }
}
