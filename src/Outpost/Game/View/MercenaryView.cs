using System.Collections.Generic;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Graphics;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Pooling;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// View of a mercenary, made from the Prefabs/Battle/MercenaryContainer prefab rather than a
    /// pool. The class model (CMClass.PrefabId) and its weapons go under the asset container, whose
    /// object follows the view's Show/Hide. Fire helpers are kept per FireHelperType under the
    /// reticle container, each drawing the reticle of the weapon it aims; damage, heal and shield
    /// impacts trigger the container's effects. Its status bar
    /// (Prefabs/BattleUI/Universal/MercenaryStatus) floats in the UI's mercenary status container,
    /// follows the mercenary's updates and is shown, hidden and destroyed with the view.
    /// </summary>
    public class MercenaryView : EntityView
    {
        [SerializeField] private Transform assetContainer;
        [SerializeField] private ReticleContainerView reticleContainerView;

        /// <summary>
        /// Indexed by FireHelperType: primary, special, flare.
        /// </summary>
        [SerializeField] private GameObject[] fireHelperGameObjects;

        /// <summary>
        /// The reticle on each fire helper, indexed like fireHelperGameObjects.
        /// </summary>
        private readonly IReticleView[] reticleViews = new IReticleView[3];

        [SerializeField] private VfxTrigger damageVfxTrigger;
        [SerializeField] private VfxTrigger healVfxTrigger;
        [SerializeField] private VfxTrigger shieldImpactVfxTrigger;

        private global::Pellabex.Senso.Model.Game game;
        private GameObject assetGameObject;
        private Animator animator;
        private List<GameObject> weaponGameObjects = new List<GameObject>();
        private MercenaryStatusView mercenaryStatusView;

        /// <summary>
        /// Shields of the weapons this mercenary is firing, e.g. a deployed shield.
        /// </summary>
        private readonly Dictionary<Weapon, ShieldView> shieldViews = new Dictionary<Weapon, ShieldView>();

        public Mercenary Mercenary { get; private set; }

        public bool IsUserMercenaryView => GameController.Instance.IsUserMercenary(Mercenary);

        public bool HasDeathBet { get; private set; }

        /// <summary>
        /// Seconds that a death bet's marker counts down before it hides itself.
        /// </summary>
        private const uint DeathBetMarkerTime = 10;

        /// <summary>
        /// Whether the bars of a mercenary of this team, and of its turrets, take the other team's
        /// colours. Player mode colours by the user's own team. Spectator modes use fixed rules:
        /// team 1 in Supply, every team in Survival, and no other mode.
        /// </summary>
        public static bool ShowAsSecondaryTeam(byte teamIndex)
        {
            bool showAsSecondaryTeam = false;

            if (GameController.Instance.GameUserMode == GameUserMode.Player)
            {
                showAsSecondaryTeam = !GameController.Instance.IsUserMercenaryTeam(teamIndex);
            }
            else
            {
                switch (GameController.Instance.GameMode)
                {
                    case GameMode.Supply:
                        showAsSecondaryTeam = teamIndex == 1;
                        break;
                    case GameMode.Survival:
                        showAsSecondaryTeam = true;
                        break;
                }
            }

            return showAsSecondaryTeam;
        }

        public void InitMercenary(Mercenary mercenary, global::Pellabex.Senso.Model.Game game)
        {
            this.game = game;
            Mercenary = mercenary;

            assetGameObject = CreateAssetRaw(mercenary.CmClass.PrefabId, assetContainer, false);
            animator = assetGameObject.GetComponent<Animator>();
            weaponGameObjects = CreateWeapons(mercenary.CmClass.Weapon, assetGameObject, mercenary.CmClass.Handedness);

            Mercenary.Respawned += MercenaryOnRespawned;
            Mercenary.EnergyUpdated += MercenaryOnEnergyUpdated;

            CMWeapon[] helperWeapons =
            {
                mercenary.Weapon.CmWeapon, mercenary.SpecialWeapon.CmWeapon,
                ConfigManager.ConfigModel.GetWeaponById("flare_launcher")
            };
            for (int i = 0; i < reticleViews.Length; i++)
            {
                reticleViews[i] = CreateReticleView(fireHelperGameObjects[i], helperWeapons[i]);
            }

            HideFireHelper();
            Init(mercenary, null);
            CreateMercenaryStatusView();
        }

        private void CreateMercenaryStatusView()
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/BattleUI/Universal/MercenaryStatus");
            mercenaryStatusView = UnityObjectUtils.InstantiateGameObjectWithComponent<MercenaryStatusView>(prefab,
                string.Format("MercenaryStatus_{0}", Mercenary), GameUIView.Instance.MercenaryStatusContainerRectTransform);
            mercenaryStatusView.Init(mercenaryStatusView.gameObject.name, null, this);

            GameMode gameMode = GameController.Instance.GameMode;
            mercenaryStatusView.UpdateVisiblity(true, IsUserMercenaryView, gameMode == GameMode.Supply,
                gameMode == GameMode.Survival, true, ShowAsSecondaryTeam(Mercenary.TeamIndex));
            mercenaryStatusView.SetUserNameText(Mercenary.Name);
            MercenaryOnEnergyUpdated(Mercenary, Mercenary.Energy);
            UpdateMercenaryStatusView();
        }

        private void MercenaryOnEnergyUpdated(Mercenary mercenary, float energy)
        {
            mercenaryStatusView.UpdateMercenaryHealth(energy, mercenary.MaxEnergy);
        }

        /// <summary>
        /// Weapon energy and item counts arrive in their own messages without an event, so they
        /// are taken with each update of the mercenary.
        /// </summary>
        protected override void EntityOnUpdated(Entity entity)
        {
            base.EntityOnUpdated(entity);
            UpdateMercenaryStatusView();
        }

        private void UpdateMercenaryStatusView()
        {
            mercenaryStatusView.UpdateWeaponEnergyBarFill(Mercenary.Weapon.Energy);
            mercenaryStatusView.UpdateSupplyItemCounter(Mercenary.Supplies);
            mercenaryStatusView.UpdateBatteryItemCounter(Mercenary.BatteryNumericalValue);
        }

        /// <summary>
        /// The reticle keeps its world angle while the mercenary turns.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            reticleContainerView.UpdateAngle();
        }

        private void MercenaryOnRespawned(Mercenary mercenary)
        {
            Show();
        }

        public override void Show()
        {
            base.Show();
            assetContainer.gameObject.SetActive(true);
            mercenaryStatusView.Show();
        }

        public override void Hide()
        {
            base.Hide();
            assetContainer.gameObject.SetActive(false);
            mercenaryStatusView.Hide();
            HideFireHelper();
        }

        /// <summary>
        /// Turns the helper of the given type towards the world position and shows only that one.
        /// </summary>
        public void ShowFireHelper(Vector3 position, FireHelperType fireHelperType)
        {
            Vector3 offset = position - transform.position;
            // Unity's yaw: 0 faces +z, 90 faces +x.
            reticleContainerView.SetAngle(Mathf.Atan2(offset.x, offset.z) * Mathf.Rad2Deg);
            reticleContainerView.Enable();

            for (int i = 0; i < fireHelperGameObjects.Length; i++)
            {
                fireHelperGameObjects[i].SetActive(i == (int) fireHelperType);
            }

            IReticleView reticleView = reticleViews[(int) fireHelperType];
            if (reticleView != null)
            {
                reticleView.Enable();
                // Coloured by what GameController.EndFire decides: the weapon can fire, or a flare is held.
                ReticleUtils.SetFireState(Mercenary.CanFireWeapon(fireHelperType != FireHelperType.Primary) || Mercenary.HasFlare);
            }
        }

        public void HideFireHelper()
        {
            reticleContainerView.Disable();

            foreach (IReticleView reticleView in reticleViews)
            {
                reticleView?.Disable();
            }
        }

        /// <summary>
        /// Sets up the helper's reticle for the weapon from its config: the arc of a projectile
        /// under gravity, the spread of several projectiles over an angle, else a straight line to
        /// the projectile's range. A weapon without a projectile gets none.
        /// </summary>
        private static IReticleView CreateReticleView(GameObject fireHelperGameObject, CMWeapon cmWeapon)
        {
            CMProjectile cmProjectile = cmWeapon.Projectile;
            if (cmProjectile == null)
            {
                return null;
            }

            IReticleView reticleView;
            if (cmProjectile.Gravity != 0f)
            {
                var ballisticArcReticleView = fireHelperGameObject.GetComponent<BallisticArcReticleView>();
                CMEffect expireEffect = cmProjectile.ExpireEffect;
                float explosionRadius = expireEffect != null && expireEffect.HasExplosion ? expireEffect.Explosion.EffectRadius : -1f;
                ballisticArcReticleView.SetParams(cmProjectile.Gravity, explosionRadius, cmWeapon.ProjectileOffset[1],
                    new Vector2(cmProjectile.SpeedXZ, cmProjectile.SpeedY));
                reticleView = ballisticArcReticleView;
            }
            else if (cmWeapon.Projectiles > 1 && cmWeapon.Angle > 0f)
            {
                var angleReticleView = fireHelperGameObject.GetComponent<AngleReticleSlicedView>();
                angleReticleView.SetParams(cmWeapon.Angle, cmProjectile.Range, cmWeapon.ProjectileOffset);
                reticleView = angleReticleView;
            }
            else
            {
                var straightReticleView = fireHelperGameObject.GetComponent<StraightReticleView>();
                straightReticleView.SetParams(cmProjectile.Range, cmWeapon.ProjectileOffset);
                reticleView = straightReticleView;
            }

            reticleView.Reset();
            return reticleView;
        }

        /// <summary>
        /// angle is the server's fire angle, which the mercenary turns to before easing back to its
        /// own angle; the primary weapon plays shoot_1, the special shoot_2.
        /// </summary>
        public void PlayFireAnimation(float angle, bool isPrimaryFire)
        {
            transform.eulerAngles = new Vector3(0f, GameController.Instance.ProcessMirrorAngle(-angle), 0f);
            animator.SetTrigger(isPrimaryFire ? AnimatorParameters.Shoot1 : AnimatorParameters.Shoot2);
        }

        public void ProcessGameEnd(GameResult gameResult)
        {
            switch (gameResult)
            {
                case GameResult.Win:
                    animator.SetTrigger(AnimatorParameters.Victory);
                    break;
                case GameResult.Lose:
                    animator.SetTrigger(AnimatorParameters.Defeat);
                    break;
            }
        }

        /// <summary>
        /// A floating number above the mercenary, e.g. -25 for a hit of 25.
        /// </summary>
        public void ShowEnergyUpdateView(int value)
        {
            var energyUpdateView = OutpostGameObjectPoolManager.Instance.Get<EnergyUpdateView>() as EnergyUpdateView;
            energyUpdateView.transform.SetParent(GameUIView.Instance.EntityStatusContainerRectTransform, false);
            energyUpdateView.GetComponent<RectTransform>().anchoredPosition = AnchoredPosition;
            energyUpdateView.Init(energyUpdateView.gameObject.name, null, value, false);
        }

        public void ShowDamage()
        {
            damageVfxTrigger.Trigger();
        }

        public void ShowHeal()
        {
            healVfxTrigger.Trigger();
        }

        public void ImpactShield()
        {
            shieldImpactVfxTrigger.Trigger();

            foreach (ShieldView shieldView in shieldViews.Values)
            {
                shieldView.ImpactShield();
            }
        }

        /// <summary>
        /// Leaves a pooled death effect where the mercenary fell and hides the view until the
        /// mercenary respawns.
        /// </summary>
        public void ProcessDead()
        {
            var mercenaryDeathView = OutpostGameObjectPoolManager.Instance.Get<MercenaryDeathView>() as MercenaryDeathView;
            mercenaryDeathView.Init(transform.position);

            Hide();
        }

        /// <summary>
        /// Shield weapons get their shield from the pool named by the weapon's prefab id; other
        /// weapons have no lasting effect on the mercenary.
        /// </summary>
        public void CreateVisualEffect(Weapon weapon)
        {
            if (!weapon.CmWeapon.Shield || shieldViews.ContainsKey(weapon))
            {
                return;
            }

            PoolManager poolManager = PoolingManager.GetPoolManager(weapon.CmWeapon.PrefabId);
            if (poolManager == null)
            {
                Debug.LogWarning($"[MercenaryView.CreateVisualEffect] missing prefab {weapon.CmWeapon.PrefabId}");
                return;
            }

            var shieldView = poolManager.Get() as ShieldView;
            shieldView.transform.SetParent(transform, false);
            shieldView.Init(weapon, poolManager, transform.rotation);
            shieldView.Show();
            shieldViews.Add(weapon, shieldView);
        }

        public void RemoveVisualEffect(Weapon weapon)
        {
            if (!shieldViews.TryGetValue(weapon, out ShieldView shieldView))
            {
                return;
            }

            shieldViews.Remove(weapon);
            shieldView.DestroyShield();
        }

        public void ShowDeathBetMarker(string userName, byte teamIndex)
        {
            HasDeathBet = true;
            mercenaryStatusView.ShowDeathBetMarker(userName, DeathBetMarkerTime);
        }

        public void HideDeathBetMarker()
        {
            HasDeathBet = false;
            mercenaryStatusView.HideDeathBetMarker();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (Mercenary != null)
            {
                Mercenary.Respawned -= MercenaryOnRespawned;
                Mercenary.EnergyUpdated -= MercenaryOnEnergyUpdated;
                mercenaryStatusView.SafeDestroy();
            }

            foreach (ShieldView shieldView in shieldViews.Values)
            {
                shieldView.ReturnToPool();
            }

            shieldViews.Clear();
        }

        /// <summary>
        /// The class model as an object of its own, under parent. The model is looked up in the
        /// loaded assets, then in Resources.
        /// </summary>
        public static GameObject CreateAssetRaw(string prefabId, Transform parent, bool worldPositionStays)
        {
            GameObject prefab = UnityObjectUtils.LoadPrefab<GameObject>(prefabId);
            return UnityObjectUtils.InstantiateGameObject(prefab, prefabId, parent, worldPositionStays);
        }

        /// <summary>
        /// The animator of the class's secondary model ("{prefabId}_secondary"), which plays the
        /// special animations; null for classes without one.
        /// </summary>
        public static Animator CreateSecondaryAnimator(string prefabId, Transform parent)
        {
            string secondaryPrefabId = $"{prefabId}_secondary";
            if (!AssetManager.HasObject<GameObject>(secondaryPrefabId))
            {
                return null;
            }

            GameObject go = UnityObjectUtils.InstantiateGameObject(AssetManager.GetObject<GameObject>(secondaryPrefabId),
                secondaryPrefabId, parent, false);
            return go.GetComponent<Animator>();
        }

        /// <summary>
        /// The weapon models held by the mercenary model: one, or one per hand when handedness is 2.
        /// Loaded from the weapons bundle like WeaponPoolFactory; none when the weapon has no model.
        /// </summary>
        public static List<GameObject> CreateWeapons(CMWeapon cmWeapon, GameObject mercenary, int handedness)
        {
            var weapons = new List<GameObject>();

            GameObject prefab = AssetManager.LoadFromBundleAndPath("weapons", WeaponsPathUtils.WeaponFBXPath(cmWeapon.PrefabId))
                                ?? AssetManager.LoadFromBundleAndPath("weapons", WeaponsPathUtils.WeaponPrefabPath(cmWeapon.PrefabId));
            if (prefab == null)
            {
                return weapons;
            }

            int count = handedness == 2 ? 2 : 1;
            for (int i = 0; i < count; i++)
            {
                weapons.Add(UnityObjectUtils.InstantiateGameObject(prefab, cmWeapon.PrefabId, mercenary.transform, false));
            }

            return weapons;
        }
    }
}
