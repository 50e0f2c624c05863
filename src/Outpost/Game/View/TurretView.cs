/*
 * Turret weapon view that owns a floating TurretStatusView health bar. Init links the view to its
 * Weapon entity and creates or reuses the bar, which lives under the game UI's status container
 * rather than under the turret. Entity updates push health into the bar. Update keeps the base
 * unrotated and checks the bar's on-screen visibility. Show, Hide, Return and OnDestroy pass the
 * turret's lifecycle on to the bar.
 */
using UnityEngine;

using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Senso.Model;

namespace Pellabex.Outpost.Game.View
{
    public class TurretView : WeaponView
    {
        [SerializeField] private Transform gunTransform;
		[SerializeField] private Transform muzzleLocator;
        [SerializeField] private Transform baseTransform;

        // static (shared between instances)
        private static GameObject turretStatusPrefabGameObject;

        // instance
        private Weapon weapon;
		/// <summary>
		/// Coloured as the bars of the turret's mercenary are.
		/// </summary>
		private bool ShowAsSecondaryTeam
		{
			get { return MercenaryView.ShowAsSecondaryTeam(weapon.Mercenary.TeamIndex); }
		}
		private TurretStatusView turretStatusView;
        /// <summary>
        /// Counts frames since the last camera visibility test.
        /// </summary>
        private int statusViewVisibilityCheckCounter;

        public override void Init(Entity entity, PoolManager poolManager)
        {
            base.Init(entity, poolManager);

            // The as cast gives null for an entity that is not a Weapon, and the health reads in
            // RefreshTurretStatusView then throw.
            this.weapon = entity as Weapon;

            RefreshTurretStatusView();
        }

        private void RefreshTurretStatusView()
        {
            // The bar is built once per turret and kept across reuse, so a later Init only renames
            // and re-initialises it.
            if (turretStatusView == null)
            {
                if (turretStatusPrefabGameObject == null)
                    turretStatusPrefabGameObject = Resources.Load<GameObject>("Prefabs/BattleUI/Universal/TurretStatus");

                GameObject turretStatusGameObject = Instantiate(turretStatusPrefabGameObject) as GameObject;

                turretStatusView = turretStatusGameObject.GetComponent<TurretStatusView>();
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position under the new parent.
                turretStatusGameObject.transform.SetParent(GameUIView.Instance.EntityStatusContainerRectTransform, false);
            }

            turretStatusView.gameObject.name = string.Format("TurretStatus_{0}", Entity);
			turretStatusView.Init(turretStatusView.gameObject.name, null, this, ShowAsSecondaryTeam);
			
			var health = weapon.Health;
			// The fill is the fraction of the weapon's maximum health: 30 of 120 gives 0.25.
			turretStatusView.UpdateHealthBarFill(health / weapon.CmWeapon.Health);
			turretStatusView.UpdateMercenaryHealthText(health);
        }

		public void UpdateEnergy(float energy)
		{
			turretStatusView.UpdateHealthBarFill(energy / (Entity as Crate).MaxEnergy);
			turretStatusView.UpdateMercenaryHealthText(energy);
		}

        public void ShowEnergyUpdateView(int damage)
        {
            var energyUpdateView = OutpostGameObjectPoolManager.Instance.Get<EnergyUpdateView>() as EnergyUpdateView;
            // The pooled popup becomes a child of the bar and is placed at the turret's anchored
            // position.
            energyUpdateView.transform.SetParent(turretStatusView.transform);
            energyUpdateView.GetComponent<RectTransform>().anchoredPosition = AnchoredPosition;
            energyUpdateView.Init(energyUpdateView.gameObject.name, null, damage, false);
        }

        protected override void EntityOnUpdated(Entity entity)
        {
            base.EntityOnUpdated(entity);

            var health = (Entity as Weapon).Health;
			turretStatusView.UpdateHealthBarFill(health / (Entity as Weapon).CmWeapon.Health);
            turretStatusView.UpdateMercenaryHealthText(health);
        }
        
        protected override void Update()
        {
            base.Update();

            // Setting the world rotation every frame keeps the base level and unturned whatever
            // its parent does.
            baseTransform.rotation = Quaternion.identity;

            if (turretStatusView != null && !turretStatusView.Hidden)
            {
                statusViewVisibilityCheckCounter++;

                // While the bar is not Hidden, the camera test runs every fifth frame, and the
                // bar's active state changes only when visibility flips.
                if (statusViewVisibilityCheckCounter >= 5)
                {
                    bool visible = GameCamera.IsWorldPositionVisible(transform.position);

                    if (visible && !turretStatusView.gameObject.activeSelf)
                        turretStatusView.gameObject.SetActive(true);
                    else if (!visible && turretStatusView.gameObject.activeSelf)
                        turretStatusView.gameObject.SetActive(false);

                    statusViewVisibilityCheckCounter = 0;
                }
            }
        }

        public override void Show()
        {
            base.Show();

            if (turretStatusView != null)
                turretStatusView.Show();
        }

        public override void Hide()
        {
            base.Hide();

            if (turretStatusView != null)
                turretStatusView.Hide();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (turretStatusView != null)
            {
                // The bar sits outside the turret's hierarchy, so it has to be destroyed here
                // explicitly.
                turretStatusView.SafeDestroy();
                turretStatusView = null;
            }
        }

        public override void Return()
        {
            base.Return();

            // A returned turret only hides its bar, which the next Init reuses.
            if (turretStatusView != null)
                turretStatusView.Hide();
        }
    }
}
