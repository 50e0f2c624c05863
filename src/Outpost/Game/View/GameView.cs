/*
 * Creates, tracks and removes the Unity views that mirror a game model's entities, and drives the
 * scene, cutscene and shrink-area visuals around a match. Entities reach the view layer through
 * the model's EntityAdded and EntityRemoved events, subscribed in Init, which fill and empty one
 * dictionary keyed by entity. Other members use that dictionary to show, hide, update or end the
 * game for mercenary views. SetArena must run before LoadScenes, and the scene path then runs in
 * order: the matchmaking scene loads, then the game scene loads disabled and SceneLoaded fires,
 * and ShowGameScene later swaps the game scene in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Outpost.Cutscene;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Levels;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.Scenes;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using UnityEngine;
using UnityEngine.SceneManagement;
using SceneManager = Pellabex.Parzival.Scenes.SceneManager;

namespace Pellabex.Outpost.Game.View
{
    public class GameView : MonoBehaviour
    {
        public delegate void SceneLoadedEventHandler(GameView source);

        /// <summary>
        /// Set in Awake, so it holds whichever GameView awoke last.
        /// </summary>
        public static GameView Instance { get; private set; }

        public CMArena CMArena { get; private set; }

        [SerializeField]
        private ShrinkAreaView shrinkAreaView;

        [SerializeField]
        private ShrinkTargetAreaView shrinkTargetAreaView;

        private string matchmakingSceneId;
        private string gameSceneId;

        public event SceneLoadedEventHandler SceneLoaded;

        /// <summary>
        /// Model passed to Init and unsubscribed from in OnDestroy; it stays null until Init runs.
        /// </summary>
        private global::Pellabex.Senso.Model.Game game;

        private WorldView worldView;

        /// <summary>
        /// Frame counter for Update, so sibling reordering runs once every five frames.
        /// </summary>
        private int mercenaryStatusViewOrderProcessingCounter;

        [SerializeField]
        private GameObject matchmakingCutscenePrefabGameObject;

        private MatchmakingCutsceneController matchmakingCutsceneController;

        /// <summary>
        /// Mercenary model shown in the matchmaking cutscene, kept so HideMatchmakingCutscene can
        /// destroy it along with the controller.
        /// </summary>
        private GameObject matchmakingCutsceneMercenaryGameObject;

        [SerializeField]
        private GameObject landingCutscenePrefabGameObject;

        private CutsceneController ladingCutsceneController;

        /// <summary>
        /// One view per entity. Mercenary views are destroyed on removal, and every other view is
        /// returned to the pool it came from.
        /// </summary>
        private readonly Dictionary<Entity, EntityView> entityViews = new Dictionary<Entity, EntityView>();

        private void Awake()
        {            
            Instance = this;
        }

        /// <summary>
        /// Call Init once per game before entities are added. Views are created only for entities
        /// added after the event subscriptions below.
        /// </summary>
        public void Init(global::Pellabex.Senso.Model.Game game)
        {
            this.game = game;
            this.game.EntityAdded += GameOnEntityAdded;
            this.game.EntityRemoved += GameOnEntityRemoved;

            this.worldView = new WorldView(game);

            // The status-view set is static, so clearing it keeps entries from a previous game out
            // of the ordering that Update applies.
            MercenaryStatusView.SortedSet.Clear();

            WarmUpShrinkAreas();
        }

        /// <summary>
        /// Switches both shrink views on with a placeholder area at the origin with radius 100.
        /// WaitForShrinkAreaStart switches them off at the end of the frame, so each view is active
        /// for one frame before any real area is set.
        /// </summary>
        private void WarmUpShrinkAreas()
        {
            shrinkAreaView.gameObject.SetActive(true);
            shrinkAreaView.SetArea(Vector3.zero, 100.0f);
            shrinkTargetAreaView.gameObject.SetActive(true);
            shrinkTargetAreaView.UpdateTargetArea(Vector3.zero, 100.0f);


            StartCoroutine(WaitForShrinkAreaStart());
        }

        private IEnumerator WaitForShrinkAreaStart()
        {
            yield return new WaitForEndOfFrame();

            shrinkAreaView.gameObject.SetActive(false);
            shrinkTargetAreaView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Must be called before LoadScenes and the scene callbacks, which all read scene ids from
        /// CMArena.
        /// </summary>
        public void SetArena(CMArena cMArena)
        {
            CMArena = cMArena;
        }

        public void LoadScenes(GameMode gameMode)
        {
            matchmakingSceneId = CMArena.MatchmakingSceneId;
            // Only Supply and Survival set gameSceneId; with any other mode it keeps its earlier
            // value.
            switch (gameMode)
            {
                case GameMode.Supply:
                    gameSceneId = CMArena.SupplySceneId;
                    break;
                case GameMode.Survival:
                    gameSceneId = CMArena.SurvivalSceneId;
                    break;
            }

            SceneManager.LoadSceneAsync(matchmakingSceneId, LoadSceneMode.Additive, true, OnLoadMatchmakingScene);
        }

        /// <summary>
        /// Camera bounds come from the matchmaking scene's tile manager first. The game scene is
        /// requested only after this scene has loaded, so the two loads run one after the other.
        /// </summary>
        private void OnLoadMatchmakingScene(Scene scene)
        {
            RuntimeTileManager runtimeTileManager =
                SceneManager.GetComponentInScene<RuntimeTileManager>(CMArena.MatchmakingSceneId);
            GameCamera.Instance.UpdateSettings(runtimeTileManager);

            ShowMatchmakingCutscene();

            SceneManager.LoadSceneAsync(gameSceneId, LoadSceneMode.Additive, true, OnLoadGameScene);
        }

        private void OnLoadGameScene(Scene scene)
        {
            // The game scene stays disabled until ShowGameScene, so SceneLoaded listeners get a
            // loaded but hidden scene.
            SceneManager.DisableScene(scene);

            SceneLoaded?.Invoke(this);
        }

        /// <summary>
        /// Enables the game scene, points the camera at its tile manager, applies lightmaps, and
        /// only then disables the matchmaking scene. The camera settings are switched before the
        /// old scene goes away.
        /// </summary>
        public void ShowGameScene()
        {
            SceneManager.EnableScene(gameSceneId);

            RuntimeTileManager runtimeTileManager = SceneManager.GetComponentInScene<RuntimeTileManager>(gameSceneId);
            GameCamera.Instance.UpdateSettings(runtimeTileManager);

            // Uses the first RuntimeLightmapManager found among loaded objects; if none exists,
            // this call throws.
            GameObject.FindObjectOfType<RuntimeLightmapManager>().Apply();

            SceneManager.DisableScene(matchmakingSceneId);
            
            GC.Collect();
        }

        public void ShowMatchmakingCutscene()
        {
            // Clears any earlier cutscene first, so at most one controller and one mercenary asset
            // exist at a time.
            HideMatchmakingCutscene();

            matchmakingCutsceneController = UnityObjectUtils
                .InstantiateGameObjectWithComponent<MatchmakingCutsceneController>(matchmakingCutscenePrefabGameObject,
                    "MatchmakingCutscene");
            matchmakingCutsceneMercenaryGameObject =
               MercenaryView.CreateAssetRaw(AppUser.Instance.SelectedMercenary.CmClass.PrefabId, null, false);
            matchmakingCutsceneController.PlayLoop(matchmakingCutsceneMercenaryGameObject);
        }

        /// <summary>
        /// Safe to call repeatedly; each object is destroyed only if present, and its field is then
        /// nulled.
        /// </summary>
        public void HideMatchmakingCutscene()
        {
            if (matchmakingCutsceneController != null)
            {
                Destroy(matchmakingCutsceneController.gameObject);
                matchmakingCutsceneController = null;
            }
            
            if (matchmakingCutsceneMercenaryGameObject != null)
            {
                Destroy(matchmakingCutsceneMercenaryGameObject);
                matchmakingCutsceneMercenaryGameObject = null;
            }
        }

        private void MatchmakingCutsceneControllerOnTransitionComplete()
        {
            matchmakingCutsceneController.TransitionComplete -= MatchmakingCutsceneControllerOnTransitionComplete;
            Destroy(matchmakingCutsceneController.gameObject);
            matchmakingCutsceneController = null;
        }

        /// <summary>
        /// Replaces any running landing cutscene, places a new one at the given world position, and
        /// plays it with the user's selected mercenary model.
        /// </summary>
        public void ShowLandingCutscene(Vector3 position)
        {
            HideLandingCutscene();

            ladingCutsceneController = UnityObjectUtils.InstantiateGameObjectWithComponent<CutsceneController>(
                landingCutscenePrefabGameObject,
                "LandingCutscene");



            GameObject mercenaryAsset =
                MercenaryView.CreateAssetRaw(AppUser.Instance.SelectedMercenary.CmClass.PrefabId, null, false);

            ladingCutsceneController.transform.position = position;
            // The handler unsubscribes itself, hides the cutscene, then shows the entity status
            // UI.
            ladingCutsceneController.CutsceneFinished += LadingCutsceneControllerOnCutsceneFinished;
            ladingCutsceneController.Play(mercenaryAsset);
        }

        private void LadingCutsceneControllerOnCutsceneFinished(CutsceneController cutscenecontroller)
        {
            ladingCutsceneController.CutsceneFinished -= LadingCutsceneControllerOnCutsceneFinished;
            HideLandingCutscene();

            GameUIView.Instance.ShowEntityStatusView();
        }

        public void HideLandingCutscene()
        {
            if (ladingCutsceneController != null)
            {
                Destroy(ladingCutsceneController.gameObject);
                ladingCutsceneController = null;
            }
        }

        /// <summary>
        /// Returns null and logs a warning when the entity has no view.
        /// </summary>
        public EntityView GetEntityView(Entity entity)
        {
            if (entityViews.ContainsKey(entity))
            {
                return entityViews[entity];
            }

            Debug.LogWarning(string.Format("[GameView.GetEntityView] missing entity {0}", entity));
            return null;
        }

        /// <summary>
        /// Returns null without logging when the entity is missing or its view is not a T.
        /// </summary>
        public T GetEntityView<T>(Entity entity) where T : EntityView
        {
            if (entityViews.ContainsKey(entity))
            {
                return entityViews[entity] as T;
            }
            
            return null;
        }

        /// <summary>
        /// Linear scan over all views that returns the first mercenary view whose mercenary has
        /// this id, or null.
        /// </summary>
        public MercenaryView GetMercenaryView(int mercenaryId)
        {
            foreach (EntityView entityView in entityViews.Values)
            {
                if (entityView is MercenaryView view && view.Mercenary.Id == mercenaryId)
                {
                    return view;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Iterates over a copy because RemoveEntity removes entries from entityViews, and returns
        /// or destroys each view.
        /// </summary>
        public void ClearEntityViews()
        {
            foreach (EntityView entityView in entityViews.Values.ToList())
            {
                RemoveEntity(entityView.Entity);
            }
            
            entityViews.Clear();
        }

        /// <summary>
        /// Works on a copy, so removing entries does not disturb iteration. Only views of type T
        /// are removed, and each is destroyed or pooled through RemoveEntity.
        /// </summary>
        public void ClearEntityViews<T>() where T : EntityView
        {
            List<EntityView> list = entityViews.Values.ToList();
            for (int i = list.Count - 1; i >= 0; i--)
            {
                EntityView entityView = list[i];
                if (entityView is T)
                {
                    RemoveEntity(entityView.Entity);
                    entityViews.Remove(entityView.Entity);
                }
            }
        }

        /// <summary>
        /// Mercenaries go to RemoveMercenaryView, which destroys the view; every other type goes to
        /// RemoveEntityView, which returns it to its pool.
        /// </summary>
        private void RemoveEntity(Entity entity)
        {
            switch (entity.Type)
            {
                case EntityType.Mercenary:
                    RemoveMercenaryView((Mercenary) entity);
                    break;
                default:
                    RemoveEntityView(entity);
                    break;
            }
        }

        /// <summary>
        /// Player mode uses player visibility; every other user mode uses the observer-and-ghost
        /// path.
        /// </summary>
        public void UpdateVisibility()
        {
            if (GameController.Instance.GameUserMode == GameUserMode.Player)
            {
                worldView.UpdatePlayerVisiblity();
            }
            else
            {
                worldView.UpdateObserverAndGhostVisibility();
            }
        }

        /// <summary>
        /// Dead mercenaries stay hidden. HideMercenaries and UpdateMercenaries below act on dead
        /// ones too.
        /// </summary>
        public void ShowMercenaries()
        {
            foreach (EntityView entityView in entityViews.Values)
            {
                if (!entityView.Entity.Alive)
                {
                    continue;
                }

                MercenaryView view = entityView as MercenaryView;
                if (!(entityView is MercenaryView))
                {
                    continue;
                }

                view.Show();
            }
        }

        public void HideMercenaries()
        {
            foreach (EntityView entityView in entityViews.Values)
            {
                MercenaryView view = entityView as MercenaryView;
                if (!(entityView is MercenaryView))
                {
                    continue;
                }

                view.Hide();
            }
        }

        public void UpdateMercenaries(bool hard)
        {
            foreach (EntityView entityView in entityViews.Values)
            {
                MercenaryView view = entityView as MercenaryView;
                if (!(entityView is MercenaryView))
                {
                    continue;
                }

                view.ForceUpdate(hard);
            }
        }

        /// <summary>
        /// Each live mercenary view gets Draw, Win or Lose by comparing its team index with
        /// winnerTeamIndex. For example, with winnerTeamIndex 1, a team-1 mercenary gets Win and a
        /// team-0 one gets Lose.
        /// </summary>
        public void ProcessMercenaryGameEnd(int winnerTeamIndex)
        {
            foreach (EntityView entityView in entityViews.Values)
            {
                if (!entityView.Entity.Alive)
                {
                    continue;
                }

                MercenaryView view = entityView as MercenaryView;
                if (view == null)
                {
                    continue;
                }

                // A winner index of 255 is treated as a draw for every mercenary.
                if (winnerTeamIndex == 255)
                {
                    view.ProcessGameEnd(GameResult.Draw);
                }
                else if (winnerTeamIndex == view.Mercenary.TeamIndex)
                {
                    view.ProcessGameEnd(GameResult.Win);
                }
                else
                {
                    view.ProcessGameEnd(GameResult.Lose);
                }
            }
        }
        
        /// <summary>
        /// Entities without a view are ignored silently.
        /// </summary>
        public void SetEntityVisibility(Entity entity, bool visible)
        {
            if (entityViews.ContainsKey(entity))
            {
                if (visible)
                {
                    entityViews[entity].Show();
                }
                else
                {
                    entityViews[entity].Hide();
                }
            }
        }

        /// <summary>
        /// Goes through GetEntityView, so a missing view logs a warning. A view that is not a
        /// MercenaryView is skipped.
        /// </summary>
        public void ShowUserMercenaryFireHelper(Mercenary mercenary, Vector3 firePosition, FireHelperType fireHelperType = FireHelperType.Primary)
        {
            MercenaryView view = GetEntityView(mercenary) as MercenaryView;
            if (view == null)
            {
                return;
            }

            view.ShowFireHelper(firePosition, fireHelperType);
        }

        public void HideUserMercenaryFireHelper(Mercenary mercenary)
        {
            MercenaryView view = GetEntityView(mercenary) as MercenaryView;
            if (view == null)
            {
                return;
            }

            view.HideFireHelper();
        }

        /// <summary>
        /// Picks the view kind from the entity type, and for items also from the item type. Items
        /// other than Supply, Battery and Flare get no view, and neither do entity types not listed
        /// here.
        /// </summary>
        private void GameOnEntityAdded(global::Pellabex.Senso.Model.Game game, Entity entity)
        {
            switch (entity.Type)
            {
                case EntityType.Mercenary:
                    AddMercenaryView((Mercenary) entity);
                    break;
                case EntityType.Projectile:
                    AddProjectileView((Projectile) entity);
                    break;
                case EntityType.Item:
                    Item item = (Item) entity;
                    switch (item.ItemType)
                    {
                        case ItemType.Supply:
                            AddEntityView<SupplyItemView>(item);
                            break;
                        case ItemType.Battery:
                            AddBatteryView((Battery) entity);
                            break;
                        case ItemType.Flare:
                            AddEntityView<FlareItemView>(item);
                            break;
                    }

                    break;
                case EntityType.Weapon:
                    AddWeaponView((Weapon) entity);
                    break;
                case EntityType.Crate:
                    AddEntityView<CrateView>(entity as Crate);
                    break;
            }
        }

        /// <summary>
        /// Duplicate adds are logged and ignored. A new view is built from the MercenaryContainer
        /// prefab rather than a pool, which is why removal destroys it.
        /// </summary>
        private void AddMercenaryView(Mercenary mercenary)
        {
            if (entityViews.ContainsKey(mercenary))
            {
                Debug.LogWarning(string.Format("[GameView.AddMercenaryView] view was already added for mercenary {0}",
                    mercenary));
                return;
            }

            GameObject prefab = UnityObjectExtensions.UnityObjectLoadPrefab<GameObject>("Prefabs/Battle/MercenaryContainer");
            MercenaryView view = UnityObjectUtils
                .InstantiateGameObjectWithComponent<MercenaryView>(prefab, string.Format("Mercenary_{0}", mercenary));
            view.InitMercenary(mercenary, game);
            entityViews.Add(mercenary, view);

            // Only the user's own mercenary becomes the camera target.
            if (GameController.Instance.IsUserMercenary(mercenary.Id))
            {
                if (GameCamera.Instance != null)
                {
                    GameCamera.Instance.SetTarget(view.transform);
                }
            }

            // Pools effects for both the primary and the special weapon of the mercenary's class
            // when its view is created.
            VfxPoolContainer.Instance.PoolVFXForWeapon(mercenary.CmClass.Weapon);
            VfxPoolContainer.Instance.PoolVFXForWeapon(mercenary.CmClass.SpecialWeapon);
        }

        private void AddBatteryView(Battery battery)
        {
            AddEntityView(battery, battery.CmBattery.PrefabId);
        }

        private void AddProjectileView(Projectile projectile)
        {
            AddEntityView(projectile, projectile.CmProjectile.PrefabId);
        }

        private void AddWeaponView(Weapon weapon)
        {
            AddEntityView(weapon, weapon.CmWeapon.PrefabId);
        }

        /// <summary>
        /// Prefab-id path for batteries, projectiles and weapons. The view takes its pool manager
        /// in Init, which lets Return give it back later. A missing pool logs an error, and no view
        /// is recorded.
        /// </summary>
        private void AddEntityView(Entity entity, string id)
        {
            if (entityViews.ContainsKey(entity))
            {
                Debug.LogWarning(string.Format("[GameView.AddEntityView] view was already added for entity {0}", entity));
                return;
            }

            PoolManager poolManager = PoolingManager.GetPoolManager(id);
            if (poolManager == null)
            {
                Debug.LogErrorFormat(string.Format("[GameView.AddProjectileView] missing prefab {0}", id));
                return;
            }

            EntityView view = poolManager.Get() as EntityView;
            view.Init(entity, poolManager);
            view.Show();
            entityViews.Add(entity, view);
        }

        /// <summary>
        /// Type-keyed path for supply items, flares and crates, taken from the shared game-object
        /// pool without a pool manager argument.
        /// </summary>
        private void AddEntityView<T>(Entity entity) where T:EntityView
        {
            if (entityViews.ContainsKey(entity))
            {
                Debug.LogWarning(string.Format("[GameView.AddEntityView] view was already added for entity {0}", entity));
                return;
            }

            EntityView view = OutpostGameObjectPoolManager.Instance.Get<T>() as EntityView;
            view.Init(entity);
            view.Show();
            entityViews.Add(entity, view);
        }

        /// <summary>
        /// Spawns the explosion effect on the ground plane at y 0 and shakes the camera when the
        /// camera target is near. The shake check still runs if the effect's pool is missing.
        /// </summary>
        public void AddExplosionView(float x, float y, float z, float radius, int duration, string explosionCmId)
        {
            CMExplosion cmExplosion = ConfigManager.ConfigModel.GetExplosionById(explosionCmId);
            PoolManager poolManager = PoolingManager.GetPoolManager(cmExplosion.PrefabId);
            if (poolManager == null)
            {
                Debug.LogErrorFormat(string.Format("[GameView.AddExplosionView] missing prefab {0}", cmExplosion.PrefabId));
            }
            else
            {
                ExplosionView view = (ExplosionView) poolManager.Get();
                view.Init(new Vector3(x, 0, z), radius, duration, poolManager);
            }

            // Shake camera if target
            Vector3 target = GameCamera.Instance.TargetPosition;

            // The distance is measured in the XZ plane only. For example, a target at (3, 4) and
            // an explosion at (0, 0) give 5, which is not below 5, so there is no shake.
            float deltaX = target.x - x;
            float deltaZ = target.z - z;

            float distance = Mathf.Sqrt(deltaX * deltaX + deltaZ * deltaZ);

            if (distance < 5)
            {
                GameCamera.Instance.Shake(cmExplosion.ShakeAmount);
            }
        }

        private void GameOnEntityRemoved(global::Pellabex.Senso.Model.Game game, Entity entity)
        {
            RemoveEntity(entity);
        }

        /// <summary>
        /// Unlike pooled views, a mercenary view is destroyed outright; a missing view only logs a
        /// warning.
        /// </summary>
        public void RemoveMercenaryView(Mercenary mercenary)
        {
            if (!entityViews.ContainsKey(mercenary))
            {
                Debug.LogWarning(string.Format("[GameView.RemoveMercenaryView] missing view for mercenary {0}", mercenary));
                return;
            }

            EntityView view = entityViews[mercenary];
            entityViews.Remove(mercenary);
            Destroy(view.gameObject);
        }

        private void RemoveEntityView(Entity entity)
        {
            if (!entityViews.ContainsKey(entity))
            {
                Debug.LogWarning(string.Format("[GameView.RemoveEntityView] missing view for entity {0}", entity));
                return;
            }

            EntityView view = entityViews[entity];
            entityViews.Remove(entity);

            // Hands the view back to the pool manager it was initialised with.
            view.Return();
        }

        /// <summary>
        /// Passes count and coords straight to the world view, which does the tile work.
        /// </summary>
        public void DestroyTile(int count, int[] coords)
        {
            worldView.DestroyTiles(count, coords);
        }

        public void RegenerateTile(int x, int z)
        {
            worldView.RegenerateTile(x, z);
        }

        public void ShowShrinkWarningArea()
        {
            shrinkTargetAreaView.Show();
        }

        public void ShowShrinkArea()
        {
            shrinkAreaView.gameObject.SetActive(true);
        }

        /// <summary>
        /// Switches off both the current area and the target area.
        /// </summary>
        public void HideShrinkArea()
        {
            shrinkAreaView.gameObject.SetActive(false);
            shrinkTargetAreaView.gameObject.SetActive(false);
        }

        public void SetShrinkArea(Vector3 position, float radius)
        {
            shrinkAreaView.SetArea(position, radius);
        }

        public void SetShrinkTargetArea(Vector3 position, float radius)
        {
            shrinkTargetAreaView.UpdateTargetArea(position, radius);
        }

        public void UpdateShrinkArea(Vector3 startPosition, float startRadius, Vector3 endPosition, float endRadius, float duration, float warningTime)
        {
            shrinkAreaView.UpdateArea(startPosition, startRadius, endPosition, endRadius, duration, warningTime);
        }

        /// <summary>
        /// Every fifth frame the status views' sibling order is matched to the sorted set. For
        /// example, the third view in the set gets sibling index 2.
        /// </summary>
        private void Update()
        {
            mercenaryStatusViewOrderProcessingCounter++;
            if (mercenaryStatusViewOrderProcessingCounter >= 5)
            {
                mercenaryStatusViewOrderProcessingCounter = 0;

                SortedSet<MercenaryStatusView> mercenaryStatusViews = MercenaryStatusView.SortedSet;
                int siblingIndex = 0;
                foreach (MercenaryStatusView mercenaryStatusView in mercenaryStatusViews)
                {
                    if (mercenaryStatusView != null && mercenaryStatusView.transform != null &&
                        !mercenaryStatusView.gameObject.Equals(null) &&
                        mercenaryStatusView.transform.GetSiblingIndex() != siblingIndex)
                    {
                        mercenaryStatusView.transform.SetSiblingIndex(siblingIndex);
                    }

                    // The index advances even for skipped entries, so positions track each entry's
                    // rank in the set.
                    siblingIndex = siblingIndex + 1;
                }
            }
        }

        /// <summary>
        /// Unsubscribes only when Init has supplied a game.
        /// </summary>
        private void OnDestroy()
        {
            if (game == null)
            {
                return;
            }
            
            game.EntityAdded -= GameOnEntityAdded;
            game.EntityRemoved -= GameOnEntityRemoved;
        }
    }
}
