// Stand-in for Unity's GameObject: a named, activatable holder of components with a Transform.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal Scene m_Scene;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, false)
        {
            Engine.GameObjectCreated(this);
        }

        // An object that is not placed in a scene yet: the caller finishes it (Instantiate, prefab loading).
        internal GameObject(string name, bool asset, bool rectTransform)
        {
            this.name = name;
            m_IsAsset = asset;
            var t = rectTransform ? new RectTransform() : new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
        }

        public Transform transform => (Transform)m_Components[0];

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is stored as the layer in this stub; Unity accepts only 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any string is accepted as a tag in this stub, and null becomes "Untagged"; Unity
            // throws when the tag is not defined in the project's tag list.
            set => m_Tag = value ?? "Untagged";
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy => !m_IsAsset && ActiveInChain;

        internal bool ActiveInChain
        {
            get
            {
                for (var t = transform; t != null; t = t.m_Parent)
                {
                    if (!t.gameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            var wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            Engine.ActiveChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                return transform;
            }
            // Only the first type named by each RequireComponent (m_Type0) is added in this stub;
            // Unity's attribute can name up to three types and adds each missing one.
            // DisallowMultipleComponent is not checked either, so a second copy of such a
            // component is added where Unity refuses it.
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                var needed = require.m_Type0;
                if (needed != null && GetComponent(needed) == null)
                {
                    AddComponent(needed);
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        internal void ReplaceTransform(Transform replacement)
        {
            var old = transform;
            replacement.m_GameObject = this;
            replacement.m_LocalPosition = old.m_LocalPosition;
            replacement.m_LocalRotation = old.m_LocalRotation;
            replacement.m_LocalScale = old.m_LocalScale;
            replacement.m_Parent = old.m_Parent;
            replacement.m_Children.AddRange(old.m_Children);
            foreach (var child in replacement.m_Children)
            {
                child.m_Parent = replacement;
            }
            if (old.m_Parent != null)
            {
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = replacement;
            }
            else if (Engine.RootList(this).IndexOf(old) is var root && root >= 0)
            {
                Engine.RootList(this)[root] = replacement;
            }
            m_Components[0] = replacement;
            old.m_Destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<Object>();
            Engine.CollectInTree(this, typeof(T), includeInactive, found);
            var result = new T[found.Count];
            for (var i = 0; i < found.Count; i++)
            {
                result[i] = (T)(object)found[i];
            }
            return result;
        }

        // Active objects in the loaded scenes, by name or by path ("Parent/Child"; "/Root/Child" from a root).
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            var path = name.TrimStart('/');
            var parts = path.Split('/');
            foreach (var root in SceneManager.AllRootObjects())
            {
                var found = name.StartsWith("/") || parts.Length > 1 ? FindPath(root, parts, name.StartsWith("/")) : FindByName(root, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindByName(GameObject go, string name)
        {
            if (!go.m_ActiveSelf)
            {
                return null;
            }
            if (go.name == name)
            {
                return go;
            }
            foreach (var child in go.transform.m_Children)
            {
                var found = FindByName(child.gameObject, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindPath(GameObject go, string[] parts, bool fromRoot)
        {
            if (!go.m_ActiveSelf)
            {
                return null;
            }
            if (go.name == parts[0])
            {
                var t = go.transform;
                for (var i = 1; i < parts.Length && t != null; i++)
                {
                    t = t.FindChild(parts[i]);
                }
                if (t != null && t.gameObject.ActiveInChain)
                {
                    return t.gameObject;
                }
            }
            if (fromRoot)
            {
                return null;
            }
            foreach (var child in go.transform.m_Children)
            {
                var found = FindPath(child.gameObject, parts, false);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
