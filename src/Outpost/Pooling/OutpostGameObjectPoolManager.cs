/*
 * Keeps per-type pools of scene objects for the battle scene and tears them down again when the
 * main scene loads. Each registered type T has three entries keyed by typeof(T): its settings, a
 * list of idle instances, and a container object that parents them under either the plain pool
 * transform or the UI canvas transform. Callers take instances with Get and hand them back with
 * Return, while Create and Pool build new ones from the settings' resource path. Awake sets the
 * singleton Instance, and the scene-change handler drives AddType and RemoveType.
 */
using System;
using System.Collections.Generic;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.Scenes;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using UnityEngine.SceneManagement;
using DestroyableCrateView = Pellabex.Outpost.Game.View.CrateView;
using DestroyableCrateStatus = Pellabex.Outpost.Game.View.CrateStatusView;

namespace Pellabex.Outpost.Pooling
{
    public class OutpostGameObjectPoolManager : MonoBehaviour
    {
        [SerializeField] private Transform poolTransform;

        [SerializeField] private Transform poolCanvasTransform;

        public static OutpostGameObjectPoolManager Instance { get; private set; }

        private readonly Dictionary<Type, GameObjectPoolTypeSettings> typeSettingMap =
            new Dictionary<Type, GameObjectPoolTypeSettings>();

        /// <summary>
        /// Holds idle instances only. Get takes from the front and Return appends, so the instance
        /// returned earliest is handed out first.
        /// </summary>
        private readonly Dictionary<Type, List<IPoolable>> itemMap =
            new Dictionary<Type, List<IPoolable>>();

        private readonly Dictionary<Type, GameObject> typeContainerGameObjects =
            new Dictionary<Type, GameObject>();

        private void Awake()
        {
            Instance = this;
            Parzival.Scenes.SceneManager.ActiveSceneChanged += SceneManagerOnActiveSceneChanged;
        }

        /// <summary>
        /// Types are registered or dropped by the target scene's build index, and other indices do
        /// nothing. Because AddType ignores types already present, entering the Net scene twice
        /// with no Main scene in between keeps the existing pools. Only the Net branch also
        /// prewarms batteries, flares and puffs in VfxPoolContainer.
        /// </summary>
        private void SceneManagerOnActiveSceneChanged(Scene sourceScene, Scene targetScene)
        {
            switch (targetScene.buildIndex)
            {
                case (int) OutpostSceneConstants.SceneIndex.Main:
                    RemoveType<SupplyItemView>();
                    RemoveType<FlareItemView>();
                    RemoveType<EnergyUpdateView>();
                    RemoveType<FragItemView>();
                    RemoveType<MercenaryDeathView>();
                    RemoveType<DestroyableCrateStatus>();
                    RemoveType<DestroyableCrateView>();
                    break;
                case (int) OutpostSceneConstants.SceneIndex.Net:
                    AddType<SupplyItemView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 10, 20,
                        "Prefabs/Mock/MockSupplyItem", false));

                    AddType<EnergyUpdateView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 10, 20,
                        "Prefabs/BattleUI/Universal/EnergyUpdate", true));
                    AddType<FragItemView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 10, 20,
                        "Prefabs/BattleUI/Universal/ListItemFrag", true));


                    AddType<MercenaryDeathView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 10, 20,
                        "Prefabs/Mock/MockMercenaryDeath", false));
                    AddType<DestroyableCrateStatus>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 30, 30,
                        "Prefabs/BattleUI/Universal/CrateStatus", true));
                    // Crates are reset when returned rather than when taken. Their initial and
                    // maximum sizes are both 30, so the prewarmed set already fills the idle list
                    // to its cap.
                    AddType<DestroyableCrateView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnReturn, 30,
                        30,
                        "Prefabs/Battle/DestroyableCrate", false));
                    PoolBatteries();
                    PoolFlares();
                    PoolPuffs();
                    break;
            }
        }

        private void PoolPuffs()
        {
            VfxPoolContainer.Instance.PoolVFX("puff", 30);
        }

        private void PoolFlares()
        {
            AddType<FlareItemView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 10, 20,
                "Prefabs/Mock/MockFlareItem", false));
            // Each call prewarms another batch for the same flare_launcher config, so ten calls
            // create ten times the per-weapon counts, subject to what each pool accepts on Return.
            for (var i = 0; i < 10; i++)
            {
                VfxPoolContainer.Instance.PoolVFXForWeapon(ConfigManager.ConfigModel.GetWeaponById("flare_launcher"));
            }
        }

        private static void PoolBatteries()
        {
            // Pools ten instances of each battery's prefab, keyed by its prefab id.
            foreach (var battery in ConfigManager.ConfigModel.Batteries)
            {
                VfxPoolContainer.Instance.PoolModel(battery.PrefabId, 10);
            }
        }

        public void AddType<T>(GameObjectPoolTypeSettings gameObjectPoolTypeSettings) where T : Component, IPoolable
        {
            var type = typeof(T);
            // A second registration of the same type is ignored with a warning, and the first
            // settings stay in force.
            if (typeSettingMap.ContainsKey(type))
            {
                Debug.LogWarning($"OutpostPoolManager.AddType type {type.FullName} was already added");
                return;
            }

            var itemList = new List<IPoolable>();
            typeSettingMap.Add(type, gameObjectPoolTypeSettings);
            itemMap.Add(type, itemList);

            var typeContainerGameObject = new GameObject($"[{type.FullName}]");
            if (gameObjectPoolTypeSettings.IsUI)
            {
                // A UI container needs a RectTransform so it fits under the canvas transform
                // chosen below.
                typeContainerGameObject.AddComponent<RectTransform>();
            }

            typeContainerGameObject.transform
                .SetParent(gameObjectPoolTypeSettings.IsUI ? poolCanvasTransform : poolTransform);
            typeContainerGameObjects.Add(type, typeContainerGameObject);

            // Prewarms InitialSize instances, each created inactive by Pool, and resets ResetOnGet
            // types once here as well. For example, the crate status settings fill the list with
            // 30 inactive children.
            for (var i = 0; i < gameObjectPoolTypeSettings.InitialSize; i++)
            {
                var instance = Pool<T>();
                if (gameObjectPoolTypeSettings.ResetType == PoolableResetType.ResetOnGet)
                {
                    instance.Reset();
                }

                itemList.Add(instance);
            }
        }

        /// <summary>
        /// Drops all three entries and destroys the container, which takes every idle child with
        /// it; an unregistered type is left alone.
        /// </summary>
        public void RemoveType<T>() where T : Component, IPoolable
        {
            if (!CheckType<T>())
            {
                return;
            }

            var type = typeof(T);
            typeSettingMap.Remove(type);
            itemMap.Remove(type);

            UnityEngine.Object.Destroy(typeContainerGameObjects[type]);
            typeContainerGameObjects.Remove(type);
        }

        /// <summary>
        /// Keeps the registration but empties the idle list and destroys the container's children.
        /// </summary>
        public void ClearType<T>() where T : Component, IPoolable
        {
            if (!CheckType<T>())
            {
                return;
            }

            var type = typeof(T);
            var itemList = itemMap[type];
            itemList.Clear();
            typeContainerGameObjects[type].UnityObjectDestroyGameObjectChildren();
        }

        public IPoolable Create<T>() where T : Component, IPoolable
        {
            if (!CheckType<T>())
            {
                return null;
            }

            var type = typeof(T);
            var gameObjectPoolTypeSettings = typeSettingMap[type];
            var parentTransform = typeContainerGameObjects[type].transform;
            // Instantiates from the settings path under the type container and names the object by
            // the current child count, so with two children present the new one ends in _2.
            return UnityObjectUtils.InstantiateGameObjectWithComponent<T>(gameObjectPoolTypeSettings.Path,
                $"{type.FullName}_{parentTransform.childCount}",
                parentTransform, false, true);
        }

        /// <summary>
        /// Works like Create but leaves the object inactive, ready to sit in an idle list.
        /// </summary>
        public IPoolable Pool<T>() where T : Component, IPoolable
        {
            var instance = Create<T>();
            if (instance is Component component)
            {
                component.gameObject.SetActive(false);
            }

            return instance;
        }

        public IPoolable Get<T>() where T : Component, IPoolable
        {
            if (!CheckType<T>())
            {
                return null;
            }

            var type = typeof(T);
            var resetType = typeSettingMap[type].ResetType;
            var itemList = itemMap[type];
            IPoolable item;
            // With no idle instance, a fresh one is created on demand. MaxSize does not limit
            // this; it only caps how many instances are kept on Return.
            if (itemList.Count > 0)
            {
                item = itemList[0];
                itemList.RemoveAt(0);
            }
            else
            {
                item = Create<T>();
            }

            if (resetType == PoolableResetType.ResetOnGet)
            {
                item.Reset();
            }

            // However the item was obtained, it is activated before the caller gets it.
            if (item is Component component)
            {
                component.gameObject.SetActive(true);
            }

            return item;
        }

        public void Return(IPoolable item)
        {
            // Lookup uses the item's runtime type, so only items whose exact class was registered
            // with AddType are taken back; anything else is left untouched.
            var type = item.GetType();

            if (!typeSettingMap.ContainsKey(type))
            {
                return;
            }

            if (!itemMap.ContainsKey(type))
            {
                return;
            }

            if (!typeContainerGameObjects.ContainsKey(type))
            {
                return;
            }

            var gameObjectPoolTypeSettings = typeSettingMap[type];
            var itemList = itemMap[type];
            // When the list is full the item is disposed instead of kept: with MaxSize 20 and 20
            // idle items, the 21st return calls Dispose.
            if (itemList.Count >= gameObjectPoolTypeSettings.MaxSize)
            {
                item.Dispose();
                return;
            }

            if (gameObjectPoolTypeSettings.ResetType == PoolableResetType.ResetOnReturn)
            {
                item.Reset();
            }

            // Moving the item back under its type container keeps it grouped, so RemoveType and
            // ClearType destroy it along with the others.
            if (item is Component component)
            {
                component.transform.SetParent(typeContainerGameObjects[type].transform);
            }

            if (item is Component instance)
            {
                instance.gameObject.SetActive(false);
            }

            itemList.Add(item);
        }

        /// <summary>
        /// A type counts as registered only when all three maps hold it, and AddType and RemoveType
        /// change them together.
        /// </summary>
        private bool CheckType<T>()
        {
            var type = typeof(T);

            if (!typeSettingMap.ContainsKey(type))
            {
                return false;
            }

            if (!itemMap.ContainsKey(type))
            {
                return false;
            }

            if (!typeContainerGameObjects.ContainsKey(type))
            {
                return false;
            }

            return true;
        }
    }
}
