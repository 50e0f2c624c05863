/*
 * Shows a crate entity and owns a pooled CrateStatusView that displays the crate's energy. On
 * first Init it takes a status view from the shared pool, parents it under the game UI's entity
 * status container and fills in the current energy. UpdateEnergy and ShowEnergyUpdateView push
 * later changes to it. Show and Hide switch the inner asset and the status view together. Update
 * checks camera visibility only every few frames and switches the shadow projector on or off by
 * height. Reset and OnDestroy give the status view back to the pool.
 */
namespace Pellabex.Outpost.Game.View
{
	using Pellabex.Outpost.Game.Camera;
	using Pellabex.Outpost.Game.View.UI;
	using Pellabex.Outpost.Pooling;
	using Pellabex.Parzival.Pooling;
    using Pellabex.Senso.Model;
    using UnityEngine;

    public class CrateView : EntityView {
        [SerializeField]
        private GameObject innerAssetGameObject;
        [SerializeField]
        private GameObject shadowProjector;

        private CrateStatusView crateStatusView;

        /// <summary>
        /// Counts frames between camera visibility checks on the status view.
        /// </summary>
        private int statusViewVisibilityCheckCounter;
        private bool dropped;

        public override void Init(Entity entity, PoolManager poolManager) {
            base.Init(entity, poolManager);

            // A status view is fetched only when none is held. A re-Init that still holds one
            // keeps it and does not refresh its energy here.
            if (crateStatusView == null) {
                crateStatusView = OutpostGameObjectPoolManager.Instance.Get<CrateStatusView>() as CrateStatusView;
                crateStatusView.name = string.Format("CrateStatus_{0}", Entity);
                crateStatusView.gameObject.transform.SetParent(GameUIView.Instance.EntityStatusContainerRectTransform, false);
                crateStatusView.Init(crateStatusView.gameObject.name, null, this);

                // Entity is read as a Crate. The fill is energy divided by MaxEnergy, so 30 of 120
                // gives 0.25.
                float energy = (Entity as Crate).Energy;
                crateStatusView.UpdateHealthBarFill(energy / ((Entity as Crate).MaxEnergy));
                crateStatusView.UpdateMercenaryHealthText(energy);
            }
        }

        public override void Show() {
            base.Show();
            // base.Show has already snapped the transform to the entity, so the status view is
            // placed from the current position.
            crateStatusView.UpdatePosition();
            innerAssetGameObject.SetActive(true);
            ShowStatusView();
        }

        public override void Hide() {
            base.Hide();
            innerAssetGameObject.SetActive(false);
            HideStatusView();
        }

        public void ShowStatusView() {
            crateStatusView.Show();
        }

        public void HideStatusView() {
            crateStatusView.Hide();
        }

        public void UpdateEnergy(float energy) {
            crateStatusView.UpdateHealthBarFill(energy / ((Entity as Crate).MaxEnergy));
            crateStatusView.UpdateMercenaryHealthText(energy);
        }

        public void ShowEnergyUpdateView(int damage) {
            var energyUpdateView = (OutpostGameObjectPoolManager.Instance.Get<EnergyUpdateView>() as EnergyUpdateView);
            // Floating damage text goes under the status view and starts at the crate's own canvas
            // position.
            energyUpdateView.transform.SetParent(crateStatusView.transform);
            energyUpdateView.GetComponent<RectTransform>().anchoredPosition = AnchoredPosition;
            energyUpdateView.Init(energyUpdateView.gameObject.name, null, damage, false);
        }

        protected override void Update() {
            base.Update();

            // While the status view is not marked hidden, every fifth frame tests whether the
            // crate is on screen. The result only switches the view's active state and leaves the
            // Hidden flag alone.
            if (!crateStatusView.Hidden) {
                statusViewVisibilityCheckCounter++;

                if (statusViewVisibilityCheckCounter >= 5) {
                    bool visible = GameCamera.IsWorldPositionVisible(transform.position);

                    if (visible && !crateStatusView.gameObject.activeSelf)
                        crateStatusView.gameObject.SetActive(true);
                    else if (!visible && crateStatusView.gameObject.activeSelf)
                        crateStatusView.gameObject.SetActive(false);

                    statusViewVisibilityCheckCounter = 0;
                }
            }

            // The shadow projector is on only while the crate is above 0.01 world units.
            bool shadowVisible = transform.position.y > 0.01f;

            if (shadowVisible && !shadowProjector.activeSelf) {
                shadowProjector.SetActive(true);
            }

            if (!shadowVisible && shadowProjector.activeSelf) {
                shadowProjector.SetActive(false);
            }
        }

        /// <summary>
        /// The status view goes back to the pool, so the next Init fetches a new one.
        /// </summary>
        public override void Reset() {
            base.Reset();

            if (crateStatusView != null) {
                OutpostGameObjectPoolManager.Instance.Return(crateStatusView);
                crateStatusView = null;
            }
        }

        /// <summary>
        /// The same return happens on destroy, so a pooled status view does not stay linked to a
        /// destroyed crate.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();

            if (crateStatusView != null) {
                OutpostGameObjectPoolManager.Instance.Return(crateStatusView);
                crateStatusView = null;
            }
        }
    }
}
