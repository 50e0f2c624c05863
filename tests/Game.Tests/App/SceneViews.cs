using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pellabex.Outpost.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests.App
{
    /// <summary>Views as the Main scene (or a prefab it references) holds them, with no art: a game object with the
    /// view, and for each serialized field of a game class that names a part (a component, a game object, a transform),
    /// a child object named after the field carrying it. Hints by field name: a prefab for a game object field (a view
    /// type built the same way, or a path in Resources; prefabs sit under an inactive holder, out of the running scene),
    /// an array's length (3 by default), a component the object also carries ("+" and the field or view type name), a
    /// part that starts inactive ("!" and the field name), or the value of a plain field ("=", the view type name, "."
    /// and the field name). Fields are set before the objects wake, as a scene load does.</summary>
    public sealed class SceneViews
    {
        private readonly Dictionary<string, object> hints;
        private readonly GameObject prefabHolder;

        public SceneViews(Dictionary<string, object> hints)
        {
            this.hints = hints;
            prefabHolder = new GameObject("Prefabs");
            prefabHolder.SetActive(false);
        }

        /// <summary>The Main scene's menu: OutpostView with its panels, on the Middlegroud canvas.</summary>
        public static OutpostView BuildOutpostView()
        {
            var views = new SceneViews(new Dictionary<string, object>
            {
                ["buttons"] = 3,
                ["rewardViewContainers"] = 4,
                ["mercenaryItemPrefabGameObject"] = "Prefabs/MenuUI/Popup/MercenaryItem",
                ["defaultRewardPrefabGameObject"] = typeof(DefaultRewardView),
                ["overviewPanelPrefabGameObject"] = typeof(CrateOverviewView),
                ["newsItemPrefabGameObject"] = typeof(NewsItemView),
                ["settingPanelPrefabGameObject"] = typeof(SettingPanelView),
                ["+NavigationButtonView"] = typeof(LayoutElement),
                ["+bgImage"] = typeof(LayoutElement),
                ["!unlockingRewardView"] = false,
                ["=SquadPanelView.panelIndex"] = (int)RootPanel.Squad,
                ["=MainMenuPanelView.panelIndex"] = (int)RootPanel.Battle,
                ["=NewsPanelView.panelIndex"] = (int)RootPanel.News,
                ["=ShopPanelView.panelIndex"] = (int)RootPanel.Shop,
                ["=GuildPanelView.panelIndex"] = -1,
                ["=CrateOverviewView.unaffordableGradient"] = ScriptableObject.CreateInstance<TMP_ColorGradient>(),
            });
            return views.Build<OutpostView>(GameObject.Find("[UI]").transform.Find("Middlegroud"));
        }

        public T Build<T>(Transform parent) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            AddExtra(go, typeof(T).Name);
            var view = go.AddComponent<T>();
            Fill(view);
            go.SetActive(true);
            return view;
        }

        private void Fill(Component view)
        {
            for (var type = view.GetType(); type != null && type.Assembly == typeof(OutpostView).Assembly; type = type.BaseType)
            {
                var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField)));
                foreach (var field in fields)
                {
                    if (hints.TryGetValue("=" + view.GetType().Name + "." + field.Name, out var value))
                    {
                        field.SetValue(view, value);
                        continue;
                    }
                    var elementType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    if (!IsPart(elementType) || field.GetValue(view) != null)
                    {
                        continue;
                    }
                    if (!field.FieldType.IsArray)
                    {
                        field.SetValue(view, Part(view.transform, field.Name, elementType));
                        continue;
                    }
                    var parts = Array.CreateInstance(elementType, hints.TryGetValue(field.Name, out var length) ? (int)length : 3);
                    for (var i = 0; i < parts.Length; i++)
                    {
                        parts.SetValue(Part(view.transform, field.Name + i, elementType), i);
                    }
                    field.SetValue(view, parts);
                }
            }
        }

        private static bool IsPart(Type type) => type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);

        private object Part(Transform parent, string name, Type type)
        {
            if (type == typeof(GameObject) && hints.TryGetValue(name, out var prefab))
            {
                return prefab is string path ? Resources.Load<GameObject>(path) : Prefab((Type)prefab);
            }
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            AddExtra(go, name);
            go.SetActive(!hints.ContainsKey("!" + name));
            if (type == typeof(GameObject))
            {
                return go;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return go.transform;
            }
            var component = go.AddComponent(type == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : type == typeof(Graphic) ? typeof(Image) : type);
            AddExtra(go, type.Name);
            if (component is ScrollRect scrollRect)
            {
                scrollRect.content = (RectTransform)Part(go.transform, "Content", typeof(RectTransform));
            }
            Fill(component);
            return component;
        }

        private void AddExtra(GameObject go, string key)
        {
            if (hints.TryGetValue("+" + key, out var extra))
            {
                go.AddComponent((Type)extra);
            }
        }

        private GameObject Prefab(Type rootType)
        {
            var go = new GameObject(rootType.Name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(prefabHolder.transform, false);
            AddExtra(go, rootType.Name);
            Fill(go.AddComponent(rootType));
            return go;
        }
    }
}
