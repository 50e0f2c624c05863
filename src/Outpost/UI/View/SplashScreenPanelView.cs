/*
 * Loading screen shown while the bootstrap runs. It initialises itself on Awake, starts a particle
 * background rendered into a RawImage, and subscribes to the static BootstrapManager events.
 * Download progress sets a target value that Update eases the slider toward every frame, while the
 * text shows the raw value. When the bootstrap completes, it sets the progress to full and
 * destroys itself. OnDestroy unsubscribes from the events and releases the renderer.
 */
using Pellabex.Outpost.Bootstrap;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class SplashScreenPanelView : BaseUIView
    {
        [SerializeField]
        private ProgressTextView progressText;

        [SerializeField]
        private RawImage particleImage;

        [SerializeField]
        private GumSlider progressSlider;

        [SerializeField]
        private GameObject backgroundParticleGameObjectPrefab;

        public SplashScreenPanelView Instance;

        private RenderTextureRenderer renderTextureRenderer;

        private float progress;

        private float targetProgress;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
            Init(gameObject.name, null);
        }
        
        protected override void LateAwake()
        {
            base.LateAwake();
            // Starts the bar empty so the per-frame easing grows it from zero.
            progressSlider.SetFill(0.0f, false, false);
        }
        
        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            renderTextureRenderer = RenderTextureRenderer.CreateParticleRenderer(backgroundParticleGameObjectPrefab, particleImage);

            // These are static events, so the matching unsubscriptions in OnDestroy stop a
            // destroyed view from still being called.
            BootstrapManager.BootstrapProgress += BootstrapManagerOnBootstrapProgress;
            BootstrapManager.DownloadProgress += BootstrapManagerOnDownloadProgress;
            BootstrapManager.BootstrapComplete += BootstrapManagerOnBootstrapComplete;
        }

        private void BootstrapManagerOnBootstrapProgress(BootstrapStep step, float time)
        {}

        private void BootstrapManagerOnDownloadProgress(BootstrapStep step, WWW www, float progress)
        {
            UpdateProgress(progress);
        }

        private void BootstrapManagerOnBootstrapComplete()
        {
            UpdateProgress(1.0f);
            this.SafeDestroy();
        }

        private void UpdateProgress(float progress)
        {
            progressText.SetTextProgress(progress);
            // The parameter shadows the progress field, so this stores the raw argument; the field
            // holding the smoothed value is left to Update.
            targetProgress = progress;
        }

        private void Update()
        {
            // Moves one fifth of the remaining gap each frame. With a target of 1 starting from 0,
            // the bar reads 0.2, 0.36, 0.488 and so on, so the speed depends on the frame rate.
            progress += (targetProgress - progress) / 5.0f;
            
            progressSlider.SetFill(progress, false, false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            BootstrapManager.BootstrapProgress -= BootstrapManagerOnBootstrapProgress;
            BootstrapManager.DownloadProgress -= BootstrapManagerOnDownloadProgress;
            BootstrapManager.BootstrapComplete -= BootstrapManagerOnBootstrapComplete;
            
            if (renderTextureRenderer == null)
            {
                return;
            }
            renderTextureRenderer.SafeDestroy();
            renderTextureRenderer = null;
        }
    }
}
